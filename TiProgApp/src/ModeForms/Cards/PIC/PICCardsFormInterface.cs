/*
 * Implements the card mode for PIC devices. Initialize builds the specification from the project
 * path and XML node, creates the form and wires its Write, Lock and Read buttons. Each button sets
 * the operation type in the progress data and starts the operation thread, which reads that type.
 * Specification and transport connection changes refresh the form. Closing asks first about a
 * running operation, then about unsaved changes, and saving may prompt for a path. Deactivation
 * unsubscribes from the shared transport before the base stops the thread and closes the form.
 */
using System;
using System.Xml;
using System.Windows.Forms;

using Brivovo.TiProg.Transport;

namespace TiProgApp.ModeForms.Cards.PIC
{
    //! Concrete implementation of CardsFormInterface for PIC cards.
	public class PICCardsFormInterface : CardsFormInterface
	{
		// Main
		public override void UpdateAllLanguageDependantTexts()
		{
			m_form.SafeUpdateUI(true);
		}

        // Public entry points
        
        public PICCardsFormInterface(ModeSelector.ModeSelectorNodeKey mode, string projectFilePath, XmlNode specificationNode) : base(mode)
		{
			// With an empty project path, the mode's UI text serves as the path, which builds a
			// project from default settings.
			Initialize(projectFilePath, specificationNode);
		}

        // Privates

		private void Initialize(string projectFilePath, XmlNode specificationNode)
		{
			// <!Attributes>
			if (projectFilePath.Length == 0)
			{
				// <!special case: build from default settings>
                projectFilePath = ModeSelector.ModeKeyToUIText(ModeKey);
				// </special case>
			}
			// create specification data and form
			m_specificationData = new CardsSpecificationData(ModeKey, projectFilePath, specificationNode);
			// The form's caption comes from the mode key as well, independent of the project path.
			PICCardsFormUI form = new PICCardsFormUI(this, ModeSelector.ModeKeyToUIText(ModeKey));
			m_form = form;
			// set handler
			form.WriteButton.Click += WriteButton_Click;
			form.LockButton.Click += LockButton_Click;
			form.ReadButton.Click += ReadButton_Click;

			// Each specification edit refreshes the form.
			Specification.Change += Specification_Change;

			// Runs only after m_form and the specification exist, since it refreshes the form.
			UpdateAllLanguageDependantTexts();
			
			// register with transp, before creating the thread
			TransportSharedAccess transportAccess = Program.TransportContainer.GetSharedAccess();
			// The subscription is made before the thread is created, so connection changes reach
			// the form from the start. OnDisactivate removes it.
			transportAccess.ConnectionStateChanged += OnUpdateConnectionState;
			// create the operation thread
			m_threadOfOperation = new PICOperationThread(this);
		}

		private void Specification_Change(object sender, System.EventArgs e)
		{
			m_form.SafeUpdateUI(false);
		}

		public override bool Save(bool saveAs)
		{
			// A dialog is shown for Save As and for a project that has never been saved. Otherwise
			// the current path is reused silently.
			if (saveAs || !Specification.OnceSaved)
			{
				// notify the user about save
				SaveFileDialog saveDialog = new SaveFileDialog();
				saveDialog.FileName = Specification.ProjectFilePath;
				saveDialog.Title = Resources.text_SaveFileDialog_Project;
				saveDialog.Filter = Resources.text_FileDialog_Filter_Project;
				// Cancel stays the result if both dialog attempts fail to produce one.
				DialogResult dlgResult = DialogResult.Cancel;
				try 
				{
					dlgResult = saveDialog.ShowDialog(Form);
				}
				catch (Exception)
				{
					// bugfix patch for Win2k issue with file path name defaults
					saveDialog.FileName = "";
					// The second attempt retries the dialog with an empty default file name.
					dlgResult = saveDialog.ShowDialog(Form);
				}
				// If the dialog is cancelled, the path, OnceSaved and the title all stay
				// unchanged.
				if (dlgResult != DialogResult.OK)
                {
					saveDialog.Dispose();
                    return false;
                }
                //---
				Specification.ProjectFilePath = saveDialog.FileName;
				saveDialog.Dispose();
				// OnceSaved and the new path are set before writing, so if SaveToFile then fails,
				// a later plain Save reuses this path without asking.
				Specification.OnceSaved = true;
                Program.MainFormControl.UpdateTitle();
			}

			try
			{
				// Any exception from the write is shown and turned into a false return.
				Specification.SaveToFile();
			}
			catch (Exception x)
			{
				// The project stays unsaved, and the form stays open when it was closing.
				MessageBox.Show(Form, x.Message, Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			// A project is added to the recent list only after a successful write.
			Program.AddProjectToRecent(Specification.ProjectFilePath);
			return true;
		}

		public override bool CheckForAllowToClose()
		{
			// The running operation is settled first, so the save prompt never appears while the
			// thread is still working.
			if (!AllowCancelCurrentOperation())
				return false;
			if (!AllowDiscardSpecificationChange())
				return false;
			return true;
		}

		private bool AllowDiscardSpecificationChange()
		{
			if (!Specification.DataChanged)
				return true;
			// notify the user about save
			string msg = String.Format(Resources.text_ConfirmSaveOfProject, Specification.ProjectFilePath);
			// Yes saves and closes only if the save succeeds, No discards the changes, and Cancel
			// or any other result keeps the form open.
			DialogResult res = MessageBox.Show(Form, msg, Program.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
			switch (res)
			{
				case DialogResult.Yes:
					return Save(false);
				case DialogResult.No:
					return true;
				default:
					return false;
			}
		}

		public override void OnDisactivate()
		{
			// The closed form takes no more connection state changes.
			Program.TransportContainer.GetSharedAccess().ConnectionStateChanged -= OnUpdateConnectionState;
			// The base stops the operation thread and then closes the form.
			base.OnDisactivate();
		}

		private void OnUpdateConnectionState(object sender, ConnectionStateChangedEventArgs connectionStateArgs)
		{
			m_form.SafeUpdateUI(false);
		}

		//**************************************************************************
		// * UI event handlers *

		private void WriteButton_Click(object sender, System.EventArgs e)
		{
            // When the device needs a firmware upgrade, the required dialog is shown and nothing
            // starts.
            if (!CheckForFirmwareUpgrade())
            {
                return;
            }
            
            // Progress is reset to Idle at 0 percent before the thread starts, and the thread
            // reads Operation to decide what to do.
            Progress.State = ProgressData.TypeOfUIState.Idle;
			Progress.Operation = ProgressData.TypeOfOperation.WriteCard;
            Program.MainFormControl.StatusBarInterface.ProgressPanel_Value = 0;
			m_threadOfOperation.Start();
		}

		private void LockButton_Click(object sender, System.EventArgs e)
		{
            if (!CheckForFirmwareUpgrade())
            {
                return;
            }
            
			Progress.State = ProgressData.TypeOfUIState.Idle;
			Progress.Operation = ProgressData.TypeOfOperation.LockCard;
			Program.MainFormControl.StatusBarInterface.ProgressPanel_Value = 0;
			m_threadOfOperation.Start();
		}

		private void ReadButton_Click(object sender, System.EventArgs e)
		{
            if (!CheckForFirmwareUpgrade())
            {
                return;
            }
            
            Progress.State = ProgressData.TypeOfUIState.Idle;
			Progress.Operation = ProgressData.TypeOfOperation.ReadCard;
			Program.MainFormControl.StatusBarInterface.ProgressPanel_Value = 0;
			m_threadOfOperation.Start();
		}
	}
}
