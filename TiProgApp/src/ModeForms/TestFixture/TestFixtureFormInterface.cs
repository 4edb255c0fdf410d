using System;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Threading;
using Brivovo.HW.Shared.CommonLib;
using Brivovo.TiProg.Transport;
using Brivovo.TiProg.Transport.Control;

namespace TiProgApp.ModeForms.TestFixture
{
	/// <summary>
	/// Fixture-test mode: wraps its form and runs the operation thread started by the Start button.
	/// </summary>
	public class TestFixtureFormInterface : ModeFormInterface
	{
		#region Members

		// Thread object of the operation
		private TestFixtureOperationThread m_threadOfOperation;

		// Form object for current mode
		private readonly TestFixtureFormUI m_form;
		#endregion Members

		#region Getters
		/// <summary>
		/// Form for the current mode
		/// </summary>
		public override Form Form
		{
			get { return m_form; }
		}
		#endregion Getters

		#region ModeFormInterface

		/// <summary>
		/// Update all texts in user interface elements according to a current UI language
		/// </summary>
		public override void UpdateAllLanguageDependantTexts()
		{
			m_form.SafeUpdateUI(true);
		}
		#endregion ModeFormInterface

		#region Interface

		/// <summary>
		/// Creates the test mode object
		/// </summary>
		/// <param name="mode">Key of the test mode</param>
		internal TestFixtureFormInterface(ModeSelector.ModeSelectorNodeKey mode)
			: base(mode)
		{
			// Prepare controls
			m_form = new TestFixtureFormUI(this);

			// Hook-up button events
			m_form.StartButton.Click += StartButton_Click;

			// Initial update of all text controls
			UpdateAllLanguageDependantTexts();

			// Prepare thread object
			m_threadOfOperation = new TestFixtureOperationThread(this);
		}

		/// <summary>
		/// Ask user to confirm closing if an operation is running now
		/// </summary>
		/// <returns>True if closing should be allowed.</returns>
		public override bool CheckForAllowToClose()
		{
			// Try to cancel current operation if running
			if (!AllowCancelCurrentOperation()) return false;
			// Other non-default processing before close goes here
			return true;
		}

		/// <summary>
		/// Disactivates the mode
		/// </summary>
		public override void OnDisactivate()
		{
			// Gently stop polling before closing form.
			m_threadOfOperation.Stop();

			// Close form and stop polling operation
			m_form.Close();
		}

		/// <summary>
		/// Confirms user's requesy to cancel current operation
		/// </summary>
		/// <returns>True if cancellation is allowed and confirmed</returns>
		public bool AllowCancelCurrentOperation()
		{
			// Check for polling operation first
			if (m_threadOfOperation.IsRunning)
			{
				// Stop operation
				m_threadOfOperation.Pause();

				// Confirm and get result
				DialogResult result = MessageBox.Show(this.Form, Resources.text_ConfirmCancelOfOperation,
					Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

				// Resume after confirmation of cancellation
				m_threadOfOperation.Resume();

				// The thread is resumed before the answer is checked, so refusing the cancel lets
				// the operation carry on where it paused.
				if (result != DialogResult.OK)
				{
					// Cancellation was refused. Application should stay online.
					return false;
				}
			}

			// Returns true without asking when nothing is running.
			return true;
		}
		#endregion Interface

		#region Event handlers

		private void StartButton_Click(object sender, EventArgs e)
		{
			// Each click calls Start again; whether that restarts or is ignored while running is
			// up to the thread object.
			m_threadOfOperation.Start();
		}

		#endregion Event handlers
	}
}
