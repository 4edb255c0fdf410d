using System;
using System.Windows.Forms;
using System.Text;
using Crownwood.DotNetMagic.Forms;
using Brivovo.HW.Shared.CommonLib;
using Brivovo.TiProg.Transport.Control;

namespace TiProgApp {
    /// <summary>
    /// Dialog with information about the application
    /// </summary>
    public partial class AboutForm : DotNetMagicForm {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public AboutForm() {
            using (new SscContextTracer(Program.Tracer)) {
                // Standard boiler

                InitializeComponent();

                // Style is assigned after InitializeComponent so it applies to the controls
                // already created.
                Style = Program.VisualStyle;

                // Insert control items
                m_logo.Image = Program.Logo;
                softwareName.Text = Program.ProductName;
                softwareVersion.Text = Program.SoftwareVersion.ToString();
                softwareCopyright.Text = Program.Copyright;

                string firmwareSignature;
                string firmwareVersion;
                string firmwareSerial;
                // Values come from cached firmware info, so they stay "not available" until the
                // device has reported.
                BuildFirmwareInfoStrings(out firmwareSignature, out firmwareVersion, out firmwareSerial);
                this.firmwareSignature.Text = firmwareSignature;
                this.firmwareVersion.Text = firmwareVersion;
                this.firmwareSerial.Text = firmwareSerial;
            }
        }

        /// <summary>
        /// Handle a click event to anywhere on the form
        /// </summary>
        private void AboutForm_Click(object sender, EventArgs e) {
            // Hooked to the logo click only, so clicking the logo closes the dialog.
            using (new SscContextTracer(Program.Tracer)) {
                // Just close form
                Close();
            }
        }

        /// <summary>
        /// Handle a request for copying information to clipboard
        /// </summary>
        private void btnCopyInfo_Click(object sender, EventArgs e) {
            using (new SscContextTracer(Program.Tracer)) {
                // ExternalException usually means the clipboard is held by another process, so the
                // user is asked to retry rather than shown a failure.
                try {
                    // Build a report out of relevant information 
                    StringBuilder builder = new StringBuilder();

                    builder.AppendLine("Product:\t" + Program.ProductName);
                    builder.AppendLine("Copyright:\t" + Program.Copyright);
                    builder.AppendLine();

                    builder.AppendLine("Software version:\t" + Program.SoftwareVersion.ToString());
                    // Shows the culture name, for example "en".
                    builder.AppendLine("Software language:\t" + Program.Language.ToString());
                    builder.AppendLine();

                    string firmwareSignature;
                    string firmwareVersion;
                    string firmwareSerial;
                    BuildFirmwareInfoStrings(out firmwareSignature, out firmwareVersion, out firmwareSerial);

                    builder.AppendLine("Firmware signature:\t" + firmwareSignature);
                    builder.AppendLine("Firmware version:\t" + firmwareVersion);
                    builder.AppendLine("Firmware serial #:\t" + firmwareSerial);
                    builder.AppendLine();

                    // Uses local time and the current culture's format.
                    builder.AppendLine("Generated:\t" + DateTime.Now.ToString());

                    // Put text a clipboard
                    Clipboard.SetText(builder.ToString());

                    // Inform user that operation succeeds
                    MessageBox.Show(this, Resources.text_AboutCopyInfo_OK,
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                } catch (System.Runtime.InteropServices.ExternalException) {
                    // Well-known and relatively benign problem 
                    MessageBox.Show(this, Resources.text_AboutCopyInfo_TryAgain,
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                } catch (Exception) {
                    // Unknown problem. Notify user that operation failed.
                    MessageBox.Show(this, Resources.text_AboutCopyInfo_CantGenerate,
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Builds string representation of the current device's firmware information
        /// </summary>
        /// <param name="signature">Signature string</param>
        /// <param name="version">Version string</param>
        /// <param name="serial">Serial string</param>
        private void BuildFirmwareInfoStrings(out string signature, out string version, out string serial) {
            // Fall back to "N/A" if none of the strings will be assigned
            signature = version = serial = Resources.text_AboutForm_NotAvailable;

            // Read the data from cache
            FirmwareInfo firmwareInfo = Program.TransportContainer.CachedFirmwareInfo;
            // The cache is null while no device has answered; the "not available" text then stays
            // in all three fields.
            if (firmwareInfo != null) {
                // Assign proper values on success
                signature = firmwareInfo.Signature;
                version = firmwareInfo.Version.ToString();
                // Format handles any serial number type and gives an empty string when it is null.
                serial = String.Format("{0}", firmwareInfo.SerialNumber);
            }
        }
    }
}
