/*
 * Drives the transparent modes. Start takes exclusive access to the transport, sends
 * SetTransparentMode for the FBUS, MBUS or SIM mode key, and then switches the app offline. Stop
 * switches the app back online on the cached COM port. Connection-state changes refresh the form
 * until OnDisactivate unsubscribes and closes it.
 */
using System;
using Brivovo.HW.Shared.CommonLib;
using System.Threading;
using System.Windows.Forms;
using Brivovo.TiProg.Transport.Control;
using Brivovo.TiProg.Transport.Interop;
using TiProgApp.Properties;

namespace TiProgApp.ModeForms.Transp
{
    public class TranspFormInterface : ModeFormInterface
    {
        readonly TranspFormUI m_form;

        public override Form Form { get { return m_form; } }
        public override void UpdateAllLanguageDependantTexts()
        {
            m_form.SafeUpdateUI(true);
        }

        internal TranspFormInterface(ModeSelector.ModeSelectorNodeKey mode)
            : base(mode)
        {
            m_form = new TranspFormUI(this);

            m_form.StartButton.Click += StartButton_Click;
            m_form.StopButton.Click += StopButton_Click;

            UpdateAllLanguageDependantTexts();

            TransportSharedAccess transportAccess = Program.TransportContainer.GetSharedAccess();
            transportAccess.ConnectionStateChanged += OnUpdateConnectionState;
        }

        public override bool CheckForAllowToClose()
        {
            // Nothing is pending in this mode, so closing is never refused.
            return true;
        }

        public override void OnDisactivate()
        {
            Program.TransportContainer.GetSharedAccess().ConnectionStateChanged -= OnUpdateConnectionState;
            // This closes the form directly rather than calling a base implementation as the cards
            // mode does.
            m_form.Close();
        }

        void OnUpdateConnectionState(object sender, ConnectionStateChangedEventArgs connectionStateArgs)
        {
            m_form.SafeUpdateUI(false);
        }


        void StartButton_Click(object sender, EventArgs e)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                TransportState.TypeOfConnectionState connectionState = Program.TransportContainer.GetCachedConnectionState();
                // Reads the cached state from the last connection event, so the upgrade dialog is
                // shown without taking any transport access.
                if (connectionState == TransportState.TypeOfConnectionState.UpgradeFirmware)
                {
                    Program.ShowFirmwareUpgradeRequiredDialog();
                    return;
                }

                try
                {
                    // Waits with no timeout; null means the global abort event was signalled
                    // first, and the click then does nothing.
                    TransportExclusiveAccess transportAccess =
                        Program.TransportContainer.GetExclusiveAccess(Program.GlobalAbortEvent, Timeout.Infinite);
                    if (null != transportAccess)
                        using (transportAccess)
                        {
                            // These are the defaults used for FBUS and MBUS; only SIM overrides
                            // the clock, and a mode key not listed keeps Mode.None.
                            AVRStatus.Clock clock = AVRStatus.Clock.Frequency6000KHz;
                            AVRStatus.Mode mode = AVRStatus.Mode.None;
                            switch (ModeKey)
                            {
                                case ModeSelector.ModeSelectorNodeKey.Transparent_FBUS:
                                    mode = AVRStatus.Mode.FBUS;
                                    break;
                                case ModeSelector.ModeSelectorNodeKey.Transparent_MBUS:
                                    mode = AVRStatus.Mode.MBUS;
                                    break;
                                case ModeSelector.ModeSelectorNodeKey.Transparent_SIM:
                                    // The SIM reset level and clock come from the mode selector's
                                    // current settings.
                                    mode = Program.MainFormControl.ModeSelector.Transparent_SIM_HighReset ?
                                                AVRStatus.Mode.HighReset :
                                                AVRStatus.Mode.LowReset;
                                    clock = Program.MainFormControl.ModeSelector.Transparent_SIM_Clock;
                                    break;
                            }
                            // Sends the mode to the programmer while exclusive access is held, so
                            // the command cannot overlap the transport's own checks or operations.
                            transportAccess.TransportState.IControl.SetTransparentMode(mode, clock);

                            // Runs after the mode was set and while access is still held; passing
                            // false switches the app offline for the port in use.
                            Program.SwitchOnOffLine(false, transportAccess.TransportState.COMPortName);

                            // Minimizing happens only after the mode switch succeeded, because any
                            // exception skips straight to the handlers below.
                            if (m_form.MinimizeCheckBox.Checked)
                                Program.MainFormControl.Minimize();
                        }
                }
                // The user is told why the programmer did not switch; the app stays as it was.
                catch (ControlErrorException ex)
                {
                    Program.Tracer.Error("{0}", ex);
                    MessageBox.Show(m_form, String.Format(Resources.text_CardOperation_FirmwareError, ex.Error),
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                catch (ControlException ex)
                {
                    Program.Tracer.Error("{0}", ex);
                    // NoResponse gets its own message; any other reason is formatted into the
                    // firmware communication error text.
                    MessageBox.Show(m_form, ex.Reason == ControlException.ReasonType.NoResponse ?
                                                Resources.text_CardOperation_NoResponse :
                                                String.Format(Resources.text_CardOperation_CommErrorWithFirmware, ex.Reason),
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                catch (Exception ex)
                {
                    Program.Tracer.Error("{0}", ex);
                    MessageBox.Show(m_form, ex.Message, Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                // Goes back online on the port name cached from the latest connection-state event;
                // the Offline command leaves the stored port name unchanged.
                Program.SwitchOnOffLine(true, Program.TransportContainer.GetCachedCOMPortName());
            }
        }
    }
}
