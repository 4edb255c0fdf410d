using System.Drawing;
using System.Windows.Forms;
using Brivovo.TiProg.Transport.Control;
using TiProgApp.CustomControls;

namespace TiProgApp.ModeForms.TestFixture {
    partial class TestFixtureFormUI {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestFixtureFormUI));
            this.m_panelLog = new System.Windows.Forms.Panel();
            this.m_labelTestLog = new System.Windows.Forms.Label();
            this.m_textBoxLog = new System.Windows.Forms.TextBox();
            this.m_panelControl = new System.Windows.Forms.Panel();
            this.m_tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_tableLayoutPanelInformationGroup = new System.Windows.Forms.TableLayoutPanel();
            this.m_labelTestResult = new System.Windows.Forms.Label();
            this.m_labelTestResultValue = new System.Windows.Forms.Label();
            this.m_labelDeviceSN = new System.Windows.Forms.Label();
            this.m_labelDeviceSNValue = new System.Windows.Forms.Label();
            this.m_labelDeviceSONumber = new System.Windows.Forms.Label();
            this.m_labelDeviceSONumberValue = new System.Windows.Forms.Label();
            this.m_labelDeviceRevision = new System.Windows.Forms.Label();
            this.m_labelDeviceRevisionValue = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_logo = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.StartButton = new TiProgApp.CustomControls.ImageButton();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_panelLog.SuspendLayout();
            this.m_panelControl.SuspendLayout();
            this.m_tableLayoutPanel1.SuspendLayout();
            this.m_tableLayoutPanelInformationGroup.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_logo)).BeginInit();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelLog
            // 
            resources.ApplyResources(this.m_panelLog, "m_panelLog");
            this.m_panelLog.Controls.Add(this.m_labelTestLog);
            this.m_panelLog.Controls.Add(this.m_textBoxLog);
            this.m_panelLog.Name = "m_panelLog";
            // 
            // m_labelTestLog
            // 
            resources.ApplyResources(this.m_labelTestLog, "m_labelTestLog");
            this.m_labelTestLog.Name = "m_labelTestLog";
            // 
            // m_textBoxLog
            // 
            resources.ApplyResources(this.m_textBoxLog, "m_textBoxLog");
            this.m_textBoxLog.Name = "m_textBoxLog";
            this.m_textBoxLog.ReadOnly = true;
            // 
            // m_panelControl
            // 
            resources.ApplyResources(this.m_panelControl, "m_panelControl");
            this.m_panelControl.Controls.Add(this.m_tableLayoutPanel1);
            this.m_panelControl.Controls.Add(this.panel1);
            this.m_panelControl.Name = "m_panelControl";
            // 
            // m_tableLayoutPanel1
            // 
            resources.ApplyResources(this.m_tableLayoutPanel1, "m_tableLayoutPanel1");
            this.m_tableLayoutPanel1.Controls.Add(this.m_tableLayoutPanelInformationGroup, 0, 0);
            this.m_tableLayoutPanel1.Controls.Add(this.flowLayoutPanelButtons, 0, 1);
            this.m_tableLayoutPanel1.Name = "m_tableLayoutPanel1";
            // 
            // m_tableLayoutPanelInformationGroup
            // 
            resources.ApplyResources(this.m_tableLayoutPanelInformationGroup, "m_tableLayoutPanelInformationGroup");
            this.m_tableLayoutPanelInformationGroup.Controls.Add(this.m_labelTestResult, 0, 0);
            this.m_tableLayoutPanelInformationGroup.Controls.Add(this.m_labelTestResultValue, 1, 0);
            this.m_tableLayoutPanelInformationGroup.Controls.Add(this.m_labelDeviceSN, 0, 1);
            this.m_tableLayoutPanelInformationGroup.Controls.Add(this.m_labelDeviceSNValue, 1, 1);
            this.m_tableLayoutPanelInformationGroup.Controls.Add(this.m_labelDeviceSONumber, 0, 2);
            this.m_tableLayoutPanelInformationGroup.Controls.Add(this.m_labelDeviceSONumberValue, 1, 2);
            this.m_tableLayoutPanelInformationGroup.Controls.Add(this.m_labelDeviceRevision, 0, 3);
            this.m_tableLayoutPanelInformationGroup.Controls.Add(this.m_labelDeviceRevisionValue, 1, 3);
            this.m_tableLayoutPanelInformationGroup.Name = "m_tableLayoutPanelInformationGroup";
            // 
            // m_labelTestResult
            // 
            resources.ApplyResources(this.m_labelTestResult, "m_labelTestResult");
            this.m_labelTestResult.Name = "m_labelTestResult";
            // 
            // m_labelTestResultValue
            // 
            resources.ApplyResources(this.m_labelTestResultValue, "m_labelTestResultValue");
            this.m_labelTestResultValue.BackColor = System.Drawing.SystemColors.Control;
            this.m_labelTestResultValue.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_labelTestResultValue.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_labelTestResultValue.Name = "m_labelTestResultValue";
            // 
            // m_labelDeviceSN
            // 
            resources.ApplyResources(this.m_labelDeviceSN, "m_labelDeviceSN");
            this.m_labelDeviceSN.Name = "m_labelDeviceSN";
            // 
            // m_labelDeviceSNValue
            // 
            resources.ApplyResources(this.m_labelDeviceSNValue, "m_labelDeviceSNValue");
            this.m_labelDeviceSNValue.Name = "m_labelDeviceSNValue";
            // 
            // m_labelDeviceSONumber
            // 
            resources.ApplyResources(this.m_labelDeviceSONumber, "m_labelDeviceSONumber");
            this.m_labelDeviceSONumber.Name = "m_labelDeviceSONumber";
            // 
            // m_labelDeviceSONumberValue
            // 
            resources.ApplyResources(this.m_labelDeviceSONumberValue, "m_labelDeviceSONumberValue");
            this.m_labelDeviceSONumberValue.Name = "m_labelDeviceSONumberValue";
            // 
            // m_labelDeviceRevision
            // 
            resources.ApplyResources(this.m_labelDeviceRevision, "m_labelDeviceRevision");
            this.m_labelDeviceRevision.Name = "m_labelDeviceRevision";
            // 
            // m_labelDeviceRevisionValue
            // 
            resources.ApplyResources(this.m_labelDeviceRevisionValue, "m_labelDeviceRevisionValue");
            this.m_labelDeviceRevisionValue.Name = "m_labelDeviceRevisionValue";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.m_logo);
            this.panel1.Name = "panel1";
            // 
            // m_logo
            // 
            resources.ApplyResources(this.m_logo, "m_logo");
            this.m_logo.BackColor = System.Drawing.SystemColors.Window;
            this.m_logo.Name = "m_logo";
            this.m_logo.TabStop = false;
            // 
            // flowLayoutPanelButtons
            // 
            resources.ApplyResources(this.flowLayoutPanelButtons, "flowLayoutPanelButtons");
            this.flowLayoutPanelButtons.BackColor = System.Drawing.SystemColors.Control;
            this.flowLayoutPanelButtons.Controls.Add(this.StartButton);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            // 
            // StartButton
            // 
            resources.ApplyResources(this.StartButton, "StartButton");
            this.StartButton.BaseColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.StartButton.HighlightText = global::TiProgApp.Resources.text_ImageButton_HighlightText;
            this.StartButton.HoverBaseColor = System.Drawing.Color.FromArgb(((int)(((byte)(97)))), ((int)(((byte)(97)))), ((int)(((byte)(97)))));
            this.StartButton.HoverBorderGlowColors = new System.Drawing.Color[0];
            this.StartButton.Image = ((System.Drawing.Image)(resources.GetObject("StartButton.Image")));
            this.StartButton.IdleBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.StartButton.Name = "StartButton";
            this.StartButton.PressedBaseColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.StartButton.PressedBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.StartButton.PressedBorderGlowColors = new System.Drawing.Color[0];
            this.StartButton.UI_ConnectionState = TiProgApp.CustomControls.ImageButton.ConnectionStateElement.Unknown;
            // 
            // m_progressBar
            // 
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            // 
            // TestFixtureFormUI
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_panelLog);
            this.Controls.Add(this.m_panelControl);
            this.MinimumSize = new System.Drawing.Size(600, 500);
            this.Name = "TestFixtureFormUI";
            this.m_panelLog.ResumeLayout(false);
            this.m_panelLog.PerformLayout();
            this.m_panelControl.ResumeLayout(false);
            this.m_tableLayoutPanel1.ResumeLayout(false);
            this.m_tableLayoutPanel1.PerformLayout();
            this.m_tableLayoutPanelInformationGroup.ResumeLayout(false);
            this.m_tableLayoutPanelInformationGroup.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_logo)).EndInit();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel m_panelLog;
        private System.Windows.Forms.Label m_labelTestLog;
        private System.Windows.Forms.TextBox m_textBoxLog;
        private System.Windows.Forms.Panel m_panelControl;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox m_logo;
        private System.Windows.Forms.ProgressBar m_progressBar;
        internal ImageButton StartButton;
        private Label m_labelTestResult;
        private Label m_labelTestResultValue;
        private Label m_labelDeviceSN;
        private Label m_labelDeviceSNValue;
        private Label m_labelDeviceSONumber;
        private Label m_labelDeviceSONumberValue;
        private TableLayoutPanel m_tableLayoutPanel1;
        private TableLayoutPanel m_tableLayoutPanelInformationGroup;
        private FlowLayoutPanel flowLayoutPanelButtons;
        private Label m_labelDeviceRevision;
        private Label m_labelDeviceRevisionValue;
    }
}
