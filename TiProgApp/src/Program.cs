using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Configuration;
using System.Globalization;
using System.Xml;
using System.Drawing;
using TiProgApp;
using TiProgApp.Properties;
using Brivovo.HW.Shared.CommonLib;
using Brivovo.TiProg.Transport;
using Brivovo.TiProg.Transport.Control;

namespace TiProgApp
{
	/// <summary>
	/// A main class of the TiProg application.
	/// It's designed like the Singleton. Also it provides the configuration and connection objects.
	/// </summary>
	static class Program
	{
		#region Members

		// Tracer object
		private static SscTracer m_tracer = new SscTracer("TiProgApp");

		// Configuration object
		private static Configuration m_applicationConfig;
		/// <summary>
		/// Invoked by CancelCurrentOperation; handlers are added and removed through the
		/// synchronized CancelEvent accessors or by SwitchOperationInProgress.
		/// </summary>
		private static EventHandler m_cancelEventHandler;

		// Settings of the application
		private static AppConfigSection m_applicationConfigSection;
		/// <summary>
		/// Null until first read of Language, which then builds it from the stored config name, so
		/// the config section must be prepared before any read.
		/// </summary>
		private static CultureInfo m_language;

		// Firmware that the program offers for update
		private static IFirmware m_updateFirmware;

		// Transport container object
		private static TransportContainer m_transportContainer = new TransportContainer();
		/// <summary>
		/// Starts unsignalled; once set it stays set until reset, so every thread waiting on it
		/// sees the abort.
		/// </summary>
		private static ManualResetEvent m_globalAbortEvent = new ManualResetEvent(false);

		// Global event of the changed language
		private static EventHandler m_updateLanguageEvent;

		// Main form of the application. All application work should be done within it.
		private static MainFormInterface m_mainFormControl;

		/// <summary>
		/// Set only by ParseCommandLineSwitches, which runs before the main form is created and
		/// before the mode is chosen.
		/// </summary>
		private static bool _isTestMode = false;
		#endregion Members

		#region Event handlers

		/// <summary>
		/// Global event handler for cancelling of a long operation in a current task
		/// </summary>
		public static event EventHandler CancelEvent
		{
			// Synchronized accessors lock on the type, so concurrent add and remove cannot lose a
			// handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_cancelEventHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_cancelEventHandler -= value; }
		}

		#endregion Event handlers

		#region Getters
		/// <summary>
		/// Access to the SSC tracer
		/// </summary>
		public static SscTracer Tracer
		{
			[DebuggerStepThrough]
			get { return m_tracer; }
		}

		/// <summary>
		/// Access to the application configuration
		/// </summary>
		public static AppConfigSection Config
		{
			get { return m_applicationConfigSection; }
		}

		/// <summary>
		/// Access to the transport container
		/// </summary>
		public static TransportContainer TransportContainer
		{
			get { return m_transportContainer; }
		}

		/// <summary>
		/// Global event handler for signaling about all running threads that they should stop
		/// </summary>
		public static EventWaitHandle GlobalAbortEvent
		{
			get { return m_globalAbortEvent; }
		}

		/// <summary>
		/// Active language of the application
		/// </summary>
		public static CultureInfo Language
		{
			get
			{
				if (m_language == null)
				{
					// Throws if the stored name is not a valid culture; LoadApplicationConfig
					// catches this and falls back to "en".
					m_language = new CultureInfo(m_applicationConfigSection.Language);
				}
				return m_language;
			}
			set
			{
				// Culture names are compared, so assigning an equal culture again skips the
				// resource, thread and event updates.
				if (m_language == null || m_language.Name != value.Name)
				{
					m_language = value;
					// The new name is written to the config section here, and is persisted only
					// when SaveApplicationConfig runs on exit.
					m_applicationConfigSection.Language = value.Name;
					Resources.Culture = value;
					// Only the calling thread gets the new UI culture; other threads keep the
					// culture they already had.
					Thread.CurrentThread.CurrentUICulture = value;

					if (m_updateLanguageEvent != null)
					{
						// Raised after Resources.Culture is switched, so handlers that reload
						// texts see the new language.
						m_updateLanguageEvent(null, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Minimum firmware version requirement of the application
		/// </summary>
		/// <remarks>
		/// This value is used to validate that program can work with current device.
		/// </remarks>
		public static FirmwareVersion MinimumFirmwareVersion
		{
			// A new object is returned on each read; compare versions through Combined rather than
			// by reference.
			get { return new FirmwareVersion(0, 9, 3); }
		}

		/// <summary>
		/// The required firmware version for the application
		/// </summary>
		/// <remarks>
		/// If newer version of the firmware is available with the program then it can be recommended for update.
		/// Otherwise only minimum firmware requirement is considered.
		/// </remarks>
		public static FirmwareVersion RequiredFirmwareVersion
		{
			get
			{
				if (m_updateFirmware != null)
				{
					// The bundled firmware is recommended only when strictly newer than the
					// minimum; an equal or older file leaves 0.9.3 as the requirement.
					if (m_updateFirmware.Version.Combined > MinimumFirmwareVersion.Combined)
					{
						return m_updateFirmware.Version;
					}
				}
				return MinimumFirmwareVersion;
			}
		}

		/// <summary>
		/// Software version of the application
		/// </summary>
		public static Version SoftwareVersion
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				return assembly.GetName().Version;
			}
		}

		/// <summary>
		/// Product name of the application
		/// </summary>
		public static string ProductName
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				if (attributes.Length > 0)
				{
					AssemblyProductAttribute titleAttribute = attributes[0] as AssemblyProductAttribute;
					if (titleAttribute != null)
					{
						return titleAttribute.Product;
					}
				}
				// An empty string is returned when the assembly has no product attribute.
				return "";
			}
		}

		/// <summary>
		/// Copyright information of the application
		/// </summary>
		public static string Copyright
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (attributes.Length > 0)
				{
					AssemblyCopyrightAttribute titleAttribute = attributes[0] as AssemblyCopyrightAttribute;
					if (titleAttribute != null)
					{
						return titleAttribute.Copyright;
					}
				}
				return "";
			}
		}

		/// <summary>
		/// Path of the application startup folder
		/// </summary>
		public static string StartupPath
		{
			get { return Application.StartupPath; }
		}

		/// <summary>
		/// Global event handler for changing language of user interface
		/// </summary>
		public static event EventHandler UpdateLanguage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_updateLanguageEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_updateLanguageEvent -= value; }
		}

		/// <summary>
		/// Main form object of the application
		/// </summary>
		public static MainFormInterface MainFormControl
		{
			get { return m_mainFormControl; }
		}

		/// <summary>
		/// Active visual style of all dotNetMagic controls
		/// </summary>
		public static Crownwood.DotNetMagic.Common.VisualStyle VisualStyle
		{
			get { return Crownwood.DotNetMagic.Common.VisualStyle.IDE2005; }
		}

		/// <summary>
		/// The list of available serial port names
		/// </summary>
		public static SortedListOfPorts CommPortNames
		{
			get { return _GetListOfPortNames("^SSDL"); }
		}

		/// <summary>
		/// The list of available serial port names for a test fixture
		/// </summary>
		public static SortedListOfPorts TestFixtureCommPortNames
		{
			get { return _GetListOfPortNames("^TEST"); }
		}

		/// <summary>
		/// Generates a list of recent project loaded into the application
		/// </summary>
		public static StringCollection RecentProjects
		{
			get
			{
				StringCollection list = new StringCollection();
				// Entries are stored as one '|'-joined string; empty pieces, including the one
				// after the trailing '|', and repeats are dropped.
				string[] recent = Config.RecentProjects.Split('|');
				foreach (string project in recent)
				{
					if (project.Length != 0)
					{
						if (!list.Contains(project))
						{
							list.Add(project);
						}
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Logo used throughout the application
		/// </summary>
		public static Bitmap Logo
		{
			get
			{
				Bitmap result = Branding.Image_Company;
				string fullName = StartupPath + "\\" + Branding.text_LogoFileName;
				if (File.Exists(fullName))
				{
					try
					{
						XmlDocument doc = new XmlDocument();
						doc.PreserveWhitespace = true;
						doc.Load(fullName);
						// Expected to throw when the signature does not match the key; the empty
						// catch below then keeps the built-in company image.
						FirmwareUpdate.CheckXmlSignature(doc, Resources.TiProgLogoPublicKey);
						string data = doc.SelectSingleNode("Content/BinData").InnerText;
						Byte[] bits = Convert.FromBase64String(data);
						result = new Bitmap(new MemoryStream(bits));
					}
					catch { }
				}
				return result;
			}
		}

		/// <summary>
		/// Flag of the test mode
		/// </summary>
		public static bool IsTestMode
		{
			get { return _isTestMode; }
		}
		#endregion Getters

		#region Interface

		/// <summary>
		/// Update the current list of recently used project files.
		/// </summary>
		/// <param name="projectFilePath">Path to a project file.</param>
		public static void AddProjectToRecent(string projectFilePath)
		{
			// A null path throws here rather than returning.
			if (projectFilePath.Length == 0)
			{
				// No valid project file to add
				return;
			}

			// Generate updated list of recently used projects first
			StringCollection list = new StringCollection();
			list.Add(projectFilePath);

			// counter counts the new path too, so the list holds at most four entries: the new
			// path plus the three most recent others.
			int counter = 1;
			string[] recent = Config.RecentProjects.Split('|');
			foreach (string project in recent)
			{
				if (project.Length != 0)
				{
					if (!list.Contains(project))
					{
						list.Add(project);
						counter++;
						// The new path is already in the list, so an older copy of it is skipped
						// and the path moves to the front.
						if (counter >= 4) break;
					}
				}
			}

			// Store the new list of recently used projects
			string result = "";
			foreach (string project in list)
			{
				// Every entry gets a trailing '|'; RecentProjects drops the empty piece this
				// leaves, e.g. "a|b|" reads back as two entries.
				result += project + "|";
			}
			Config.RecentProjects = result;
		}

		/// <summary>
		/// Performs switch to offline/online mode
		/// </summary>
		public static void SwitchOnOffLine(bool online, string commPortName)
		{
			if (!online)
			{
				// Super special handling for offline command - skip the processing queue because this command brings application down.
				CommandOffline command = new CommandOffline();
				TransportContainer.AddCommand(command);
				// Clearing the stored port means the next start stays offline instead of
				// reconnecting.
				Config.COMPortName = "";
			}
			else if (commPortName.Length > 0)
			{
				// Create a command with specified communication port
				CommandOnline command = new CommandOnline(commPortName);
				TransportContainer.AddCommand(command);
				// When online is requested with an empty port name, nothing is queued and the
				// stored port is left unchanged.
				Config.COMPortName = commPortName;
			}
		}

		/// <summary>
		/// Switches in-progress state of the current operation. 
		/// </summary>
		/// <param name="isOperationInProgress">Flag of state.</param>
		/// <param name="transportAccess">Object to test running command</param>
		/// <param name="cancelHandler">Event handler to signal about cancellation requests</param>
		public static void SwitchOperationInProgress(bool isOperationInProgress, TransportExclusiveAccess transportAccess, EventHandler cancelHandler)
		{
			// Register cancel event handler
			if (cancelHandler != null)
			{
				if (isOperationInProgress)
				{
					// The handler has to be passed again with false to unsubscribe, otherwise
					// later cancel requests still reach it.
					m_cancelEventHandler += cancelHandler;
				}
				else
				{
					m_cancelEventHandler -= cancelHandler;
				}
			}

			// Special command to toggle in-progress state
			CommandOperationInProgress command = new CommandOperationInProgress(isOperationInProgress);
			if (transportAccess != null)
			{
				// A caller that holds exclusive transport access runs the command synchronously;
				// queuing it instead could wait behind that same access.
				transportAccess.TransportState.ProcessCommandSync(command, transportAccess);
			}
			else
			{
				TransportContainer.AddCommand(command);
			}
		}

		/// <summary>
		/// Saves application configuration.
		/// </summary>
		static void SaveApplicationConfig()
		{
			using (SscContextTracer mt = new SscContextTracer(Tracer))
			{
				try
				{
					// Full mode writes every property, including ones still at their defaults.
					m_applicationConfig.Save(ConfigurationSaveMode.Full);
				}
				catch (Exception exc)
				{
					// A failed save is logged only; changed settings are then lost without telling
					// the user.
					mt.Error("Error saving configuration:\n{0}.", exc);
				}
			}
		}

		/// <summary>
		/// Application main function
		/// </summary>
		/// <param name="args">String parameters of the application</param>
		[STAThread]
		static void Main(string[] args)
		{
			Tracer.LogFile = TiProgApp.Properties.Settings.Default.LogFile;
			using (SscContextTracer mt = new SscContextTracer(Tracer))
			{
				// Have to catch all unhandled exceptions, since this is the only way to log them
				AppDomain currentDomain = AppDomain.CurrentDomain;
				currentDomain.UnhandledException += OnUnhandledException;

				// Standard boiler.

				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);

				// Make sure application configuration is not empty because loading needs saved settings.
				// The actual values of settings don't matter at this point, since they are overridden by load.
				PrepareApplicationConfig();

				// These calls process various startup activities in specific order. These should not be moved around.
				LoadApplicationConfig();

				// Make all resources look at User Interface language
				Resources.Culture = Language;
				// Reading Language here uses the value LoadApplicationConfig has already loaded or
				// replaced with the fallback.
				Thread.CurrentThread.CurrentUICulture = Language;

				// Load firmware update from a file
				try
				{
					// m_updateFirmware stays null on failure, so RequiredFirmwareVersion falls
					// back to the minimum.
					m_updateFirmware = LoadFirmwareFile();
				}
				catch (Exception exc)
				{
					mt.Error("Error loading firmware: {0}", exc.Message);
				}

				// Parsing command line switches
				ParseCommandLineSwitches(args);

				// Create and load a form
				m_mainFormControl = new MainFormInterface();

				// Start application comm connection monitoring
				// to make the application start off-line and must be connected before sending first command.
				m_transportContainer.StartTransport();

				// All command-line arguments that are not switches are project files
				foreach (string arg in args)
				{
					// Any argument starting with '-' is treated as a switch, even an unknown one,
					// and is not loaded as a project.
					if (!arg.StartsWith("-"))
						m_mainFormControl.LoadProject(arg);
				}
				// Test mode is applied after project files load, so the fixture mode is active
				// when the main loop starts.
				if (IsTestMode)
				{ // всегда в режиме тестирования
					m_mainFormControl.ActivateModeBySelector(ModeSelector.ModeSelectorNodeKey.TestFixture,
																	  ModeSelector.ModeSelectorNodeKey.TestFixture);
				}
				// Enter application main loop
				m_mainFormControl.RunApplication();
				// Close connection
				m_transportContainer.Dispose();

				// Save configuration on exit
				SaveApplicationConfig();

			} // using
		}


		/// <summary>
		/// Парсинг параметров командной строки
		/// </summary>
		/// <param name="args">Command-line arguments</param>
		private static void ParseCommandLineSwitches(string[] args)
		{
			foreach (string arg in args)
			{
				if (arg.StartsWith("-"))
				{
					if (arg == "-test")
					{
						_isTestMode = true;
					}
				}
			}
		}

		/// <summary>
		/// Handler for exceptions
		/// </summary>
		/// <param name="sender">Object who sent a message</param>
		/// <param name="e">Arguments of the event</param>
		static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// The cast fails for a thrown object that is not an Exception.
			Exception exception = (Exception)e.ExceptionObject;

			// Write exception to the SSC tracer
			Tracer.Error(exception.ToString());

			// Call into event logger as well
			if (!EventLog.SourceExists("TiProg"))
			{
				// Creating an event source needs administrative rights; without them this throws
				// inside the handler itself.
				EventLog.CreateEventSource("TiProg", "TiProg Log");
			}
			EventLog al = new EventLog();
			al.Source = "TiProg";
			al.WriteEntry(exception.ToString(), EventLogEntryType.Error);

			// Show a message 
			MessageBox.Show("An exception occurred. Created an entry in the event log file.");
		}

		/// <summary>
		/// Load the firmware from a file
		/// </summary>
		/// <throws>Exceptions if loading fails</throws>
		/// <returns>An object that represents the firmware</returns>
		public static IFirmware LoadFirmwareFile()
		{
			return FirmwareUpdate.CreateFromXmlFile(StartupPath + "\\Firmware\\" + Branding.text_FirmwareFileName);
		}

		/// <summary>
		/// Prepares application configuration.
		/// </summary>
		static void PrepareApplicationConfig()
		{
			using (new SscContextTracer(Tracer))
			{
				// The config file will be stored in the application user data folder
				string configFile = Application.UserAppDataPath + "\\user.config";

				ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
				configFileMap.LocalUserConfigFilename = configFile;
				configFileMap.RoamingUserConfigFilename = configFile;
				// The machine-level file lives next to the executable, while per-user settings go
				// to user.config in the user data folder.
				configFileMap.ExeConfigFilename = Application.ExecutablePath + ".config";

				// Open configuration
				m_applicationConfig = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.PerUserRoamingAndLocal);

				// Open application specific section of the configuration
				m_applicationConfigSection = m_applicationConfig.Sections[Application.ProductName] as AppConfigSection;

				if (m_applicationConfigSection == null)
				{
					// Configuration section is missing. Have to create the new one
					m_applicationConfigSection = new AppConfigSection();
					// Lets the section be defined at user level so it can be stored in the
					// per-user file.
					m_applicationConfigSection.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;

					// Add application configuration section
					m_applicationConfig.Sections.Add(Application.ProductName, m_applicationConfigSection);

					// Load the new persistent properties
					m_applicationConfigSection = m_applicationConfig.Sections[Application.ProductName] as AppConfigSection;
				}

				// Configuration should not to be saved at this moment because default values are empty.
				// The same reason to NOT load configuration inside Config section.
			}
		}

		/// <summary>
		/// Loads application configuration.
		/// This function must be called after application main UI is created.
		/// </summary>
		static void LoadApplicationConfig()
		{
			using (new SscContextTracer(Tracer))
			{
				// Default property values
				CultureInfo language = new CultureInfo("en");
				// An empty port name is the fallback, which keeps the application offline.
				string commPortName = "";

				// Load persistent properties from config. This needs to be done at this point, since this is the first place
				// where user settings are available.
				try
				{
					// Reading Language here may throw on a bad stored culture; the catch keeps
					// both defaults.
					language = Language;
					commPortName = Config.COMPortName;
				}
				catch
				{
					// Fallback to default
				}

				// Set apperance properties
				Language = language;

				// Enter in last state communications
				if (commPortName.Length > 0)
				{
					// Reconnects to the port used in the previous session; at this point the
					// command is only queued.
					SwitchOnOffLine(true, commPortName);
				}
			}
		}

		/// <summary>
		/// Shows a dialog to notify user about mandatory firmware upgrade requirement
		/// </summary>
		public static void ShowFirmwareUpgradeRequiredDialog()
		{
			DialogResult result = MessageBox.Show(MainFormControl.Form, Resources.text_FirmwareUpgradeRequired,
				Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
			// Cancelling the prompt skips the wizard, leaving the device on firmware below the
			// requirement.
			if (result == DialogResult.OK)
			{
				ShowUpdateWizard();
			}
		}

		/// <summary>
		/// Shows dialog with the firmware update wizard
		/// </summary>
		public static void ShowUpdateWizard()
		{
			// Attempt to load the firmware from file;
			try
			{
				// The firmware file is reloaded on each call, so it is read afresh instead of
				// using m_updateFirmware.
				IFirmware firmware = Program.LoadFirmwareFile();
				using (Stream stream = firmware.GetStream())
				{
					// Run update wizard with the curent firmware.
					UpdateWizard wizard = new UpdateWizard(TransportContainer.CachedFirmwareInfo, firmware.Version, stream, TransportContainer.GetCachedCOMPortName());
					wizard.ShowDialog(MainFormControl.Form);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show(MainFormControl.Form, 
					Resources.text_UpdateWizard_CantReadFirmware
					+ "\n\n"
					+ String.Format(Resources.text_UpdateWizard_MsgError, exc.Message),
					ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Cancels current long running operation
		/// </summary>
		public static void CancelCurrentOperation()
		{
			if (m_cancelEventHandler != null)
			{
				// Every handler registered through SwitchOperationInProgress is called, on the
				// caller's thread.
				m_cancelEventHandler(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Получает список имен COM-портов
		/// </summary>
		private static SortedListOfPorts _GetListOfPortNames(string serialFilter)
		{
			// The filter argument is not used; both port lists return the same unfiltered list.
			return SortedListOfPorts.BuildListOfPorts(false, "");
		}

		#endregion Interface
	}
}
