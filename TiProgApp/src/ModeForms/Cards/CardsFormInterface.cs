/*
 * Common base for card programming modes, holding the progress data, operation thread, form and
 * project specification. The concrete subclass must assign m_form, m_specificationData and
 * m_threadOfOperation, because Form, MainTitle, cancel confirmation and deactivation all use them.
 * Every progress change is routed to a form refresh through SafeUpdateUI(false). Before an
 * operation starts, CheckForFirmwareUpgrade checks the cached transport state, so a device that
 * needs new firmware blocks card operations.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Brivovo.TiProg.Transport;

namespace TiProgApp.ModeForms.Cards
{
    //! Defines the main cards interface.
    public abstract class CardsFormInterface : ModeFormInterface
	{

        //! Attributes 
		private ProgressData m_progressData = new ProgressData();
		/// <summary>
		/// Assigned by the subclass. It is started by the button handlers and stopped on
		/// deactivation.
		/// </summary>
		protected CardsOperationThread m_threadOfOperation;
		protected CardsFormUI m_form;
		protected CardsSpecificationData m_specificationData;
		
		// Main
		public override Form Form { get { return m_form; } }
		public override string MainTitle { get { return Specification.ProjectFilePath; } }
		
		// Helpers
		public ProgressData Progress { get { return m_progressData; } }
		public CardsSpecificationData Specification { get { return m_specificationData; } }

        // Public entry points

		public CardsFormInterface(ModeSelector.ModeSelectorNodeKey mode) : base(mode)
		{
			// Subscribed in the constructor, before the subclass has set m_form, so progress
			// changes must not be raised until the form exists.
			m_progressData.Change += ProgressDataChange;
		}

		public string ShowFileDialog(bool isForOpen, string title, string filter, string initialPath)
		{
			return m_form.SafeShowFileDialog(isForOpen, title, filter, initialPath);
		}

        public bool AllowCancelCurrentOperation()
        {
            // When no operation is running, closing is allowed without any prompt.
            if (m_threadOfOperation.IsRunning)
            {
				// idle the thread
				m_threadOfOperation.Pause();
	            DialogResult res = MessageBox.Show(Form, Resources.text_ConfirmCancelOfOperation, Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
				// resume the thread
				m_threadOfOperation.Resume();
                if (res != DialogResult.OK)
                    return false;
            }
		    return true;
        }

        public override void OnDisactivate()
        {
            // The thread is stopped before the form closes, so it no longer updates a closed form.
            m_threadOfOperation.Stop();
            m_form.Close();
        }

        // override from ModeFormInterface
        public override void OnSelected()
        {
            // Sets the process-wide current directory, so relative paths used afterwards resolve
            // against the project folder.
            System.IO.Directory.SetCurrentDirectory(Specification.ProjectFolderPath);
        }

        protected bool CheckForFirmwareUpgrade()
        {
            // Uses the cached state, so no new query goes to the device here.
            TransportState.TypeOfConnectionState state = Program.TransportContainer.GetCachedConnectionState();
            if (state == TransportState.TypeOfConnectionState.UpgradeFirmware)
            {
                Program.ShowFirmwareUpgradeRequiredDialog();
                return false;
            }
            return true;
        }

        // privates

		private void ProgressDataChange(object sender, System.EventArgs e)
		{
			// A progress refresh passes false, while the language refresh in the subclass passes
			// true.
			m_form.SafeUpdateUI(false);
		}
	}
}
