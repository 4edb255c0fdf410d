/*
 * Connects the AVR cards mode's window to its project data and to the shared programmer
 * connection. Initialize builds the specification data and then the form, wires the Write, Lock
 * and Read buttons, and subscribes to specification changes and connection-state changes, both of
 * which refresh the form. Each button handler checks the firmware, resets the shared progress to
 * Idle with its own operation, zeroes the status-bar progress and starts the single operation
 * thread. Save and CheckForAllowToClose protect unsaved project data when the user saves or
 * closes.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Brivovo.HW.Shared.CommonLib;
using TiProgApp.Properties;

namespace TiProgApp.ModeForms.Cards.AVR
{
    public class AVRCardsFormInterface : CardsFormInterface
    {
        public override void UpdateAllLanguageDependantTexts()
        {
            // Language changes pass true to SafeUpdateUI, while data changes and connection
            // changes below pass false.
            m_form.SafeUpdateUI(true);
        }

        /// <summary>
        /// Typed view of the base class's specification data; the cast throws if that field holds
        /// another type, and DebuggerStepThrough makes the debugger step over this getter.
        /// </summary>
        public AVRSpecificationData Specification { [System.Diagnostics.DebuggerStepThrough] get { return (AVRSpecificationData) m_specificationData; } }

        public AVRCardsFormInterface(ModeSelector.ModeSelectorNodeKey mode, string projectFilePath, XmlNode specificationNode)
            : base(mode)
        {
            // An empty path gives an unsaved project the mode's display text as its name, which
            // later seeds the save dialog's file name.
            if (projectFilePath.Length == 0)
                projectFilePath = ModeSelector.ModeKeyToUIText(ModeKey);

            Initialize(projectFilePath, specificationNode);
        }

        private void Initialize(string projectFilePath, XmlNode specificationNode)
        {
            // The specification must exist before the Change subscription below, which reaches it
            // through the Specification property.
            m_specificationData = new AVRSpecificationData(ModeKey, projectFilePath, specificationNode);

            AVRCardsFormUI form = new AVRCardsFormUI(this, ModeSelector.ModeKeyToUIText(ModeKey));
            m_form = form;

            form.WriteButton.Click += WriteButton_Click;
            form.LockButton.Click += LockButton_Click;
            form.ReadButton.Click += ReadButton_Click;

            Specification.Change += Specification_Change;

            UpdateAllLanguageDependantTexts();

            // OnDisactivate removes the subscription, so a closed form gets no more updates.
            TransportSharedAccess transportAccess = Program.TransportContainer.GetSharedAccess();
            transportAccess.ConnectionStateChanged += OnUpdateConnectionState;

            // Created last and started by each button handler, so one instance serves Write, Lock
            // and Read.
            m_threadOfOperation = new AVROperationThread(this);
        }

        void Specification_Change(object sender, EventArgs e)
        {
            m_form.SafeUpdateUI(false);
        }

        public override bool Save(bool saveAs)
        {
            // The dialog is skipped only for a plain Save of a project that was already saved
            // once; Save As and a first save always ask for a path.
            if (saveAs || !Specification.OnceSaved)
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = Specification.ProjectFilePath;
                saveFileDialog.Title = Resources.text_SaveFileDialog_Project;
                saveFileDialog.Filter = Resources.text_FileDialog_Filter_Project;

                DialogResult resDialog = DialogResult.Cancel;
                try
                {
                    // If showing the dialog throws with the preset file name, it is shown once
                    // more with an empty name; a second failure propagates to the caller.
                    resDialog = saveFileDialog.ShowDialog(Form);
                }
                catch (Exception)
                {
                    saveFileDialog.FileName = "";
                    resDialog = saveFileDialog.ShowDialog(Form);
                }

                // Cancel returns false without writing, which also keeps a closing form open when
                // called from AllowDiscardSpecificationChange.
                if (DialogResult.OK != resDialog)
                {
                    saveFileDialog.Dispose();
                    return false;
                }

                // The path and OnceSaved are set before the write, so they stay changed even if
                // SaveToFile fails below, and a later plain Save then writes here without asking.
                Specification.ProjectFilePath = saveFileDialog.FileName;
                saveFileDialog.Dispose();
                Specification.OnceSaved = true;

                Program.MainFormControl.UpdateTitle();
            }

            try
            {
                Specification.SaveToFile();
            }
            catch (Exception x)
            {
                // The project stays unsaved, and the form stays open when it was closing.
                MessageBox.Show(Form, x.Message, Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // Only a successful write adds the path to the recent-projects list.
            Program.AddProjectToRecent(Specification.ProjectFilePath);

            return true;
        }

        public override bool CheckForAllowToClose()
        {
            // The running operation is checked first, so the save prompt appears only after the
            // user agrees to cancel that operation.
            if (!AllowCancelCurrentOperation())
                return false;
            if (!AllowDiscardSpecificationChange())
                return false;

            return true;
        }

        public override void OnDisactivate()
        {
            Program.TransportContainer.GetSharedAccess().ConnectionStateChanged -= OnUpdateConnectionState;
            base.OnDisactivate();
        }

        private bool AllowDiscardSpecificationChange()
        {
            // Unchanged data allows closing without any prompt.
            if (!Specification.DataChanged)
                return true;

            string confirmText = string.Format(Resources.text_ConfirmSaveOfProject, Specification.ProjectFilePath);
            DialogResult res = MessageBox.Show(Form, confirmText, Program.ProductName,
                                                        MessageBoxButtons.YesNoCancel,
                                                        MessageBoxIcon.Exclamation);
            // Yes allows closing only if the save succeeds; No discards the changes; Cancel or
            // dismissing the box keeps the form open.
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


        void OnUpdateConnectionState(object sender, ConnectionStateChangedEventArgs connectionStateArgs)
        {
            m_form.SafeUpdateUI(false);
        }

        void WriteButton_Click(object sender, EventArgs e)
        {
            // When the firmware check fails, the handler stops here and leaves progress, the
            // status bar and the thread untouched.
            if (!CheckForFirmwareUpgrade())
                return;

            // Progress starts from Idle with this operation recorded before the thread starts, and
            // the status bar is zeroed for the new run.
            Progress.State = ProgressData.TypeOfUIState.Idle;
            Progress.Operation = ProgressData.TypeOfOperation.WriteCard;

            Program.MainFormControl.StatusBarInterface.ProgressPanel_Value = 0;

            m_threadOfOperation.Start();
        }

        void LockButton_Click(object sender, EventArgs e)
        {
            if (!CheckForFirmwareUpgrade())
                return;

            Progress.State = ProgressData.TypeOfUIState.Idle;
            // Same sequence as Write, but records LockCard as the operation for the thread.
            Progress.Operation = ProgressData.TypeOfOperation.LockCard;

            Program.MainFormControl.StatusBarInterface.ProgressPanel_Value = 0;

            m_threadOfOperation.Start();
        }

        void ReadButton_Click(object sender, EventArgs e)
        {
            if (!CheckForFirmwareUpgrade())
                return;

            Progress.State = ProgressData.TypeOfUIState.Idle;
            Progress.Operation = ProgressData.TypeOfOperation.ReadCard;

            Program.MainFormControl.StatusBarInterface.ProgressPanel_Value = 0;

            m_threadOfOperation.Start();
        }
    }
}
