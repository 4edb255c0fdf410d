namespace TiProgApp {
    partial class AboutForm {
        /// <summary>
        /// Variable required by the designer
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Free all used resources
        /// </summary>
        /// <param name="disposing">True if managed resources are deallocated</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this.m_logo = new System.Windows.Forms.PictureBox();
			this.groupSoftware = new System.Windows.Forms.GroupBox();
			this.labelSoftVer = new System.Windows.Forms.Label();
			this.softwareCopyright = new System.Windows.Forms.Label();
			this.softwareVersion = new System.Windows.Forms.Label();
			this.softwareName = new System.Windows.Forms.Label();
			this.groupFirmware = new System.Windows.Forms.GroupBox();
			this.labelFirmSer = new System.Windows.Forms.Label();
			this.labelFirmVer = new System.Windows.Forms.Label();
			this.labelFirmSign = new System.Windows.Forms.Label();
			this.firmwareSerial = new System.Windows.Forms.Label();
			this.firmwareVersion = new System.Windows.Forms.Label();
			this.firmwareSignature = new System.Windows.Forms.Label();
			this.btnCopyInfo = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.m_logo)).BeginInit();
			this.groupSoftware.SuspendLayout();
			this.groupFirmware.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_logo
			// 
			resources.ApplyResources(this.m_logo, "m_logo");
			this.m_logo.Name = "m_logo";
			this.m_logo.TabStop = false;
			this.m_logo.Click += new System.EventHandler(this.AboutForm_Click);
			// 
			// groupSoftware
			// 
			this.groupSoftware.Controls.Add(this.labelSoftVer);
			this.groupSoftware.Controls.Add(this.softwareCopyright);
			this.groupSoftware.Controls.Add(this.softwareVersion);
			this.groupSoftware.Controls.Add(this.softwareName);
			resources.ApplyResources(this.groupSoftware, "groupSoftware");
			this.groupSoftware.Name = "groupSoftware";
			this.groupSoftware.TabStop = false;
			// 
			// labelSoftVer
			// 
			resources.ApplyResources(this.labelSoftVer, "labelSoftVer");
			this.labelSoftVer.Name = "labelSoftVer";
			// 
			// softwareCopyright
			// 
			resources.ApplyResources(this.softwareCopyright, "softwareCopyright");
			this.softwareCopyright.Name = "softwareCopyright";
			this.softwareCopyright.UseMnemonic = false;
			// 
			// softwareVersion
			// 
			resources.ApplyResources(this.softwareVersion, "softwareVersion");
			this.softwareVersion.Name = "softwareVersion";
			// 
			// softwareName
			// 
			resources.ApplyResources(this.softwareName, "softwareName");
			this.softwareName.Name = "softwareName";
			// 
			// groupFirmware
			// 
			this.groupFirmware.Controls.Add(this.labelFirmSer);
			this.groupFirmware.Controls.Add(this.labelFirmVer);
			this.groupFirmware.Controls.Add(this.labelFirmSign);
			this.groupFirmware.Controls.Add(this.firmwareSerial);
			this.groupFirmware.Controls.Add(this.firmwareVersion);
			this.groupFirmware.Controls.Add(this.firmwareSignature);
			resources.ApplyResources(this.groupFirmware, "groupFirmware");
			this.groupFirmware.Name = "groupFirmware";
			this.groupFirmware.TabStop = false;
			// 
			// labelFirmSer
			// 
			resources.ApplyResources(this.labelFirmSer, "labelFirmSer");
			this.labelFirmSer.Name = "labelFirmSer";
			// 
			// labelFirmVer
			// 
			resources.ApplyResources(this.labelFirmVer, "labelFirmVer");
			this.labelFirmVer.Name = "labelFirmVer";
			// 
			// labelFirmSign
			// 
			resources.ApplyResources(this.labelFirmSign, "labelFirmSign");
			this.labelFirmSign.Name = "labelFirmSign";
			// 
			// firmwareSerial
			// 
			resources.ApplyResources(this.firmwareSerial, "firmwareSerial");
			this.firmwareSerial.Name = "firmwareSerial";
			// 
			// firmwareVersion
			// 
			resources.ApplyResources(this.firmwareVersion, "firmwareVersion");
			this.firmwareVersion.Name = "firmwareVersion";
			// 
			// firmwareSignature
			// 
			resources.ApplyResources(this.firmwareSignature, "firmwareSignature");
			this.firmwareSignature.Name = "firmwareSignature";
			// 
			// btnCopyInfo
			// 
			resources.ApplyResources(this.btnCopyInfo, "btnCopyInfo");
			this.btnCopyInfo.Name = "btnCopyInfo";
			this.btnCopyInfo.UseVisualStyleBackColor = true;
			this.btnCopyInfo.Click += new System.EventHandler(this.btnCopyInfo_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			// 
			// AboutForm
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCopyInfo);
			this.Controls.Add(this.groupFirmware);
			this.Controls.Add(this.groupSoftware);
			this.Controls.Add(this.m_logo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			((System.ComponentModel.ISupportInitialize)(this.m_logo)).EndInit();
			this.groupSoftware.ResumeLayout(false);
			this.groupSoftware.PerformLayout();
			this.groupFirmware.ResumeLayout(false);
			this.groupFirmware.PerformLayout();
			this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.PictureBox m_logo;
        private System.Windows.Forms.GroupBox groupSoftware;
        private System.Windows.Forms.GroupBox groupFirmware;
        private System.Windows.Forms.Label softwareCopyright;
        private System.Windows.Forms.Label softwareVersion;
        private System.Windows.Forms.Label softwareName;
        private System.Windows.Forms.Button btnCopyInfo;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label firmwareSignature;
        private System.Windows.Forms.Label firmwareSerial;
        private System.Windows.Forms.Label firmwareVersion;
        private System.Windows.Forms.Label labelFirmVer;
        private System.Windows.Forms.Label labelFirmSign;
        private System.Windows.Forms.Label labelFirmSer;
        private System.Windows.Forms.Label labelSoftVer;
    }
}
