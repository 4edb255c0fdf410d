using System;
using System.Windows.Forms;
using TiProgApp.ModeForms;
using TiProgApp.ModeForms.Transp;

namespace TiProgApp.ModeForms.Transp
{
	partial class TranspFormUI : ModeFormUI
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TranspFormUI));
			this.startButton = new System.Windows.Forms.Button();
			this.checkBoxMinimize = new System.Windows.Forms.CheckBox();
			this.stopButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// startButton
			// 
			resources.ApplyResources(this.startButton, "startButton");
			this.startButton.Name = "startButton";
			this.startButton.UseVisualStyleBackColor = true;
			// 
			// checkBoxMinimize
			// 
			resources.ApplyResources(this.checkBoxMinimize, "checkBoxMinimize");
			this.checkBoxMinimize.Checked = true;
			this.checkBoxMinimize.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxMinimize.Name = "checkBoxMinimize";
			this.checkBoxMinimize.UseVisualStyleBackColor = true;
			this.checkBoxMinimize.Click += new System.EventHandler(this.checkBoxMinimize_Click);
			// 
			// stopButton
			// 
			resources.ApplyResources(this.stopButton, "stopButton");
			this.stopButton.Name = "stopButton";
			this.stopButton.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.richTextBox1);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// richTextBox1
			// 
			this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.richTextBox1, "richTextBox1");
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			// 
			// TranspFormUI
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ControlBox = false;
			this.Controls.Add(this.startButton);
			this.Controls.Add(this.checkBoxMinimize);
			this.Controls.Add(this.stopButton);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MinimizeBox = false;
			this.Name = "TranspFormUI";
			this.ShowInTaskbar = false;
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Button startButton;
		public Button StartButton
		{
			get { return startButton; }
		}

		private System.Windows.Forms.Button stopButton;
		public Button StopButton
		{
			get { return stopButton; }
		}

		private System.Windows.Forms.CheckBox checkBoxMinimize;
		public CheckBox MinimizeCheckBox
		{
			get { return checkBoxMinimize; }
		}
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RichTextBox richTextBox1;

		#region Interface
		private TranspFormInterface m_formInterface;

		public TranspFormUI(TranspFormInterface formInterface)
		{
			m_formInterface = formInterface;
			InitializeComponent();

			// Configure controls
			checkBoxMinimize.Checked = Program.Config.TranspMode_MinimizeOnStart;

			UpdateUI(false);
		}

		/// <summary>
		/// Обновление всех текстов в интерфейсных элементах с учетом текущего языка интерфейса
		/// </summary>
		private void UpdateAllLanguageDependantTexts()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TranspFormUI));

			resources.ApplyResources(this.groupBox1, this.groupBox1.Name);
			resources.ApplyResources(this.startButton, this.startButton.Name);
			resources.ApplyResources(this.stopButton, this.stopButton.Name);
			resources.ApplyResources(this.checkBoxMinimize, this.checkBoxMinimize.Name);

			this.richTextBox1.Rtf = Resources.text_TranspForm_StepByStepInstructions;
			this.richTextBox1.Font = this.Font;

			Text = ModeSelector.ModeKeyToUIText(m_formInterface.ModeKey);
		}

		/// <summary>
		/// Обновление интерфейсных элементов с учетом текущего состояния устройства
		/// </summary>
		/// <param name="updateLanguageDependantTexts">Update language dependant texts as well</param>
		protected override void UpdateUI(bool updateLanguageDependantTexts)
		{
			if (updateLanguageDependantTexts)
			{
				UpdateAllLanguageDependantTexts();
			}

			string comPortName = Program.TransportContainer.GetCachedCOMPortName();

			TransportState.TypeOfConnectionState connectionState = Program.TransportContainer.GetCachedConnectionState();
			switch (connectionState)
			{
				case TransportState.TypeOfConnectionState.Ready:
				case TransportState.TypeOfConnectionState.UpgradeFirmware:
					startButton.Enabled = true;
					stopButton.Enabled = false;
					break;
				case TransportState.TypeOfConnectionState.Offline:
				case TransportState.TypeOfConnectionState.NoResponse:
					// these are ok for open port
					startButton.Enabled = false;
					stopButton.Enabled = comPortName.Length > 0;
					break;
				default: // Compatible:
					startButton.Enabled = false;
					stopButton.Enabled = false;
					break;
			}
		}
		#endregion Interface

		#region Event handlers
		private void checkBoxMinimize_Click(object sender, EventArgs e)
		{
			Program.Config.TranspMode_MinimizeOnStart = checkBoxMinimize.Checked;
		}
		#endregion Event handlers
	}
}
