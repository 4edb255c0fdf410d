using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Brivovo.HW.BootLoader.Engine;
using Brivovo.HW.Shared.CommonLib;
using Brivovo.TiProg.Transport.Control;

namespace TiProgApp
{
	/// <summary>
	/// Firmware update wizard: shows the current and the new firmware version, then takes the
	/// port from the application, uploads the firmware to the programmer's bootloader and brings
	/// the application back online on the same port.
	/// </summary>
	public class UpdateWizard : Form
	{
		private readonly Stream m_firmware;
		private readonly string m_comPortName;
		private readonly Label m_textLabel = new Label();
		private readonly Label m_statusLabel = new Label();
		private readonly Label m_timeLabel = new Label();
		private readonly ProgressBar m_progressBar = new ProgressBar();
		private readonly Button m_button = new Button();
		private DateTime m_startTime;
		private volatile bool m_abort;
		private Thread m_uploadThread;

		public UpdateWizard(FirmwareInfo current, FirmwareVersion newVersion, Stream firmware, string comPortName)
		{
			m_firmware = firmware;
			m_comPortName = comPortName;

			string messageFormat = Resources.text_UpdateWizard_FirmwareUpdate;
			if (current != null && newVersion.Combined > current.Version.Combined)
				messageFormat = Resources.text_UpdateWizard_FirmwareUpgrade;
			else if (current != null && newVersion.Combined < current.Version.Combined)
				messageFormat = Resources.text_UpdateWizard_FirmwareDowngrade;
			string currentText = current != null ? current.Version.ToString() : Resources.text_AboutForm_NotAvailable;

			Text = Program.ProductName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(440, 170);

			PictureBox picture = new PictureBox();
			picture.Image = Resources.Image_Update;
			picture.SetBounds(12, 12, 48, 48);
			m_textLabel.SetBounds(72, 12, 356, 60);
			m_textLabel.Text = String.Format(messageFormat, currentText, newVersion);
			m_progressBar.SetBounds(72, 78, 356, 20);
			m_statusLabel.SetBounds(72, 104, 356, 18);
			m_timeLabel.SetBounds(72, 124, 260, 36);
			m_button.SetBounds(340, 134, 88, 26);
			m_button.Text = Resources.text_UpdateWizard_Next;
			m_button.Click += Button_Click;
			m_progressBar.Visible = false;
			AcceptButton = m_button;
			Controls.AddRange(new Control[] { picture, m_textLabel, m_progressBar, m_statusLabel, m_timeLabel, m_button });
		}

		private void Button_Click(object sender, EventArgs e)
		{
			if (!m_progressBar.Visible)
			{
				// Second page: the progress area and the Start button
				m_progressBar.Visible = true;
				m_button.Text = Resources.text_UpdateWizard_Start;
				ShowTime(0);
				return;
			}
			m_button.Enabled = false;
			m_statusLabel.Text = Resources.text_UpdateWizard_StatusInitializing;
			m_startTime = DateTime.Now;
			m_uploadThread = new Thread(UploadThread);
			m_uploadThread.IsBackground = true;
			m_uploadThread.Start();
		}

		private void UploadThread()
		{
			string status = Resources.text_UpdateWizard_StatusSuccess;
			string message = null;

			// Take the port from the application: offline, then wait until the ping thread has
			// closed it, and keep the transport to this wizard until the upload ends.
			Program.SwitchOnOffLine(false, "");
			TransportExclusiveAccess transportAccess;
			while (true)
			{
				transportAccess = Program.TransportContainer.GetExclusiveAccess(Program.GlobalAbortEvent, Timeout.Infinite);
				if (transportAccess == null || (transportAccess.TransportState.ConnectionState == TransportState.TypeOfConnectionState.Offline
												&& transportAccess.TransportState.IControl == null))
					break;
				transportAccess.Dispose();
				Thread.Sleep(50);
			}

			try
			{
				IUploaderControl uploader = null;
				try
				{
					uploader = Factory.CreateUploader(m_comPortName, TransportState.COMPortBaudrate);
				}
				catch (Exception exc)
				{
					Program.Tracer.Error("Error opening '{0}' port: {1}", m_comPortName, exc.Message);
					status = Resources.text_UpdateWizard_StatusFailed;
					message = Resources.text_UpdateWizard_MsgCantOpenPort;
				}
				if (uploader != null)
				{
					using (uploader)
					{
						uploader.ProgressEvent += Uploader_ProgressEvent;
						uploader.CancelEvent += delegate(object sender, LoaderCancelEventArgs e) { e.Cancel = m_abort; };
						BeginInvoke((MethodInvoker)delegate { m_statusLabel.Text = Resources.text_UpdateWizard_StatusUploading; });
						try
						{
							uploader.Upload(m_firmware);
						}
						catch (LoaderException exc)
						{
							Program.Tracer.Error("Firmware uploading failed: {0}", exc.Reason);
							if (exc.Reason == LoaderException.ExceptionReason.Aborted)
							{
								status = Resources.text_UpdateWizard_StatusAborted;
							}
							else
							{
								status = Resources.text_UpdateWizard_StatusFailed;
								message = Resources.text_UpdateWizard_MsgUploadingFailure + "\n\n"
									+ String.Format(Resources.text_UpdateWizard_MsgError, exc.Reason);
							}
						}
					}
				}
			}
			finally
			{
				if (transportAccess != null)
					transportAccess.Dispose();
				Program.SwitchOnOffLine(true, m_comPortName);
			}

			BeginInvoke((MethodInvoker)delegate
			{
				m_statusLabel.Text = status;
				if (message != null)
					MessageBox.Show(this, message, Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			});
		}

		private void Uploader_ProgressEvent(object sender, LoaderProgressEventArgs e)
		{
			BeginInvoke((MethodInvoker)delegate
			{
				m_progressBar.Value = Math.Min(100, Math.Max(0, e.Percent));
				ShowTime(e.Percent);
			});
		}

		private void ShowTime(int percent)
		{
			TimeSpan elapsed = percent > 0 ? DateTime.Now - m_startTime : TimeSpan.Zero;
			string remaining = Resources.text_UpdateWizard_TimeNA;
			if (percent > 0)
			{
				TimeSpan left = TimeSpan.FromTicks(elapsed.Ticks * (100 - percent) / percent);
				remaining = left.ToString(@"mm\:ss");
			}
			m_timeLabel.Text = Resources.text_UpdateWizard_Elapsed + " " + elapsed.ToString(@"mm\:ss") + "\n"
				+ Resources.text_UpdateWizard_Remaining + " " + remaining;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing while uploading asks first, then aborts the upload; the window stays to
			// show the outcome.
			if (m_uploadThread != null && m_uploadThread.IsAlive)
			{
				e.Cancel = true;
				if (MessageBox.Show(this, Resources.text_UpdateWizard_MsgAreYouSureAbort, Program.ProductName,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					m_abort = true;
				}
			}
			base.OnFormClosing(e);
		}
	}
}
