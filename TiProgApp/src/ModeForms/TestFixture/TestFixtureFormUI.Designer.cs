namespace TiProgApp.ModeForms.TestFixture
{
    partial class TestFixtureFormUI
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TestFixtureFormUI));
            this.label1 = new System.Windows.Forms.Label();
            this.cbox_TestFixture = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbox_SerialNumber = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btn_Start = new System.Windows.Forms.Button();
            this.rtbox_Log = new System.Windows.Forms.RichTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbox_TestFixture
            // 
            this.cbox_TestFixture.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbox_TestFixture.FormattingEnabled = true;
            resources.ApplyResources(this.cbox_TestFixture, "cbox_TestFixture");
            this.cbox_TestFixture.Name = "cbox_TestFixture";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // tbox_SerialNumber
            // 
            resources.ApplyResources(this.tbox_SerialNumber, "tbox_SerialNumber");
            this.tbox_SerialNumber.Name = "tbox_SerialNumber";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // btn_Start
            // 
            resources.ApplyResources(this.btn_Start, "btn_Start");
            this.btn_Start.Name = "btn_Start";
            this.btn_Start.UseVisualStyleBackColor = true;
            this.btn_Start.Click += new System.EventHandler(this.btn_Start_Click);
            // 
            // rtbox_Log
            // 
            resources.ApplyResources(this.rtbox_Log, "rtbox_Log");
            this.rtbox_Log.Name = "rtbox_Log";
            this.rtbox_Log.ReadOnly = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // TestFixtureFormUI
            // 
            this.AcceptButton = this.btn_Start;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.tbox_SerialNumber);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.rtbox_Log);
            this.Controls.Add(this.btn_Start);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbox_TestFixture);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimizeBox = false;
            this.Name = "TestFixtureFormUI";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbox_TestFixture;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbox_SerialNumber;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btn_Start;
        private System.Windows.Forms.RichTextBox rtbox_Log;
        private System.Windows.Forms.Label label4;
    }
}
