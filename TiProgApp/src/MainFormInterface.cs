using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using Crownwood.DotNetMagic.Docking;
using Crownwood.DotNetMagic.Common;
using Brivovo.HW.Shared.CommonLib;
using TiProgApp.ModeForms;
using TiProgApp.ModeForms.Cards.PIC;
using TiProgApp.ModeForms.Cards.AVR;
using TiProgApp.ModeForms.Transp;
using TiProgApp.ModeForms.TestFixture;

namespace TiProgApp
{
	/// <summary>
	/// Class for interfacing with main frame.
	/// </summary>
	public class MainFormInterface
	{
		/// <summary>
		/// Config file used with docking framework, where is user-dependant
		/// </summary>
		private readonly string m_uiConfigFileOfUser = Application.UserAppDataPath + "\\uiconfig.xml";

		private DockingManager m_dockingManager;
		public DockingManager DockingManager
		{
			get { return m_dockingManager; }
		}

		/// <summary>
		/// Main for being interfaced
		/// </summary>
		private readonly MainFormUI m_mainForm;
		public Form Form
		{
			get { return m_mainForm; }
		}

		private readonly ModeSelector m_modeSelector;
		public ModeSelector ModeSelector
		{
			get { return m_modeSelector; }
		}

		private readonly MenuInterface m_menuInterface;

		private StatusBarInterface m_statusBarInterface;
		public StatusBarInterface StatusBarInterface
		{
			get { return m_statusBarInterface; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public MainFormInterface()
		{
			// Construction order matters: the status bar exists before the form, the docking
			// manager before the selector and menus, and the status bar control is later given to
			// the docking manager as its outer control.
			using (new SscContextTracer(Program.Tracer))
			{
				//
				// Create status bar interface
				//
				m_statusBarInterface = new StatusBarInterface(this);

				//
				// Create main form
				//
				m_mainForm = new MainFormUI(this);

				//
				// Create docking manager
				//
				m_dockingManager = new DockingManager(m_mainForm, Program.VisualStyle);
				// Both handlers must be attached before LoadConfig runs, or the saved window
				// position and size are not restored.
				DockingManager.SaveCustomConfig += OnSaveCustomConfig;
				DockingManager.LoadCustomConfig += OnLoadCustomConfig;

				//
				// Create mode selector
				//
				m_modeSelector = new ModeSelector(this, m_mainForm.ModeSelectorTreeControl);

				//
				// Create menus
				//
				m_menuInterface = new MenuInterface(this, m_mainForm.MenuControl);

				//
				// Define docking area
				//
				DockingManager.InnerControl = m_mainForm.TabControl;
				// Docked content is placed between the tab control inside and the status bar
				// outside, so docking windows never cover the status bar.
				DockingManager.OuterControl = m_statusBarInterface.StatusBarControl;

				//
				// Update language
				//
				Program.UpdateLanguage += OnUpdateLanguage;

				//
				// Events
				//
				m_mainForm.TabControl.SelectionChanged += TabControl_SelectionChanged;
			}
		}

		/// <summary>
		/// Run
		/// </summary>
		public void RunApplication()
		{
			using (new SscContextTracer(Program.Tracer))
			{
				//
				// Load UI config
				//
				LoadConfig();

				//
				// Show docking
				//
				DockingManager.ShowContent(m_modeSelector.Content);
				// The mode selector is always shown and cannot be closed by the user.
				m_modeSelector.Content.CloseButton = false;

				//
				// Run main form
				//
				Application.Run(m_mainForm);
			}
		}

		/// <summary>
		/// Closes main
		/// </summary>
		public void Close()
		{
			using (new SscContextTracer(Program.Tracer))
			{
				m_mainForm.Close();
			}
		}

		public void OnMainFormClosed(object sender, FormClosedEventArgs e)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				//
				// Deactivate mode forms
				//
				foreach (ModeTabPage modeTabPage in m_listOfModeTabPages)
				{
					// Each mode is deactivated before SaveConfig, so modes still get their close
					// handling even if saving the layout fails.
					modeTabPage.FormInterface.OnDisactivate();
				}

				//
				// Save config
				//
				SaveConfig();
			}
		}

		internal void OnMainFormClosing(object sender, CancelEventArgs e)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				//
				// We do not want closing application when some operation is in progress
				// We also want that forms (modes) are closed first (used for quasy-modal dialogs for enabling saving or cancelling)
				//
				TransportState.TypeOfConnectionState connectionState = Program.TransportContainer.GetCachedConnectionState();
				// The cached state is used, so this check does not wait on the transport worker
				// thread.
				if (connectionState == TransportState.TypeOfConnectionState.OperationInProgress)
				{
					//
					// Operation is running, we do not want closing
					//
					MessageBox.Show(Form, Resources.text_CantBeClosedOperationInProgress, Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					// Cancelling here keeps every tab open; no mode is asked whether it may close.
					e.Cancel = true;
				}
				else
				{
					//
					// Operation is not in progress...
					//
					foreach (ModeTabPage modeTabPage in m_listOfModeTabPages)
					{
						// Each page is selected before it is asked, so any prompt it shows appears
						// over its own tab.
						modeTabPage.Selected = true;
						if (!modeTabPage.FormInterface.CheckForAllowToClose())
						{
							//
							// form does not allow closing, we do not want closing app as whole
							//
							e.Cancel = true;
							// The first page that refuses stops the loop; pages after it are not
							// asked.
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// List of mode tab pages
		/// </summary>
		private List<ModeTabPage> m_listOfModeTabPages = new List<ModeTabPage>();

		/// <summary>
		/// Dicitionary of pairs singleton-mode selector key and singleton tab page
		/// </summary>
		private Dictionary<ModeSelector.ModeSelectorNodeKey, ModeTabPage> m_mapOfSelectorToSingletonTabPage = new Dictionary<ModeSelector.ModeSelectorNodeKey, ModeTabPage>();

		public void SaveConfig()
		{
			try
			{
				// A missing, locked or invalid layout file is ignored, so closing never fails
				// because of it.
				DockingManager.SaveConfigToFile(m_uiConfigFileOfUser);
			}
			catch
			{
			}
		}

		private void OnSaveCustomConfig(XmlTextWriter xmlOut)
		{
			// Element names written here must match the ones OnLoadCustomConfig looks for.
			xmlOut.WriteStartElement("TiProgApp");

			xmlOut.WriteStartElement("MainForm");
			xmlOut.WriteAttributeString("Location", ConversionHelper.PointToString(m_mainForm.Location));
			xmlOut.WriteAttributeString("Size", ConversionHelper.SizeToString(m_mainForm.Size));
			xmlOut.WriteEndElement();		// MainForm

			xmlOut.WriteEndElement();		// TiProgApp
		}

		public void LoadConfig()
		{
			try
			{
				// With no saved file, as on first run, the default layout and start position stay
				// in place.
				DockingManager.LoadConfigFromFile(m_uiConfigFileOfUser);
			}
			catch
			{
			}
		}

		private void OnLoadCustomConfig(XmlTextReader xmlIn)
		{
			//
			// Load docking manager whole document
			//
			XmlDocument xmlDocument = new XmlDocument();
			// The whole custom section is read into a document, so a missing element simply leaves
			// the form where it is.
			xmlDocument.Load(xmlIn);

			//
			// Obtain TiProgApp element
			//
			XmlNode tiProgAppNode = xmlDocument.SelectSingleNode("TiProgApp");
			if (tiProgAppNode != null)
			{
				//
				// Obtain MainForm element
				//
				XmlNode mainFormNode = tiProgAppNode.SelectSingleNode("MainForm");
				if (mainFormNode != null)
				{
					//
					// Get attributes
					//
					m_mainForm.StartPosition = FormStartPosition.Manual;
					// If MainForm is present but lacks Location or Size, the indexer returns null
					// and .Value throws; LoadConfig's catch then swallows it.
					m_mainForm.Location = ConversionHelper.StringToPoint(mainFormNode.Attributes["Location"].Value);
					m_mainForm.Size = ConversionHelper.StringToSize(mainFormNode.Attributes["Size"].Value);
				}
			}
		}

		/// <summary>
		/// Raised by Program when the language changes; all open mode tabs are refreshed.
		/// </summary>
		private void OnUpdateLanguage(object sender, EventArgs e)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				UpdateAllLanguageDependantTexts();
			}
		}

		/// <summary>
		/// Updates all language dependant texts of forms wcich depends on current language
		/// </summary>
		private void UpdateAllLanguageDependantTexts()
		{
			//
			// Update all mode forms
			//
			foreach (ModeTabPage modeTabPage in m_listOfModeTabPages)
			{
				modeTabPage.FormInterface.UpdateAllLanguageDependantTexts();
			}
		}

		/// <summary>
		/// Activates specified mode
		/// Mode is mapped by form interface object (and tracked wrt configuration by project files)
		/// </summary>
		/// <param name="modeKey">Mode key</param>
		/// <param name="modeFormInterface">Mode's form interface object</param>
		/// <param name="singleton">Flag if interfaced mode is singleton</param>
		private void ActivateModeFormInterface(ModeSelector.ModeSelectorNodeKey modeKey, ModeFormInterface modeFormInterface, bool singleton)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				// A null interface means no tab is opened and nothing is registered.
				if (modeFormInterface != null)
				{
					//
					// Create new tab page
					//
					ModeTabPage modeTabPage = new ModeTabPage(modeKey, modeFormInterface);
					// The page is listed before it is shown, so close, language and save loops
					// include it at once.
					m_listOfModeTabPages.Add(modeTabPage);

					//
					// Assign icons
					//
					if (ModeSelector.IsModeKeyOfFamily(modeKey, ModeSelector.ModeSelectorNodeKey.Transparent))
					{
						modeTabPage.Icon = Resources.Icon_Transparent16;
					}
					else if (ModeSelector.IsModeKeyOfFamily(modeKey, ModeSelector.ModeSelectorNodeKey.Cards_AVR))
					{
						modeTabPage.Image = Resources.Image_Atmel;
					}
					else if (ModeSelector.IsModeKeyOfFamily(modeKey, ModeSelector.ModeSelectorNodeKey.Cards_PIC))
					{
						modeTabPage.Image = Resources.Image_Microchip;
					}

					//
					// Add page to tab control
					//
					m_mainForm.TabControl.TabPages.Add(modeTabPage);
					// Selecting the new page raises SelectionChanged, which updates the title and
					// calls OnSelected on the mode.
					modeTabPage.Selected = true;

					//
					// If singleton...
					//
					if (singleton)
					{
						//
						// Add to selector dictionary
						//
						m_mapOfSelectorToSingletonTabPage.Add(modeKey, modeTabPage);
					}
				}
			}
		}

		internal void DisactivateMode(ModeTabPage modeTabPage)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				ModeFormInterface modeFormInterface = modeTabPage.FormInterface;
				// If the mode refuses to close, the tab stays and nothing is removed.
				if (modeFormInterface.CheckForAllowToClose())
				{
					//
					// Deactivate
					//
					modeFormInterface.OnDisactivate();

					//
					// Remove tab page
					//
					m_listOfModeTabPages.Remove(modeTabPage);
					m_mainForm.TabControl.TabPages.Remove(modeTabPage);

					//
					// Remove singleton tab page, if singleton
					//
					m_mapOfSelectorToSingletonTabPage.Remove(modeTabPage.ModeKey);
				}
			}
		}

		public void Minimize()
		{
			Form.WindowState = FormWindowState.Minimized;
		}

		/// <summary>
		/// Checks whether selected tab page is savable
		/// </summary>
		/// <returns>True if page is savable</returns>
		public bool IsCurrentModeTabPageSaveble()
		{
			//
			// Get current tabpage
			//
			ModeTabPage modeTabPage = (ModeTabPage)m_mainForm.TabControl.SelectedTab;
			// With no tab open, nothing can be saved.
			if (modeTabPage != null)
			{
				//
				// Transparent is not savable
				//
				if (ModeSelector.IsModeKeyOfFamily(modeTabPage.ModeKey, ModeSelector.ModeSelectorNodeKey.Transparent) ||
					ModeSelector.IsModeKeyOfFamily(modeTabPage.ModeKey, ModeSelector.ModeSelectorNodeKey.TestFixture))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			else
			{
				return false;
			}
		}

		public void SaveCurrentModeTabPage(bool saveAs)
		{
			//
			// Get current tabpage
			//
			ModeTabPage modeTabPage = (ModeTabPage)m_mainForm.TabControl.SelectedTab;
			if (modeTabPage != null)
			{
				//
				// Mode dependant save
				//
				modeTabPage.FormInterface.Save(saveAs);
			}
		}

		/// <summary>
		/// Loads project file
		/// </summary>
		/// <param name="projectFilePath">Path to project file...
		///		Specify null or empty string in order to show standard file manager dialog for files open
		/// </param>
		public void LoadProject(string projectFilePath)
		{
			using (SscContextTracer t = new SscContextTracer(Program.Tracer))
			{
				//
				// Obtain project file path by showing dialog
				//
				if (projectFilePath == null || projectFilePath.Length == 0)
				{
					t.Verbose("Showing 'OpenFile' dialog...");
					//
					// Setup file dialog
					//
					OpenFileDialog fileDialog = new OpenFileDialog();
					fileDialog.Title = Resources.text_OpenFileDialog_Project;
					fileDialog.Filter = Resources.text_FileDialog_Filter_Project;

					//
					// Show dialog
					//
					DialogResult result = fileDialog.ShowDialog(Form);
					if (result != DialogResult.OK)
					{
						//
						// User has selected "CANCEL"
						//
						t.Verbose("'OpenFile' dialog canceled.");
						fileDialog.Dispose();
						return;
					}

					//
					// Project file selected succesfully
					//
					projectFilePath = fileDialog.FileName;
					fileDialog.Dispose();
				}

				t.Verbose("Selected '{0}' project file.", projectFilePath);
				try
				{
					//
					// Load project
					//
					t.Verbose("Opening XML document...");
					XmlDocument xmlDocument = new XmlDocument();
					// With no resolver, external DTDs and entities are not fetched while loading.
					xmlDocument.XmlResolver = null;
					xmlDocument.Load(projectFilePath);

					//
					// Obtain tiprog project node
					//
					t.Verbose("Selecting 'TiProgProject' node...");
					XmlNode tiProgProjectNode = xmlDocument.SelectSingleNode("TiProgProject");
					if (tiProgProjectNode == null)
						throw new Exception(Resources.text_InvalidProjectFile);

					//
					// Check version
					//
					t.Verbose("Checking version...");
					XmlAttribute versionAttribute = tiProgProjectNode.Attributes["version"];
					if (versionAttribute == null)
						throw new Exception(Resources.text_InvalidProjectFile);
					// Only version 1 is accepted; a non-numeric value throws FormatException,
					// which is reported by the catch below.
					int version = Convert.ToInt32(versionAttribute.Value);
					if (version != 1)
					{
						throw new Exception(String.Format(Resources.text_UnknownVersionOfProjectFile, versionAttribute.Value));
					}

					//
					// Obtain mode and specification sections
					//
					t.Verbose("Obtaining mode and specification...");
					XmlNode modeNode = tiProgProjectNode.SelectSingleNode("Mode");
					XmlNode specificationNode = tiProgProjectNode.SelectSingleNode("Specification");
					if (modeNode == null || specificationNode == null)
						throw new Exception(Resources.text_InvalidProjectFile);

					//
					// Obtain mode key
					//
					XmlAttribute keyAttribute = modeNode.Attributes["key"];
					if (keyAttribute == null)
						throw new Exception(Resources.text_InvalidProjectFile);
					// The integer is cast to the enum without range checks; an unknown key makes
					// ActivateModeByProject return false and is reported as an invalid project
					// file.
					ModeSelector.ModeSelectorNodeKey modeKey = (ModeSelector.ModeSelectorNodeKey)Convert.ToInt32(keyAttribute.Value);

					//
					// Activate mode
					//
					if (!ActivateModeByProject(projectFilePath, modeKey, specificationNode))
						throw new Exception(Resources.text_InvalidProjectFile);

					//
					// Add file to recent
					//
					Program.AddProjectToRecent(projectFilePath);
				}
				catch (Exception x)
				{
					//
					// Some error ocurs, shows the error
					//
					string errorMessage = String.Format(Resources.text_CantOpenProject, projectFilePath, x.Message);
					// Every failure, including XML parse errors and errors from mode constructors,
					// ends here as a single message box; nothing is thrown to the caller.
					MessageBox.Show(Form, errorMessage, Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		/// <summary>
		/// Activates mode
		/// </summary>
		/// <param name="familyNodeKey">Family of mode</param>
		/// <param name="originalNodeKey">Specific node of mode</param>
		public void ActivateModeBySelector(ModeSelector.ModeSelectorNodeKey familyNodeKey, ModeSelector.ModeSelectorNodeKey originalNodeKey)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				//
				// If mode originally singleton...
				//
				if (m_mapOfSelectorToSingletonTabPage.ContainsKey(originalNodeKey))
				{
					//
					// If singleton tab page already exists, select it...
					//
					m_mapOfSelectorToSingletonTabPage[originalNodeKey].Selected = true;
				}
				else if (m_mapOfSelectorToSingletonTabPage.ContainsKey(familyNodeKey))
				{
					//
					// If singleton tab page already exists, select it...
					//
					m_mapOfSelectorToSingletonTabPage[familyNodeKey].Selected = true;
				}
				else
				{
					//
					// Flag if mode is singleton
					//
					bool singleton = false;

					ModeFormInterface modeFormInterface = null;
					ModeSelector.ModeSelectorNodeKey nodeKey = ModeSelector.ModeSelectorNodeKey.None;
					switch (familyNodeKey)
					{
						case ModeSelector.ModeSelectorNodeKey.Cards_AVR:
						{
							//
							// Check if an AVR card family
							//
							if (ModeSelector.IsModeKeyOfFamily(originalNodeKey, ModeSelector.ModeSelectorNodeKey.Cards_AVR))
							{
								// A new card tab is opened on every selection, with no project
								// path or specification; these modes are never singletons.
								modeFormInterface = new AVRCardsFormInterface(originalNodeKey, "", null);
							}
							// If the node is not of the family, the interface stays null and
							// nothing is opened.
							nodeKey = originalNodeKey;
							break;
						}

						case ModeSelector.ModeSelectorNodeKey.Cards_PIC:
						{
							//
							// Check if an PIC card family
							//
							if (ModeSelector.IsModeKeyOfFamily(originalNodeKey, ModeSelector.ModeSelectorNodeKey.Cards_PIC))
							{
								modeFormInterface = new PICCardsFormInterface(originalNodeKey, "", null);
							}
							nodeKey = originalNodeKey;
							break;
						}

						// Each transparent bus mode is its own singleton, keyed by the family key
						// passed in.
						case ModeSelector.ModeSelectorNodeKey.Transparent_FBUS:
						case ModeSelector.ModeSelectorNodeKey.Transparent_MBUS:
						case ModeSelector.ModeSelectorNodeKey.Transparent_SIM:
						{
							singleton = true;
							modeFormInterface = new TranspFormInterface(familyNodeKey);
							nodeKey = familyNodeKey;
							break;
						}

						case ModeSelector.ModeSelectorNodeKey.TestFixture:
						{
							singleton = true;
							modeFormInterface = new TestFixtureFormInterface(familyNodeKey);
							nodeKey = familyNodeKey;
							break;
						}
					}

					if (modeFormInterface != null)
					{
						ActivateModeFormInterface(nodeKey, modeFormInterface, singleton);
					}
				}
			}
		}

		/// <summary>
		/// Activates specified mode by project
		/// </summary>
		/// <param name="projectFilePath">Path to project file</param>
		/// <param name="modeKey">Specified mode</param>
		/// <param name="specificationNode">Specification node of project file</param>
		private bool ActivateModeByProject(string projectFilePath, ModeSelector.ModeSelectorNodeKey modeKey, XmlNode specificationNode)
		{
			using (SscContextTracer t = new SscContextTracer(Program.Tracer))
			{
				//
				// Convert mode key to selector key
				//
				t.Verbose("Converting mode key to family...");
				// Only AVR and PIC card modes can be loaded from a project; every other key stays
				// None and is rejected.
				ModeSelector.ModeSelectorNodeKey nodeKey = ModeSelector.ModeSelectorNodeKey.None;
				if (ModeSelector.IsModeKeyOfFamily(modeKey, ModeSelector.ModeSelectorNodeKey.Cards_AVR))
				{
					nodeKey = ModeSelector.ModeSelectorNodeKey.Cards_AVR;
				}
				else if (ModeSelector.IsModeKeyOfFamily(modeKey, ModeSelector.ModeSelectorNodeKey.Cards_PIC))
				{
					nodeKey = ModeSelector.ModeSelectorNodeKey.Cards_PIC;
				}

				//
				// Create form interface object
				//
				try
				{
					ModeFormInterface modeFormInterface = null;
					switch (nodeKey)
					{
						case ModeSelector.ModeSelectorNodeKey.Cards_AVR:
							modeFormInterface = new AVRCardsFormInterface(modeKey, projectFilePath, specificationNode);
							break;

						case ModeSelector.ModeSelectorNodeKey.Cards_PIC:
							modeFormInterface = new PICCardsFormInterface(modeKey, projectFilePath, specificationNode);
							break;

						default:
							return false;
					}

					//
					// Activate mode
					//
					if (modeFormInterface != null)
					{
						// The specific mode key is stored on the tab, not the family key, so icon
						// and savability checks see the real card type.
						ActivateModeFormInterface(modeKey, modeFormInterface, false);
					}
				}
				catch
				{
					// A constructor failure is turned into false, which the caller reports as an
					// invalid project file.
					return false;
				}
			}

			return true;
		}

		void TabControl_SelectionChanged(Crownwood.DotNetMagic.Controls.TabControl sender, Crownwood.DotNetMagic.Controls.TabPage oldPage, Crownwood.DotNetMagic.Controls.TabPage newPage)
		{
			UpdateTitle();
		}

		public void UpdateTitle()
		{
			///
			/// Standard title is product name
			///
			string title = Program.ProductName;

			//
			// Get selected tab pare
			//
			ModeTabPage modeTabPage = (ModeTabPage)m_mainForm.TabControl.SelectedTab;
			// With no tab selected, the title is just the product name.
			if (modeTabPage != null)
			{
				//
				// Append its specific main title
				//
				string formMainTitle = modeTabPage.FormInterface.MainTitle;
				// An empty mode title adds no " - " separator.
				if (formMainTitle.Length > 0)
				{
					title += " - " + formMainTitle;
				}

				// Form signal selection
				modeTabPage.FormInterface.OnSelected();
			}

			//
			// Set form main title
			//
			Form.Text = title;
		}
	}
}
