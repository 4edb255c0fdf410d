/*
 * Shows the AVR card mode as a borderless child form with a Write tab and a Read tab, where the
 * user picks Flash, IntEE and ExtEE memories and a file path for each, starts write, lock or read,
 * and follows progress. Display runs one way: UpdateUI calls CompareAndUpdateData, which copies
 * the shared form interface state and the transport's connection state into local caches and
 * returns one flag bit per changed value, and the Update_ methods then redraw only the flagged
 * controls from those caches. Input runs the other way: checkbox and browse handlers write
 * straight into the specification, while text box handlers set the cache first and then the
 * specification. InitializeComponent must run before the first UpdateUI, since the update methods
 * use the controls it creates. The write, lock and read buttons have no click handlers here and
 * are exposed through properties.
 */
#region Using

using System;
using System.Diagnostics;
using System.Windows.Forms;

#endregion

namespace TiProgApp.ModeForms.Cards.AVR
{
	/// <summary>
	/// User interface for card mode, AVR.
	/// </summary>
	public class AVRCardsFormUI : CardsFormUI
	{
		#region [Flags: UpdateFlags]

		/// <summary>
		/// Flags to determine, which UI control needs an update.
		/// </summary>
		[Flags]
		private enum UpdateFlags
		{
			/// <summary>
			/// No update.
			/// </summary>
			None = 0,
			/// <summary>
			/// Title update needed.
			/// </summary>
			Title = (1 << 0),
			/// <summary>
			/// Buttons update needed.
			/// </summary>
			ActionButtons = (1 << 1),



			/// <summary>
			/// Progress update needed.
			/// </summary>
			ProgressOperation = (1 << 2),
			/// <summary>
			/// Progress update needed.
			/// </summary>
			ProgressState = (1 << 3),
			/// <summary>
			/// Progress update needed.
			/// </summary>
			ProgressPercent = (1 << 4),
			/// <summary>
			/// Progress update needed.
			/// </summary>
			ProgressTime = (1 << 5),



			/// <summary>
			/// Write controls update needed.
			/// </summary>
			WriteControls = ((WriteControls_Flash | WriteControls_IntEE | WriteControls_ExtEE) |
							 (WriteControls_FilePathFlash | WriteControls_FilePathIntEE | WriteControls_FilePathExtEE)),
			/// <summary>
			/// Write destination update needed.
			/// </summary>
			WriteControls_Flash = (1 << 8),
			/// <summary>
			/// Write destination update needed.
			/// </summary>
			WriteControls_IntEE = (1 << 9),
			/// <summary>
			/// Write destination update needed.
			/// </summary>
			WriteControls_ExtEE = (1 << 10),
			/// <summary>
			/// Write file location update needed.
			/// </summary>
			WriteControls_FilePathFlash = (1 << 11),
			/// <summary>
			/// Write file location update needed.
			/// </summary>
			WriteControls_FilePathIntEE = (1 << 12),
			/// <summary>
			/// Write file location update needed.
			/// </summary>
			WriteControls_FilePathExtEE = (1 << 13),



			/// <summary>
			/// Read controls update needed.
			/// </summary>
			ReadControls = ((ReadControls_Flash | ReadControls_IntEE | ReadControls_ExtEE) |
							(ReadControls_FilePathFlash | ReadControls_FilePathIntEE | ReadControls_FilePathExtEE)),
			/// <summary>
			/// Read source update needed.
			/// </summary>
			ReadControls_Flash = (1 << 16),
			/// <summary>
			/// Read source update needed.
			/// </summary>
			ReadControls_IntEE = (1 << 17),
			/// <summary>
			/// Read source update needed.
			/// </summary>
			ReadControls_ExtEE = (1 << 18),
			/// <summary>
			/// Read file location update needed.
			/// </summary>
			ReadControls_FilePathFlash = (1 << 19),
			/// <summary>
			/// Read file location update needed.
			/// </summary>
			ReadControls_FilePathIntEE = (1 << 20),
			/// <summary>
			/// Read file location update needed.
			/// </summary>
			ReadControls_FilePathExtEE = (1 << 21),



			/// <summary>
			/// All update needed.
			/// </summary>
			All = Int32.MaxValue
		}

		#endregion



		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds the write and read tab pages; SelectedIndex 0 makes the write tab the one shown
		/// first.
		/// </summary>
		private Crownwood.DotNetMagic.Controls.TabControl tabControl;
		private Crownwood.DotNetMagic.Controls.TabPage tabPageWrite;
		private System.Windows.Forms.Label labelWriteProgressPercent;
		private System.Windows.Forms.Label labelWriteProgressStatus;
		/// <summary>
		/// Sits on the write tab and shares the write progress controls, because lock progress is
		/// shown there too.
		/// </summary>
		private System.Windows.Forms.Button butLock;
		private System.Windows.Forms.ProgressBar progbarWrite;
		private System.Windows.Forms.Button butWrite;
		/// <summary>
		/// Each tab has a checkbox, a path text box and a browse button for each of Flash, IntEE
		/// and ExtEE; the checkbox gates the other two through Update_WriteControls or
		/// Update_ReadControls.
		/// </summary>
		private System.Windows.Forms.CheckBox checkBoxWriteExtEE;
		private System.Windows.Forms.CheckBox checkBoxWriteFlash;
		private System.Windows.Forms.Button butBrowseWriteExtEE;
		private System.Windows.Forms.Button butBrowseWriteFlash;
		private System.Windows.Forms.TextBox textBoxWriteExtEE;
		private System.Windows.Forms.TextBox textBoxWriteFlash;
		private Crownwood.DotNetMagic.Controls.TabPage tabPageRead;
		private System.Windows.Forms.Label labelReadProgressPercent;
		private System.Windows.Forms.Label labelReadProgressStatus;
		private System.Windows.Forms.ProgressBar progbarRead;
		private System.Windows.Forms.Button butRead;
		/// <summary>
		/// Top strip that holds labelSelectMode; the constructor replaces its designer back colour.
		/// </summary>
		private System.Windows.Forms.Panel topPanel;
		/// <summary>
		/// Hosts tabControl; it is added to the form before topPanel.
		/// </summary>
		private System.Windows.Forms.Panel fillPanel;
		private System.Windows.Forms.Label labelSelectMode;
		private System.Windows.Forms.CheckBox checkBoxReadExtEE;
		private System.Windows.Forms.CheckBox checkBoxReadFlash;
		private System.Windows.Forms.Button butBrowseReadExtEE;
		private System.Windows.Forms.Button butBrowseReadFlash;
		private System.Windows.Forms.TextBox textBoxReadFlash;
		private System.Windows.Forms.TextBox textBoxReadExtEE;
		private System.Windows.Forms.Label labelWriteProgress;
		private System.Windows.Forms.Label labelReadProgress;
		private System.Windows.Forms.CheckBox checkBoxWriteIntEE;
		private System.Windows.Forms.Button butBrowseWriteIntEE;
		private System.Windows.Forms.TextBox textBoxWriteIntEE;
		private System.Windows.Forms.Button butBrowseReadIntEE;
		private System.Windows.Forms.TextBox textBoxReadIntEE;
		private System.Windows.Forms.CheckBox checkBoxReadIntEE;
		private System.Windows.Forms.Label labelWriteProgressTime;
		private System.Windows.Forms.Label labelReadProgressTime;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// components is tested for null because the designer code here never assigns it.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			// Runs whether disposing is true or false, so the base form still releases its own
			// resources.
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and places them; position, size and text come from the resource set
		/// through ApplyResources under each control's name. It also wires the CheckedChanged,
		/// TextChanged and Click handlers below, so it has to run before anything reads the fields.
		/// Layout is suspended while the controls are added and resumed at the end.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AVRCardsFormUI));
			this.tabControl = new Crownwood.DotNetMagic.Controls.TabControl();
			this.tabPageWrite = new Crownwood.DotNetMagic.Controls.TabPage();
			this.labelWriteProgressTime = new System.Windows.Forms.Label();
			this.butBrowseWriteIntEE = new System.Windows.Forms.Button();
			this.textBoxWriteIntEE = new System.Windows.Forms.TextBox();
			this.checkBoxWriteIntEE = new System.Windows.Forms.CheckBox();
			this.labelWriteProgress = new System.Windows.Forms.Label();
			this.labelWriteProgressPercent = new System.Windows.Forms.Label();
			this.checkBoxWriteExtEE = new System.Windows.Forms.CheckBox();
			this.labelWriteProgressStatus = new System.Windows.Forms.Label();
			this.butLock = new System.Windows.Forms.Button();
			this.checkBoxWriteFlash = new System.Windows.Forms.CheckBox();
			this.progbarWrite = new System.Windows.Forms.ProgressBar();
			this.butBrowseWriteExtEE = new System.Windows.Forms.Button();
			this.butWrite = new System.Windows.Forms.Button();
			this.butBrowseWriteFlash = new System.Windows.Forms.Button();
			this.textBoxWriteFlash = new System.Windows.Forms.TextBox();
			this.textBoxWriteExtEE = new System.Windows.Forms.TextBox();
			this.tabPageRead = new Crownwood.DotNetMagic.Controls.TabPage();
			this.labelReadProgressTime = new System.Windows.Forms.Label();
			this.butBrowseReadIntEE = new System.Windows.Forms.Button();
			this.textBoxReadIntEE = new System.Windows.Forms.TextBox();
			this.checkBoxReadIntEE = new System.Windows.Forms.CheckBox();
			this.labelReadProgress = new System.Windows.Forms.Label();
			this.labelReadProgressPercent = new System.Windows.Forms.Label();
			this.checkBoxReadExtEE = new System.Windows.Forms.CheckBox();
			this.labelReadProgressStatus = new System.Windows.Forms.Label();
			this.progbarRead = new System.Windows.Forms.ProgressBar();
			this.checkBoxReadFlash = new System.Windows.Forms.CheckBox();
			this.butRead = new System.Windows.Forms.Button();
			this.butBrowseReadExtEE = new System.Windows.Forms.Button();
			this.butBrowseReadFlash = new System.Windows.Forms.Button();
			this.textBoxReadFlash = new System.Windows.Forms.TextBox();
			this.textBoxReadExtEE = new System.Windows.Forms.TextBox();
			this.topPanel = new System.Windows.Forms.Panel();
			this.labelSelectMode = new System.Windows.Forms.Label();
			this.fillPanel = new System.Windows.Forms.Panel();
			this.tabControl.SuspendLayout();
			this.tabPageWrite.SuspendLayout();
			this.tabPageRead.SuspendLayout();
			this.topPanel.SuspendLayout();
			this.fillPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.AccessibleDescription = null;
			this.tabControl.AccessibleName = null;
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.BackgroundImage = null;
			this.tabControl.BoldSelectedPage = true;
			this.tabControl.Font = null;
			this.tabControl.Name = "tabControl";
			this.tabControl.OfficeDockSides = false;
			this.tabControl.PositionTop = true;
			this.tabControl.SelectedIndex = 0;
			this.tabControl.ShowDropSelect = false;
			this.tabControl.TabPages.AddRange(new Crownwood.DotNetMagic.Controls.TabPage[] {
				this.tabPageWrite,
				this.tabPageRead});
			this.tabControl.TextTips = true;
			// 
			// tabPageWrite
			// 
			this.tabPageWrite.AccessibleDescription = null;
			this.tabPageWrite.AccessibleName = null;
			resources.ApplyResources(this.tabPageWrite, "tabPageWrite");
			this.tabPageWrite.BackgroundImage = null;
			this.tabPageWrite.Controls.Add(this.labelWriteProgressTime);
			this.tabPageWrite.Controls.Add(this.butBrowseWriteIntEE);
			this.tabPageWrite.Controls.Add(this.textBoxWriteIntEE);
			this.tabPageWrite.Controls.Add(this.checkBoxWriteIntEE);
			this.tabPageWrite.Controls.Add(this.labelWriteProgress);
			this.tabPageWrite.Controls.Add(this.labelWriteProgressPercent);
			this.tabPageWrite.Controls.Add(this.checkBoxWriteExtEE);
			this.tabPageWrite.Controls.Add(this.labelWriteProgressStatus);
			this.tabPageWrite.Controls.Add(this.butLock);
			this.tabPageWrite.Controls.Add(this.checkBoxWriteFlash);
			this.tabPageWrite.Controls.Add(this.progbarWrite);
			this.tabPageWrite.Controls.Add(this.butBrowseWriteExtEE);
			this.tabPageWrite.Controls.Add(this.butWrite);
			this.tabPageWrite.Controls.Add(this.butBrowseWriteFlash);
			this.tabPageWrite.Controls.Add(this.textBoxWriteFlash);
			this.tabPageWrite.Controls.Add(this.textBoxWriteExtEE);
			this.tabPageWrite.Font = null;
			this.tabPageWrite.Image = Resources.Image_Download16;
			this.tabPageWrite.InactiveBackColor = System.Drawing.Color.Empty;
			this.tabPageWrite.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.tabPageWrite.InactiveTextColor = System.Drawing.Color.Empty;
			this.tabPageWrite.Name = "tabPageWrite";
			this.tabPageWrite.SelectBackColor = System.Drawing.Color.Empty;
			this.tabPageWrite.SelectTextBackColor = System.Drawing.Color.Empty;
			this.tabPageWrite.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// labelWriteProgressTime
			// 
			this.labelWriteProgressTime.AccessibleDescription = null;
			this.labelWriteProgressTime.AccessibleName = null;
			resources.ApplyResources(this.labelWriteProgressTime, "labelWriteProgressTime");
			this.labelWriteProgressTime.Font = null;
			this.labelWriteProgressTime.Name = "labelWriteProgressTime";
			// 
			// butBrowseWriteIntEE
			// 
			this.butBrowseWriteIntEE.AccessibleDescription = null;
			this.butBrowseWriteIntEE.AccessibleName = null;
			resources.ApplyResources(this.butBrowseWriteIntEE, "butBrowseWriteIntEE");
			this.butBrowseWriteIntEE.BackgroundImage = null;
			this.butBrowseWriteIntEE.Font = null;
			this.butBrowseWriteIntEE.Name = "butBrowseWriteIntEE";
			this.butBrowseWriteIntEE.UseVisualStyleBackColor = true;
			this.butBrowseWriteIntEE.Click += new System.EventHandler(this.BrowseWriteFile_IntEE_Click);
			// 
			// textBoxWriteIntEE
			// 
			this.textBoxWriteIntEE.AccessibleDescription = null;
			this.textBoxWriteIntEE.AccessibleName = null;
			resources.ApplyResources(this.textBoxWriteIntEE, "textBoxWriteIntEE");
			this.textBoxWriteIntEE.BackgroundImage = null;
			this.textBoxWriteIntEE.Font = null;
			this.textBoxWriteIntEE.Name = "textBoxWriteIntEE";
			this.textBoxWriteIntEE.TextChanged += new System.EventHandler(this.textBoxWriteIntEE_TextChanged);
			// 
			// checkBoxWriteIntEE
			// 
			this.checkBoxWriteIntEE.AccessibleDescription = null;
			this.checkBoxWriteIntEE.AccessibleName = null;
			resources.ApplyResources(this.checkBoxWriteIntEE, "checkBoxWriteIntEE");
			this.checkBoxWriteIntEE.BackgroundImage = null;
			this.checkBoxWriteIntEE.Font = null;
			this.checkBoxWriteIntEE.Name = "checkBoxWriteIntEE";
			this.checkBoxWriteIntEE.UseVisualStyleBackColor = true;
			this.checkBoxWriteIntEE.CheckedChanged += new System.EventHandler(this.checkboxWriteIntEE_CheckedChanged);
			// 
			// labelWriteProgress
			// 
			this.labelWriteProgress.AccessibleDescription = null;
			this.labelWriteProgress.AccessibleName = null;
			resources.ApplyResources(this.labelWriteProgress, "labelWriteProgress");
			this.labelWriteProgress.AutoEllipsis = true;
			this.labelWriteProgress.Font = null;
			this.labelWriteProgress.Name = "labelWriteProgress";
			// 
			// labelWriteProgressPercent
			// 
			this.labelWriteProgressPercent.AccessibleDescription = null;
			this.labelWriteProgressPercent.AccessibleName = null;
			resources.ApplyResources(this.labelWriteProgressPercent, "labelWriteProgressPercent");
			this.labelWriteProgressPercent.Font = null;
			this.labelWriteProgressPercent.Name = "labelWriteProgressPercent";
			// 
			// checkBoxWriteExtEE
			// 
			this.checkBoxWriteExtEE.AccessibleDescription = null;
			this.checkBoxWriteExtEE.AccessibleName = null;
			resources.ApplyResources(this.checkBoxWriteExtEE, "checkBoxWriteExtEE");
			this.checkBoxWriteExtEE.BackgroundImage = null;
			this.checkBoxWriteExtEE.Font = null;
			this.checkBoxWriteExtEE.Name = "checkBoxWriteExtEE";
			this.checkBoxWriteExtEE.UseVisualStyleBackColor = true;
			this.checkBoxWriteExtEE.CheckedChanged += new System.EventHandler(this.checkboxWriteExtEE_CheckedChanged);
			// 
			// labelWriteProgressStatus
			// 
			this.labelWriteProgressStatus.AccessibleDescription = null;
			this.labelWriteProgressStatus.AccessibleName = null;
			resources.ApplyResources(this.labelWriteProgressStatus, "labelWriteProgressStatus");
			this.labelWriteProgressStatus.Font = null;
			this.labelWriteProgressStatus.Name = "labelWriteProgressStatus";
			// 
			// butLock
			// 
			this.butLock.AccessibleDescription = null;
			this.butLock.AccessibleName = null;
			resources.ApplyResources(this.butLock, "butLock");
			this.butLock.BackgroundImage = null;
			this.butLock.Font = null;
			this.butLock.Name = "butLock";
			this.butLock.UseVisualStyleBackColor = true;
			// 
			// checkBoxWriteFlash
			// 
			this.checkBoxWriteFlash.AccessibleDescription = null;
			this.checkBoxWriteFlash.AccessibleName = null;
			resources.ApplyResources(this.checkBoxWriteFlash, "checkBoxWriteFlash");
			this.checkBoxWriteFlash.BackgroundImage = null;
			this.checkBoxWriteFlash.Font = null;
			this.checkBoxWriteFlash.Name = "checkBoxWriteFlash";
			this.checkBoxWriteFlash.UseVisualStyleBackColor = true;
			this.checkBoxWriteFlash.CheckedChanged += new System.EventHandler(this.checkboxWriteFlash_CheckedChanged);
			// 
			// progbarWrite
			// 
			this.progbarWrite.AccessibleDescription = null;
			this.progbarWrite.AccessibleName = null;
			resources.ApplyResources(this.progbarWrite, "progbarWrite");
			this.progbarWrite.BackgroundImage = null;
			this.progbarWrite.Font = null;
			this.progbarWrite.Name = "progbarWrite";
			// 
			// butBrowseWriteExtEE
			// 
			this.butBrowseWriteExtEE.AccessibleDescription = null;
			this.butBrowseWriteExtEE.AccessibleName = null;
			resources.ApplyResources(this.butBrowseWriteExtEE, "butBrowseWriteExtEE");
			this.butBrowseWriteExtEE.BackgroundImage = null;
			this.butBrowseWriteExtEE.Font = null;
			this.butBrowseWriteExtEE.Name = "butBrowseWriteExtEE";
			this.butBrowseWriteExtEE.UseVisualStyleBackColor = true;
			this.butBrowseWriteExtEE.Click += new System.EventHandler(this.BrowseWriteFile_ExtEE_Click);
			// 
			// butWrite
			// 
			this.butWrite.AccessibleDescription = null;
			this.butWrite.AccessibleName = null;
			resources.ApplyResources(this.butWrite, "butWrite");
			this.butWrite.BackgroundImage = null;
			this.butWrite.Font = null;
			this.butWrite.Name = "butWrite";
			this.butWrite.UseVisualStyleBackColor = true;
			// 
			// butBrowseWriteFlash
			// 
			this.butBrowseWriteFlash.AccessibleDescription = null;
			this.butBrowseWriteFlash.AccessibleName = null;
			resources.ApplyResources(this.butBrowseWriteFlash, "butBrowseWriteFlash");
			this.butBrowseWriteFlash.BackgroundImage = null;
			this.butBrowseWriteFlash.Font = null;
			this.butBrowseWriteFlash.Name = "butBrowseWriteFlash";
			this.butBrowseWriteFlash.UseVisualStyleBackColor = true;
			this.butBrowseWriteFlash.Click += new System.EventHandler(this.BrowseWriteFile_Flash_Click);
			// 
			// textBoxWriteFlash
			// 
			this.textBoxWriteFlash.AccessibleDescription = null;
			this.textBoxWriteFlash.AccessibleName = null;
			resources.ApplyResources(this.textBoxWriteFlash, "textBoxWriteFlash");
			this.textBoxWriteFlash.BackgroundImage = null;
			this.textBoxWriteFlash.Font = null;
			this.textBoxWriteFlash.Name = "textBoxWriteFlash";
			this.textBoxWriteFlash.TextChanged += new System.EventHandler(this.textBoxWriteFlash_TextChanged);
			// 
			// textBoxWriteExtEE
			// 
			this.textBoxWriteExtEE.AccessibleDescription = null;
			this.textBoxWriteExtEE.AccessibleName = null;
			resources.ApplyResources(this.textBoxWriteExtEE, "textBoxWriteExtEE");
			this.textBoxWriteExtEE.BackgroundImage = null;
			this.textBoxWriteExtEE.Font = null;
			this.textBoxWriteExtEE.Name = "textBoxWriteExtEE";
			this.textBoxWriteExtEE.TextChanged += new System.EventHandler(this.textBoxWriteExtEE_TextChanged);
			// 
			// tabPageRead
			// 
			this.tabPageRead.AccessibleDescription = null;
			this.tabPageRead.AccessibleName = null;
			resources.ApplyResources(this.tabPageRead, "tabPageRead");
			this.tabPageRead.BackColor = System.Drawing.SystemColors.Control;
			this.tabPageRead.BackgroundImage = null;
			this.tabPageRead.Controls.Add(this.labelReadProgressTime);
			this.tabPageRead.Controls.Add(this.butBrowseReadIntEE);
			this.tabPageRead.Controls.Add(this.textBoxReadIntEE);
			this.tabPageRead.Controls.Add(this.checkBoxReadIntEE);
			this.tabPageRead.Controls.Add(this.labelReadProgress);
			this.tabPageRead.Controls.Add(this.labelReadProgressPercent);
			this.tabPageRead.Controls.Add(this.checkBoxReadExtEE);
			this.tabPageRead.Controls.Add(this.labelReadProgressStatus);
			this.tabPageRead.Controls.Add(this.progbarRead);
			this.tabPageRead.Controls.Add(this.checkBoxReadFlash);
			this.tabPageRead.Controls.Add(this.butRead);
			this.tabPageRead.Controls.Add(this.butBrowseReadExtEE);
			this.tabPageRead.Controls.Add(this.butBrowseReadFlash);
			this.tabPageRead.Controls.Add(this.textBoxReadFlash);
			this.tabPageRead.Controls.Add(this.textBoxReadExtEE);
			this.tabPageRead.Font = null;
			this.tabPageRead.Image = Resources.Image_Upload16;
			this.tabPageRead.InactiveBackColor = System.Drawing.Color.Empty;
			this.tabPageRead.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.tabPageRead.InactiveTextColor = System.Drawing.Color.Empty;
			this.tabPageRead.Name = "tabPageRead";
			this.tabPageRead.SelectBackColor = System.Drawing.Color.Empty;
			this.tabPageRead.Selected = false;
			this.tabPageRead.SelectTextBackColor = System.Drawing.Color.Empty;
			this.tabPageRead.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// labelReadProgressTime
			// 
			this.labelReadProgressTime.AccessibleDescription = null;
			this.labelReadProgressTime.AccessibleName = null;
			resources.ApplyResources(this.labelReadProgressTime, "labelReadProgressTime");
			this.labelReadProgressTime.Font = null;
			this.labelReadProgressTime.Name = "labelReadProgressTime";
			// 
			// butBrowseReadIntEE
			// 
			this.butBrowseReadIntEE.AccessibleDescription = null;
			this.butBrowseReadIntEE.AccessibleName = null;
			resources.ApplyResources(this.butBrowseReadIntEE, "butBrowseReadIntEE");
			this.butBrowseReadIntEE.BackgroundImage = null;
			this.butBrowseReadIntEE.Font = null;
			this.butBrowseReadIntEE.Name = "butBrowseReadIntEE";
			this.butBrowseReadIntEE.UseVisualStyleBackColor = true;
			this.butBrowseReadIntEE.Click += new System.EventHandler(this.BrowseReadFile_IntEE_Click);
			// 
			// textBoxReadIntEE
			// 
			this.textBoxReadIntEE.AccessibleDescription = null;
			this.textBoxReadIntEE.AccessibleName = null;
			resources.ApplyResources(this.textBoxReadIntEE, "textBoxReadIntEE");
			this.textBoxReadIntEE.BackgroundImage = null;
			this.textBoxReadIntEE.Font = null;
			this.textBoxReadIntEE.Name = "textBoxReadIntEE";
			this.textBoxReadIntEE.TextChanged += new System.EventHandler(this.textBoxReadIntEE_TextChanged);
			// 
			// checkBoxReadIntEE
			// 
			this.checkBoxReadIntEE.AccessibleDescription = null;
			this.checkBoxReadIntEE.AccessibleName = null;
			resources.ApplyResources(this.checkBoxReadIntEE, "checkBoxReadIntEE");
			this.checkBoxReadIntEE.BackgroundImage = null;
			this.checkBoxReadIntEE.Font = null;
			this.checkBoxReadIntEE.Name = "checkBoxReadIntEE";
			this.checkBoxReadIntEE.UseVisualStyleBackColor = true;
			this.checkBoxReadIntEE.CheckedChanged += new System.EventHandler(this.checkboxReadIntEE_CheckedChanged);
			// 
			// labelReadProgress
			// 
			this.labelReadProgress.AccessibleDescription = null;
			this.labelReadProgress.AccessibleName = null;
			resources.ApplyResources(this.labelReadProgress, "labelReadProgress");
			this.labelReadProgress.AutoEllipsis = true;
			this.labelReadProgress.Font = null;
			this.labelReadProgress.Name = "labelReadProgress";
			// 
			// labelReadProgressPercent
			// 
			this.labelReadProgressPercent.AccessibleDescription = null;
			this.labelReadProgressPercent.AccessibleName = null;
			resources.ApplyResources(this.labelReadProgressPercent, "labelReadProgressPercent");
			this.labelReadProgressPercent.Font = null;
			this.labelReadProgressPercent.Name = "labelReadProgressPercent";
			// 
			// checkBoxReadExtEE
			// 
			this.checkBoxReadExtEE.AccessibleDescription = null;
			this.checkBoxReadExtEE.AccessibleName = null;
			resources.ApplyResources(this.checkBoxReadExtEE, "checkBoxReadExtEE");
			this.checkBoxReadExtEE.BackgroundImage = null;
			this.checkBoxReadExtEE.Font = null;
			this.checkBoxReadExtEE.Name = "checkBoxReadExtEE";
			this.checkBoxReadExtEE.UseVisualStyleBackColor = true;
			this.checkBoxReadExtEE.CheckedChanged += new System.EventHandler(this.checkboxReadExtEE_CheckedChanged);
			// 
			// labelReadProgressStatus
			// 
			this.labelReadProgressStatus.AccessibleDescription = null;
			this.labelReadProgressStatus.AccessibleName = null;
			resources.ApplyResources(this.labelReadProgressStatus, "labelReadProgressStatus");
			this.labelReadProgressStatus.Font = null;
			this.labelReadProgressStatus.Name = "labelReadProgressStatus";
			// 
			// progbarRead
			// 
			this.progbarRead.AccessibleDescription = null;
			this.progbarRead.AccessibleName = null;
			resources.ApplyResources(this.progbarRead, "progbarRead");
			this.progbarRead.BackgroundImage = null;
			this.progbarRead.Font = null;
			this.progbarRead.Name = "progbarRead";
			// 
			// checkBoxReadFlash
			// 
			this.checkBoxReadFlash.AccessibleDescription = null;
			this.checkBoxReadFlash.AccessibleName = null;
			resources.ApplyResources(this.checkBoxReadFlash, "checkBoxReadFlash");
			this.checkBoxReadFlash.BackgroundImage = null;
			this.checkBoxReadFlash.Font = null;
			this.checkBoxReadFlash.Name = "checkBoxReadFlash";
			this.checkBoxReadFlash.UseVisualStyleBackColor = true;
			this.checkBoxReadFlash.CheckedChanged += new System.EventHandler(this.checkboxReadFlash_CheckedChanged);
			// 
			// butRead
			// 
			this.butRead.AccessibleDescription = null;
			this.butRead.AccessibleName = null;
			resources.ApplyResources(this.butRead, "butRead");
			this.butRead.BackgroundImage = null;
			this.butRead.Font = null;
			this.butRead.Name = "butRead";
			this.butRead.UseVisualStyleBackColor = true;
			// 
			// butBrowseReadExtEE
			// 
			this.butBrowseReadExtEE.AccessibleDescription = null;
			this.butBrowseReadExtEE.AccessibleName = null;
			resources.ApplyResources(this.butBrowseReadExtEE, "butBrowseReadExtEE");
			this.butBrowseReadExtEE.BackgroundImage = null;
			this.butBrowseReadExtEE.Font = null;
			this.butBrowseReadExtEE.Name = "butBrowseReadExtEE";
			this.butBrowseReadExtEE.UseVisualStyleBackColor = true;
			this.butBrowseReadExtEE.Click += new System.EventHandler(this.BrowseReadFile_ExtEE_Click);
			// 
			// butBrowseReadFlash
			// 
			this.butBrowseReadFlash.AccessibleDescription = null;
			this.butBrowseReadFlash.AccessibleName = null;
			resources.ApplyResources(this.butBrowseReadFlash, "butBrowseReadFlash");
			this.butBrowseReadFlash.BackgroundImage = null;
			this.butBrowseReadFlash.Font = null;
			this.butBrowseReadFlash.Name = "butBrowseReadFlash";
			this.butBrowseReadFlash.UseVisualStyleBackColor = true;
			this.butBrowseReadFlash.Click += new System.EventHandler(this.BrowseReadFile_Flash_Click);
			// 
			// textBoxReadFlash
			// 
			this.textBoxReadFlash.AccessibleDescription = null;
			this.textBoxReadFlash.AccessibleName = null;
			resources.ApplyResources(this.textBoxReadFlash, "textBoxReadFlash");
			this.textBoxReadFlash.BackgroundImage = null;
			this.textBoxReadFlash.Font = null;
			this.textBoxReadFlash.Name = "textBoxReadFlash";
			this.textBoxReadFlash.TextChanged += new System.EventHandler(this.textBoxReadFlash_TextChanged);
			// 
			// textBoxReadExtEE
			// 
			this.textBoxReadExtEE.AccessibleDescription = null;
			this.textBoxReadExtEE.AccessibleName = null;
			resources.ApplyResources(this.textBoxReadExtEE, "textBoxReadExtEE");
			this.textBoxReadExtEE.BackgroundImage = null;
			this.textBoxReadExtEE.Font = null;
			this.textBoxReadExtEE.Name = "textBoxReadExtEE";
			this.textBoxReadExtEE.TextChanged += new System.EventHandler(this.textBoxReadExtEE_TextChanged);
			// 
			// topPanel
			// 
			this.topPanel.AccessibleDescription = null;
			this.topPanel.AccessibleName = null;
			resources.ApplyResources(this.topPanel, "topPanel");
			this.topPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.topPanel.BackgroundImage = null;
			this.topPanel.Controls.Add(this.labelSelectMode);
			this.topPanel.Font = null;
			this.topPanel.Name = "topPanel";
			// 
			// labelSelectMode
			// 
			this.labelSelectMode.AccessibleDescription = null;
			this.labelSelectMode.AccessibleName = null;
			resources.ApplyResources(this.labelSelectMode, "labelSelectMode");
			this.labelSelectMode.Name = "labelSelectMode";
			// 
			// fillPanel
			// 
			this.fillPanel.AccessibleDescription = null;
			this.fillPanel.AccessibleName = null;
			resources.ApplyResources(this.fillPanel, "fillPanel");
			this.fillPanel.BackgroundImage = null;
			this.fillPanel.Controls.Add(this.tabControl);
			this.fillPanel.Font = null;
			this.fillPanel.Name = "fillPanel";
			// 
			// AVRCardsFormUI
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.ControlBox = false;
			this.Controls.Add(this.fillPanel);
			this.Controls.Add(this.topPanel);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = null;
			this.MinimizeBox = false;
			this.Name = "AVRCardsFormUI";
			this.ShowInTaskbar = false;
			this.tabControl.ResumeLayout(false);
			this.tabPageWrite.ResumeLayout(false);
			this.tabPageWrite.PerformLayout();
			this.tabPageRead.ResumeLayout(false);
			this.tabPageRead.PerformLayout();
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			this.fillPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion



		#region [Properties: Buttons]

		/// <summary>
		/// Exposed so code outside the form can attach the write action; the designer wires no
		/// Click handler to it.
		/// </summary>
		public Button WriteButton
		{
			// Tells the debugger to step over this plain getter.
			[DebuggerStepThrough]
			get { return this.butWrite; }
		}

		/// <summary>
		/// Like WriteButton, exposes the designer button with no Click handler wired here;
		/// Update_ActionButtons still sets its Enabled state.
		/// </summary>
		public Button LockButton
		{
			[DebuggerStepThrough]
			get { return this.butLock; }
		}

		/// <summary>
		/// Exposes the read button for outside wiring; Update_ActionButtons sets its Enabled state
		/// together with write and lock.
		/// </summary>
		public Button ReadButton
		{
			[DebuggerStepThrough]
			get { return this.butRead; }
		}

		#endregion



		#region [Vars: Update caches]

		/// <summary>
		/// Connection state last applied to the action buttons. It starts at the enum's default
		/// value, so the first UpdateUI raises ActionButtons only when the transport reports a
		/// different state; otherwise the buttons keep their designer state.
		/// </summary>
		private TransportState.TypeOfConnectionState m_cachedConnectionState;

		/// <summary>
		/// Base window title passed to the constructor and left unchanged afterwards; each compare
		/// appends " *" to it as needed.
		/// </summary>
		private readonly string m_title;
		/// <summary>
		/// Last text written to the form's caption. It starts null, so the first compare raises
		/// Title whenever the computed title is not null.
		/// </summary>
		private string m_cachedTitle;

		/// <summary>
		/// Snapshot of Operation, State, Percent and Time. The progress update methods read from
		/// this copy, not from the form interface, so they run without the lock.
		/// </summary>
		private ProgressData m_cachedProgressData = new ProgressData();
		/// <summary>
		/// True while a write or a lock runs. It disables the write checkboxes, text boxes and
		/// browse buttons, and it is recomputed only when the progress State changes.
		/// </summary>
		private bool m_cachedWriteInProgress;
		/// <summary>
		/// True while a read runs; it gates the read controls the same way.
		/// </summary>
		private bool m_cachedReadInProgress;

		/// <summary>
		/// Mirror of the specification's six selections and six paths. It starts as a fresh
		/// AVRSpecificationData, so on the first UpdateUI any value equal to that default raises no
		/// flag and its control keeps its designer state.
		/// </summary>
		private AVRSpecificationData m_cachedSpecification = new AVRSpecificationData();

		#endregion



		/// <summary>
		/// The title is stored before InitializeComponent because UpdateUI builds the window text
		/// from it.
		/// </summary>
		internal AVRCardsFormUI(
			AVRCardsFormInterface formInterface,
			string modeFormTitle)
			: base(formInterface)
		{
			this.m_title = modeFormTitle;

			// Initializes the form elements
			this.InitializeComponent();

			// The top panel colour set in the designer is replaced with the base colour from
			// DotNetMagic's ColorDetails.
			var colorDetails = new Crownwood.DotNetMagic.Common.ColorDetails();
			this.topPanel.BackColor = colorDetails.BaseColor1;

			// Update the UI
			this.UpdateUI(false);
		}



		#region [Methods: Language dependant]

		/// <summary>
		/// Called only from UpdateUI when its argument is true. The resources are looked up again
		/// on every call, so the current UI culture decides the texts.
		/// </summary>
		private void UpdateAllLanguageDependantTexts()
		{
			// Reapplies the resources per control name so a changed UI culture takes effect
			// without recreating the form; layout-only controls are not listed.
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(AVRCardsFormUI));

			// Update language dependant texts
			resources.ApplyResources(this.labelSelectMode, this.labelSelectMode.Name);

			// Write tab group: the tab caption, the three memory checkboxes, the path boxes, the
			// status label and the write and lock buttons.
			resources.ApplyResources(this.tabPageWrite, this.tabPageWrite.Name);
			resources.ApplyResources(this.checkBoxWriteFlash, this.checkBoxWriteFlash.Name);
			resources.ApplyResources(this.checkBoxWriteIntEE, this.checkBoxWriteIntEE.Name);
			resources.ApplyResources(this.checkBoxWriteExtEE, this.checkBoxWriteExtEE.Name);
			resources.ApplyResources(this.textBoxWriteFlash, this.textBoxWriteFlash.Name);
			resources.ApplyResources(this.textBoxWriteIntEE, this.textBoxWriteIntEE.Name);
			resources.ApplyResources(this.textBoxWriteExtEE, this.textBoxWriteExtEE.Name);
			resources.ApplyResources(this.labelWriteProgressStatus, this.labelWriteProgressStatus.Name);
			resources.ApplyResources(this.labelWriteProgress, this.labelWriteProgress.Name);
			resources.ApplyResources(this.butWrite, this.butWrite.Name);
			resources.ApplyResources(this.butLock, this.butLock.Name);

			// Read tab group, mirroring the write tab without a lock button.
			resources.ApplyResources(this.tabPageRead, this.tabPageRead.Name);
			resources.ApplyResources(this.checkBoxReadFlash, this.checkBoxReadFlash.Name);
			resources.ApplyResources(this.checkBoxReadIntEE, this.checkBoxReadIntEE.Name);
			resources.ApplyResources(this.checkBoxReadExtEE, this.checkBoxReadExtEE.Name);
			resources.ApplyResources(this.textBoxReadFlash, this.textBoxReadFlash.Name);
			resources.ApplyResources(this.textBoxReadIntEE, this.textBoxReadIntEE.Name);
			resources.ApplyResources(this.textBoxReadExtEE, this.textBoxReadExtEE.Name);
			resources.ApplyResources(this.labelReadProgressStatus, this.labelReadProgressStatus.Name);
			resources.ApplyResources(this.labelReadProgress, this.labelReadProgress.Name);
			resources.ApplyResources(this.butRead, this.butRead.Name);

			// The browse buttons of write and read share the same tooltip text for each memory
			// type.
			this.m_toolTip.SetToolTip(this.butBrowseWriteFlash, Resources.text_OpenFileDialog_TitleFlash);
			// The browse buttons get tooltips instead of resource texts; the strings come from
			// Resources at call time, so they follow the same culture.
			this.m_toolTip.SetToolTip(this.butBrowseReadFlash, Resources.text_OpenFileDialog_TitleFlash);

			this.m_toolTip.SetToolTip(this.butBrowseWriteIntEE, Resources.text_OpenFileDialog_TitleIntEE);
			this.m_toolTip.SetToolTip(this.butBrowseReadIntEE, Resources.text_OpenFileDialog_TitleIntEE);

			this.m_toolTip.SetToolTip(this.butBrowseWriteExtEE, Resources.text_OpenFileDialog_TitleExtEE);
			this.m_toolTip.SetToolTip(this.butBrowseReadExtEE, Resources.text_OpenFileDialog_TitleExtEE);
		}

		#endregion



		#region [Methods: Update]

		/// <summary>
		/// Updates the IU with current information
		/// from the form interface.
		/// </summary>
		/// <param name="updateLanguageDependantTexts">
		/// <c>true</c> if the language dependant texts also need an update.
		/// </param>
		protected override void UpdateUI(bool updateLanguageDependantTexts)
		{
			// Runs before the compare, so that forcing All below rewrites any control texts
			// ApplyResources has just replaced.
			if (updateLanguageDependantTexts)
			{
				this.UpdateAllLanguageDependantTexts();
			}

			// Computes the flags before they are forced to All, so the cached values are brought
			// up to date even when every control is about to be redrawn.
			UpdateFlags updateFlags = this.CompareAndUpdateData();
			if (updateLanguageDependantTexts)
			{
				// A language change overwrites control texts via ApplyResources, so every control
				// must be rewritten from the cache afterwards, not just the ones whose data
				// changed.
				updateFlags = UpdateFlags.All;
			}

			// Each Update_ method reads only the caches filled above and acts only on its own flag
			// bits. When nothing changed (flags None), none of them touches a control.
			this.Update_Title(updateFlags);
			this.Update_ActionButtons(updateFlags);
			this.Update_Progress(updateFlags);
			this.Update_WriteControls(updateFlags);
			this.Update_ReadControls(updateFlags);
		}



		#region CompareAndUpdateData

		/// <summary>
		/// Copies the shared form interface state into the local caches and returns a flag for each
		/// value that differs, so the update methods touch only controls whose data changed. The
		/// cache fields are written here and read by the Update_ methods, so this must run before
		/// them.
		/// </summary>
		private UpdateFlags CompareAndUpdateData()
		{
			// Starts empty; each value that differs from its cache ORs in its own bit.
			var updateFlags = UpdateFlags.None;

			// The cast exposes Specification; it throws InvalidCastException if m_formInterface is
			// of another type.
			var formInterface = (AVRCardsFormInterface)this.m_formInterface;

			// Read outside the lock on the form interface; the connection state comes from the
			// transport container, not from the form interface.
			TransportState.TypeOfConnectionState cachedConnectionState =
				Program.TransportContainer.GetCachedConnectionState();

			// --------------------
			// - Update the cache -
			// --------------------
			lock (formInterface)
			{
				// TITLE
				string title = this.m_title;
				// A trailing " *" marks unsaved specification changes; for example a title "AVR"
				// becomes "AVR *".
				if (formInterface.Specification.DataChanged)
				{
					// Recomputed on every call from m_title, so clearing DataChanged drops the "
					// *" on the next compare.
					title += " *";
				}
				// String inequality compares by value, so an equal title built again raises no
				// flag.
				if (this.m_cachedTitle != title)
				{
					updateFlags |= UpdateFlags.Title;
					this.m_cachedTitle = title;
				}

				// ACTION BUTTONS
				if (this.m_cachedConnectionState != cachedConnectionState)
				{
					// For example, a change from any other state to Ready sets this bit, and
					// Update_ActionButtons then enables all three buttons.
					updateFlags |= UpdateFlags.ActionButtons;
					this.m_cachedConnectionState = cachedConnectionState;
				}

				// PROGRESS
				if (this.m_cachedProgressData.Operation != formInterface.Progress.Operation)
				{
					updateFlags |= UpdateFlags.ProgressOperation;
					// The cache is updated right after the compare so the next call sees no
					// difference unless the source changes again.
					this.m_cachedProgressData.Operation = formInterface.Progress.Operation;
				}
				if (this.m_cachedProgressData.State != formInterface.Progress.State)
				{
					// The in-progress states are recomputed only when the progress state changes,
					// since that is the only place where they can flip.
					updateFlags |= UpdateFlags.ProgressState;
					this.m_cachedProgressData.State = formInterface.Progress.State;

					// A lock counts as a write for enabling, so the write controls are disabled
					// during both write and lock.
					bool newWriteInProgress = formInterface.Progress.IsOperationInProgress(ProgressData.TypeOfOperation.WriteCard)
						|| formInterface.Progress.IsOperationInProgress(ProgressData.TypeOfOperation.LockCard);
					// For example, a State change while Operation is WriteCard or LockCard turns
					// this true, so all six write bits (checkboxes, text boxes and browse buttons,
					// plus paths) are raised at once.
					if (this.m_cachedWriteInProgress != newWriteInProgress)
					{
						// Raising all write flags re-evaluates every write checkbox, text box and
						// browse button so their Enabled states follow the new in-progress value.
						updateFlags |= UpdateFlags.WriteControls;
						this.m_cachedWriteInProgress = newWriteInProgress;
					}

					// Only ReadCard counts for the read side.
					bool newReadInProgress = formInterface.Progress.IsOperationInProgress(ProgressData.TypeOfOperation.ReadCard);
					if (this.m_cachedReadInProgress != newReadInProgress)
					{
						// Raising all read flags re-evaluates every read control so their Enabled
						// states follow the new in-progress value.
						updateFlags |= UpdateFlags.ReadControls;
						this.m_cachedReadInProgress = newReadInProgress;
					}
				}
				// The percent and time comparisons go through the base-typed m_formInterface
				// rather than the cast local, but still run under the same lock.
				if (this.m_cachedProgressData.Percent != this.m_formInterface.Progress.Percent)
				{
					// Percent and Time are compared on every call, not only on a State change, so
					// the bar and the time label move while the state stays the same.
					updateFlags |= UpdateFlags.ProgressPercent;
					this.m_cachedProgressData.Percent = this.m_formInterface.Progress.Percent;
				}
				if (this.m_cachedProgressData.Time != this.m_formInterface.Progress.Time)
				{
					updateFlags |= UpdateFlags.ProgressTime;
					this.m_cachedProgressData.Time = this.m_formInterface.Progress.Time;
				}

				// WRITE SPECIFICATION
				if (this.m_cachedSpecification.WriteFlash != formInterface.Specification.WriteFlash)
				{
					// For example, WriteFlash turning true while the cache holds false adds bit 1
					// << 8 (256) and updates the cache to true.
					updateFlags |= UpdateFlags.WriteControls_Flash;
					this.m_cachedSpecification.WriteFlash = formInterface.Specification.WriteFlash;
				}
				if (this.m_cachedSpecification.WriteIntEE != formInterface.Specification.WriteIntEE)
				{
					updateFlags |= UpdateFlags.WriteControls_IntEE;
					this.m_cachedSpecification.WriteIntEE = formInterface.Specification.WriteIntEE;
				}
				if (this.m_cachedSpecification.WriteExtEE != formInterface.Specification.WriteExtEE)
				{
					updateFlags |= UpdateFlags.WriteControls_ExtEE;
					this.m_cachedSpecification.WriteExtEE = formInterface.Specification.WriteExtEE;
				}
				// Paths are compared as strings, so a null path and an empty one count as
				// different and raise the flag.
				if (this.m_cachedSpecification.WriteFilePath_Flash != formInterface.Specification.WriteFilePath_Flash)
				{
					updateFlags |= UpdateFlags.WriteControls_FilePathFlash;
					this.m_cachedSpecification.WriteFilePath_Flash = formInterface.Specification.WriteFilePath_Flash;
				}
				if (this.m_cachedSpecification.WriteFilePath_IntEE != formInterface.Specification.WriteFilePath_IntEE)
				{
					updateFlags |= UpdateFlags.WriteControls_FilePathIntEE;
					this.m_cachedSpecification.WriteFilePath_IntEE = formInterface.Specification.WriteFilePath_IntEE;
				}
				if (this.m_cachedSpecification.WriteFilePath_ExtEE != formInterface.Specification.WriteFilePath_ExtEE)
				{
					updateFlags |= UpdateFlags.WriteControls_FilePathExtEE;
					this.m_cachedSpecification.WriteFilePath_ExtEE = formInterface.Specification.WriteFilePath_ExtEE;
				}

				// READ SPECIFICATION
				if (this.m_cachedSpecification.ReadFlash != formInterface.Specification.ReadFlash)
				{
					updateFlags |= UpdateFlags.ReadControls_Flash;
					this.m_cachedSpecification.ReadFlash = formInterface.Specification.ReadFlash;
				}
				if (this.m_cachedSpecification.ReadIntEE != formInterface.Specification.ReadIntEE)
				{
					updateFlags |= UpdateFlags.ReadControls_IntEE;
					this.m_cachedSpecification.ReadIntEE = formInterface.Specification.ReadIntEE;
				}
				if (this.m_cachedSpecification.ReadExtEE != formInterface.Specification.ReadExtEE)
				{
					updateFlags |= UpdateFlags.ReadControls_ExtEE;
					this.m_cachedSpecification.ReadExtEE = formInterface.Specification.ReadExtEE;
				}
				if (this.m_cachedSpecification.ReadFilePath_Flash != formInterface.Specification.ReadFilePath_Flash)
				{
					updateFlags |= UpdateFlags.ReadControls_FilePathFlash;
					this.m_cachedSpecification.ReadFilePath_Flash = formInterface.Specification.ReadFilePath_Flash;
				}
				if (this.m_cachedSpecification.ReadFilePath_IntEE != formInterface.Specification.ReadFilePath_IntEE)
				{
					updateFlags |= UpdateFlags.ReadControls_FilePathIntEE;
					this.m_cachedSpecification.ReadFilePath_IntEE = formInterface.Specification.ReadFilePath_IntEE;
				}
				if (this.m_cachedSpecification.ReadFilePath_ExtEE != formInterface.Specification.ReadFilePath_ExtEE)
				{
					updateFlags |= UpdateFlags.ReadControls_FilePathExtEE;
					this.m_cachedSpecification.ReadFilePath_ExtEE = formInterface.Specification.ReadFilePath_ExtEE;
				}
			}

			// For example, if only Percent and Time changed, the result is ProgressPercent |
			// ProgressTime, 16 + 32 = 48, and only the percent label, progress bar and time label
			// are written.
			return updateFlags;
		}

		/// <summary>
		/// Writes the cached title to the form caption only when the Title bit is set.
		/// </summary>
		private void Update_Title(UpdateFlags updateFlags)
		{
			if ((updateFlags & UpdateFlags.Title) != UpdateFlags.None)
			{
				base.Text = this.m_cachedTitle;
			}
		}
		private void Update_ActionButtons(UpdateFlags updateFlags)
		{
			if ((updateFlags & UpdateFlags.ActionButtons) != UpdateFlags.None)
			{
				// Overwritten by both switch branches; the initial value only satisfies definite
				// assignment.
				bool enabled = false;

				// Write, lock and read are enabled only in the Ready and UpgradeFirmware
				// connection states; every other state disables all three.
				switch (this.m_cachedConnectionState)
				{
					case TransportState.TypeOfConnectionState.Ready:
					case TransportState.TypeOfConnectionState.UpgradeFirmware:
						enabled = true;
						break;

					default:
						enabled = false;
						break;
				}

				this.butWrite.Enabled = enabled;
				this.butLock.Enabled = enabled;
				this.butRead.Enabled = enabled;
			}
		}

		/// <summary>
		/// The four parts are independent; each checks its own flag.
		/// </summary>
		private void Update_Progress(UpdateFlags updateFlags)
		{
			// The operation part runs first so a tab's progress bar is reset before the percent
			// part writes the new value. For example, switching from a write to a read resets the
			// write bar to 0 and then sets the read bar.
			this.Update_ProgressOperation(updateFlags);
			this.Update_ProgressState(updateFlags);
			this.Update_ProgressPercent(updateFlags);
			this.Update_ProgressTime(updateFlags);
		}

		private void Update_ProgressOperation(UpdateFlags updateFlags)
		{
			// Visibility and the bar resets follow the cached operation alone; with no write, lock
			// or read both sets of labels are hidden and both bars are reset to 0.
			if ((updateFlags & UpdateFlags.ProgressOperation) != UpdateFlags.None)
			{
				// Write and lock share the write tab's progress controls, so either operation
				// shows them.
				bool showWriteProgress =
					(this.m_cachedProgressData.Operation == ProgressData.TypeOfOperation.WriteCard)
					|| (this.m_cachedProgressData.Operation == ProgressData.TypeOfOperation.LockCard);

				// Write progress
				this.labelWriteProgressPercent.Visible = showWriteProgress;
				this.labelWriteProgressTime.Visible = showWriteProgress;
				this.labelWriteProgress.Visible = showWriteProgress;
				this.progbarWrite.Enabled = showWriteProgress;
				if (!showWriteProgress)
				{
					// Resets the bar when its operation ends so a stale value is not shown once
					// the labels are hidden.
					this.progbarWrite.Value = 0;
				}

				// Only ReadCard shows the read tab's progress controls.
				bool showReadProgress = (this.m_cachedProgressData.Operation == ProgressData.TypeOfOperation.ReadCard);

				// Read progress
				this.labelReadProgressPercent.Visible = showReadProgress;
				this.labelReadProgressTime.Visible = showReadProgress;
				this.labelReadProgress.Visible = showReadProgress;
				this.progbarRead.Enabled = showReadProgress;

				if (!showReadProgress)
				{
					this.progbarRead.Value = 0;
				}
			}
		}
		/// <summary>
		/// The state text goes to the tab of the current operation only.
		/// </summary>
		private void Update_ProgressState(UpdateFlags updateFlags)
		{
			if ((updateFlags & UpdateFlags.ProgressState) != UpdateFlags.None)
			{
				// Read from the cached snapshot, outside the form interface lock.
				string progressStateText = this.m_cachedProgressData.StateText;

				switch (this.m_cachedProgressData.Operation)
				{
					case ProgressData.TypeOfOperation.WriteCard:
					case ProgressData.TypeOfOperation.LockCard:
						{
							this.labelWriteProgress.Text = progressStateText;
						}
						break;

					case ProgressData.TypeOfOperation.ReadCard:
						{
							this.labelReadProgress.Text = progressStateText;
						}
						break;

					// With no matching operation nothing is shown; the state text is dropped
					// rather than written to either tab.
					default:
						// Return and break have the same effect here, since nothing follows the
						// switch.
						return;
				}
			}
		}
		/// <summary>
		/// Writes the percent text and the bar value on the tab of the cached operation only.
		/// </summary>
		private void Update_ProgressPercent(UpdateFlags updateFlags)
		{
			if ((updateFlags & UpdateFlags.ProgressPercent) != UpdateFlags.None)
			{
				// Example: a percent of 42 gives the text "42 %".
				string progressPercentText = string.Format("{0} %", this.m_cachedProgressData.Percent);

				// With no matching operation, neither label nor bar is changed.
				switch (this.m_cachedProgressData.Operation)
				{
					case ProgressData.TypeOfOperation.WriteCard:
					case ProgressData.TypeOfOperation.LockCard:
						{
							this.labelWriteProgressPercent.Text = progressPercentText;
							// The cast assumes the percent lies within the progress bar's Minimum
							// and Maximum; a value outside them makes the ProgressBar throw.
							this.progbarWrite.Value = (int)this.m_cachedProgressData.Percent;
						}
						break;

					case ProgressData.TypeOfOperation.ReadCard:
						{
							this.labelReadProgressPercent.Text = progressPercentText;
							this.progbarRead.Value = (int)this.m_cachedProgressData.Percent;
						}
						break;

					default:
						return;
				}
			}
		}
		/// <summary>
		/// Writes the elapsed time on the tab of the cached operation only.
		/// </summary>
		private void Update_ProgressTime(UpdateFlags updateFlags)
		{
			if ((updateFlags & UpdateFlags.ProgressTime) != UpdateFlags.None)
			{
				// Seconds are shown with one decimal; for example 12.345 s becomes "12.3",
				// formatted with the current culture.
				string progressTimeText = string.Format(
					Resources.text_ProgressState_TimeFrmt,
					this.m_cachedProgressData.Time.TotalSeconds.ToString("0.0"));

				switch (this.m_cachedProgressData.Operation)
				{
					case ProgressData.TypeOfOperation.WriteCard:
					case ProgressData.TypeOfOperation.LockCard:
						{
							this.labelWriteProgressTime.Text = progressTimeText;
						}
						break;

					case ProgressData.TypeOfOperation.ReadCard:
						{
							this.labelReadProgressTime.Text = progressTimeText;
						}
						break;

					default:
						return;
				}
			}
		}

		/// <summary>
		/// For example, when a write starts the compare raises every write bit, so all three
		/// checkboxes are disabled and every path box and browse button is disabled whatever the
		/// selections; when it ends, they are enabled again according to each selection.
		/// </summary>
		private void Update_WriteControls(UpdateFlags updateFlags)
		{
			// Each checkbox's Checked state comes from the specification; its text box and browse
			// button are usable only when that memory is selected and no write or lock is running.
			if ((updateFlags & UpdateFlags.WriteControls_Flash) != UpdateFlags.None)
			{
				// Setting Checked raises CheckedChanged, which writes the same value back to the
				// specification; as it equals the cache, no further update follows.
				this.checkBoxWriteFlash.Checked = this.m_cachedSpecification.WriteFlash;
				this.checkBoxWriteFlash.Enabled = !this.m_cachedWriteInProgress;

				// For example, WriteFlash true with no write running enables the box; WriteFlash
				// false disables it even when idle.
				this.textBoxWriteFlash.Enabled = this.m_cachedSpecification.WriteFlash && !this.m_cachedWriteInProgress;
				this.butBrowseWriteFlash.Enabled = this.m_cachedSpecification.WriteFlash && !this.m_cachedWriteInProgress;
			}
			if ((updateFlags & UpdateFlags.WriteControls_IntEE) != UpdateFlags.None)
			{
				this.checkBoxWriteIntEE.Checked = this.m_cachedSpecification.WriteIntEE;
				this.checkBoxWriteIntEE.Enabled = !this.m_cachedWriteInProgress;

				this.textBoxWriteIntEE.Enabled = this.m_cachedSpecification.WriteIntEE && !this.m_cachedWriteInProgress;
				this.butBrowseWriteIntEE.Enabled = this.m_cachedSpecification.WriteIntEE && !this.m_cachedWriteInProgress;
			}
			if ((updateFlags & UpdateFlags.WriteControls_ExtEE) != UpdateFlags.None)
			{
				this.checkBoxWriteExtEE.Checked = this.m_cachedSpecification.WriteExtEE;
				this.checkBoxWriteExtEE.Enabled = !this.m_cachedWriteInProgress;

				this.textBoxWriteExtEE.Enabled = this.m_cachedSpecification.WriteExtEE && !this.m_cachedWriteInProgress;
				this.butBrowseWriteExtEE.Enabled = this.m_cachedSpecification.WriteExtEE && !this.m_cachedWriteInProgress;
			}

			// Setting Text raises TextChanged only when the text differs, and the handler then
			// copies the same value into the cache and the specification.
			if ((updateFlags & UpdateFlags.WriteControls_FilePathFlash) != UpdateFlags.None)
			{
				this.textBoxWriteFlash.Text = this.m_cachedSpecification.WriteFilePath_Flash;
			}
			if ((updateFlags & UpdateFlags.WriteControls_FilePathIntEE) != UpdateFlags.None)
			{
				this.textBoxWriteIntEE.Text = this.m_cachedSpecification.WriteFilePath_IntEE;
			}
			if ((updateFlags & UpdateFlags.WriteControls_FilePathExtEE) != UpdateFlags.None)
			{
				this.textBoxWriteExtEE.Text = this.m_cachedSpecification.WriteFilePath_ExtEE;
			}
		}
		/// <summary>
		/// Read counterpart of Update_WriteControls, gated by m_cachedReadInProgress instead.
		/// </summary>
		private void Update_ReadControls(UpdateFlags updateFlags)
		{
			// Same pattern as the write controls, gated by the read-in-progress state.
			if ((updateFlags & UpdateFlags.ReadControls_Flash) != UpdateFlags.None)
			{
				this.checkBoxReadFlash.Checked = this.m_cachedSpecification.ReadFlash;
				this.checkBoxReadFlash.Enabled = !this.m_cachedReadInProgress;

				this.textBoxReadFlash.Enabled = this.m_cachedSpecification.ReadFlash && !this.m_cachedReadInProgress;
				this.butBrowseReadFlash.Enabled = this.m_cachedSpecification.ReadFlash && !this.m_cachedReadInProgress;
			}
			if ((updateFlags & UpdateFlags.ReadControls_IntEE) != UpdateFlags.None)
			{
				this.checkBoxReadIntEE.Checked = this.m_cachedSpecification.ReadIntEE;
				this.checkBoxReadIntEE.Enabled = !this.m_cachedReadInProgress;

				this.textBoxReadIntEE.Enabled = this.m_cachedSpecification.ReadIntEE && !this.m_cachedReadInProgress;
				this.butBrowseReadIntEE.Enabled = this.m_cachedSpecification.ReadIntEE && !this.m_cachedReadInProgress;
			}
			if ((updateFlags & UpdateFlags.ReadControls_ExtEE) != UpdateFlags.None)
			{
				this.checkBoxReadExtEE.Checked = this.m_cachedSpecification.ReadExtEE;
				this.checkBoxReadExtEE.Enabled = !this.m_cachedReadInProgress;

				this.textBoxReadExtEE.Enabled = this.m_cachedSpecification.ReadExtEE && !this.m_cachedReadInProgress;
				this.butBrowseReadExtEE.Enabled = this.m_cachedSpecification.ReadExtEE && !this.m_cachedReadInProgress;
			}

			if ((updateFlags & UpdateFlags.ReadControls_FilePathFlash) != UpdateFlags.None)
			{
				this.textBoxReadFlash.Text = this.m_cachedSpecification.ReadFilePath_Flash;
			}
			if ((updateFlags & UpdateFlags.ReadControls_FilePathIntEE) != UpdateFlags.None)
			{
				this.textBoxReadIntEE.Text = this.m_cachedSpecification.ReadFilePath_IntEE;
			}
			if ((updateFlags & UpdateFlags.ReadControls_FilePathExtEE) != UpdateFlags.None)
			{
				this.textBoxReadExtEE.Text = this.m_cachedSpecification.ReadFilePath_ExtEE;
			}
		}

		#endregion

		#endregion



		#region [Events: Checkboxes]
		
		/// <summary>
		/// Pushes the user's choice into the specification; the next UpdateUI picks it up through
		/// the cache compare and adjusts the related text box and browse button.
		/// </summary>
		private void checkboxWriteFlash_CheckedChanged(object sender, EventArgs e)
		{
			((AVRCardsFormInterface)this.m_formInterface).Specification.WriteFlash =
				this.checkBoxWriteFlash.Checked;
		}

		/// <summary>
		/// Unlike the text box handlers, the cache is left alone here, so the difference makes the
		/// next compare raise WriteControls_IntEE and update the path box and browse button.
		/// </summary>
		private void checkboxWriteIntEE_CheckedChanged(object sender, EventArgs e)
		{
			((AVRCardsFormInterface)this.m_formInterface).Specification.WriteIntEE =
				this.checkBoxWriteIntEE.Checked;
		}

		/// <summary>
		/// Same flow as the IntEE handler, raising WriteControls_ExtEE on the next compare.
		/// </summary>
		private void checkboxWriteExtEE_CheckedChanged(object sender, EventArgs e)
		{
			((AVRCardsFormInterface)this.m_formInterface).Specification.WriteExtEE =
				this.checkBoxWriteExtEE.Checked;
		}



		/// <summary>
		/// Read counterpart; the next compare raises ReadControls_Flash because the cache still
		/// holds the old value.
		/// </summary>
		private void checkboxReadFlash_CheckedChanged(object sender, EventArgs e)
		{
			((AVRCardsFormInterface)this.m_formInterface).Specification.ReadFlash =
				this.checkBoxReadFlash.Checked;
		}

		/// <summary>
		/// Leaves the cache stale on purpose, so the next compare raises ReadControls_IntEE.
		/// </summary>
		private void checkboxReadIntEE_CheckedChanged(object sender, EventArgs e)
		{
			((AVRCardsFormInterface)this.m_formInterface).Specification.ReadIntEE =
				this.checkBoxReadIntEE.Checked;
		}

		/// <summary>
		/// Leaves the cache stale on purpose, so the next compare raises ReadControls_ExtEE.
		/// </summary>
		private void checkboxReadExtEE_CheckedChanged(object sender, EventArgs e)
		{
			((AVRCardsFormInterface)this.m_formInterface).Specification.ReadExtEE =
				this.checkBoxReadExtEE.Checked;
		}
		
		#endregion



		#region [Events: Buttons]

		/// <summary>
		/// The chosen path goes only into the specification. The next compare then raises
		/// WriteControls_FilePathFlash, Update_WriteControls writes the path into the text box, and
		/// its TextChanged handler brings the cache in line.
		/// </summary>
		private void BrowseWriteFile_Flash_Click(object sender, EventArgs e)
		{
			// The current specification path is passed into the dialog.
			var formInterface = (AVRCardsFormInterface)this.m_formInterface;

			// The first argument differs between write handlers (true) and read handlers (false).
			// A null result is treated as no selection and leaves the path unchanged.
			string filePath = this.SafeShowFileDialog(
				true,
				Resources.text_OpenFileDialog_TitleFlash,
				Resources.text_FileDialog_Filter_CardsFlashAVR,
				formInterface.Specification.WriteFilePath_Flash);

			if (filePath != null)
			{
				formInterface.Specification.WriteFilePath_Flash = filePath;
			}
		}

		/// <summary>
		/// Same flow as the Flash handler, with the EE file filter shared by IntEE and ExtEE.
		/// </summary>
		private void BrowseWriteFile_IntEE_Click(object sender, EventArgs e)
		{
			var formInterface = (AVRCardsFormInterface)this.m_formInterface;

			string filePath = this.SafeShowFileDialog(
				true,
				Resources.text_OpenFileDialog_TitleIntEE,
				Resources.text_FileDialog_Filter_CardsEE,
				formInterface.Specification.WriteFilePath_IntEE);

			if (filePath != null)
			{
				formInterface.Specification.WriteFilePath_IntEE = filePath;
			}
		}

		/// <summary>
		/// Same flow as the Flash handler, for the ExtEE path.
		/// </summary>
		private void BrowseWriteFile_ExtEE_Click(object sender, EventArgs e)
		{
			var formInterface = (AVRCardsFormInterface)this.m_formInterface;

			string filePath = this.SafeShowFileDialog(
				true,
				Resources.text_OpenFileDialog_TitleExtEE,
				Resources.text_FileDialog_Filter_CardsEE,
				formInterface.Specification.WriteFilePath_ExtEE);

			if (filePath != null)
			{
				formInterface.Specification.WriteFilePath_ExtEE = filePath;
			}
		}



		private void textBoxWriteFlash_TextChanged(object sender, EventArgs e)
		{
			// The cache is updated before the specification so that the next CompareAndUpdateData
			// sees no difference and does not write the same text back into the box while the user
			// types, which would reset the caret.
			this.m_cachedSpecification.WriteFilePath_Flash = this.textBoxWriteFlash.Text;
			((AVRCardsFormInterface)this.m_formInterface).Specification.WriteFilePath_Flash =
				this.m_cachedSpecification.WriteFilePath_Flash;
		}

		private void textBoxWriteIntEE_TextChanged(object sender, EventArgs e)
		{
			// The cache is set first so the next compare finds no change and does not rewrite the
			// box the user is typing in.
			this.m_cachedSpecification.WriteFilePath_IntEE = this.textBoxWriteIntEE.Text;
			((AVRCardsFormInterface)this.m_formInterface).Specification.WriteFilePath_IntEE =
				this.m_cachedSpecification.WriteFilePath_IntEE;
		}

		private void textBoxWriteExtEE_TextChanged(object sender, EventArgs e)
		{
			// The cache is set first so the next compare finds no change and does not rewrite the
			// box the user is typing in.
			this.m_cachedSpecification.WriteFilePath_ExtEE = this.textBoxWriteExtEE.Text;
			((AVRCardsFormInterface)this.m_formInterface).Specification.WriteFilePath_ExtEE =
				this.m_cachedSpecification.WriteFilePath_ExtEE;
		}



		/// <summary>
		/// The read path reaches its text box the same way: the specification changes here, and the
		/// next compare raises ReadControls_FilePathFlash.
		/// </summary>
		private void BrowseReadFile_Flash_Click(object sender, EventArgs e)
		{
			var formInterface = (AVRCardsFormInterface)this.m_formInterface;

			// Passes false here, unlike the write handlers which pass true.
			string filePath = this.SafeShowFileDialog(
				false,
				Resources.text_OpenFileDialog_TitleFlash,
				Resources.text_FileDialog_Filter_CardsFlashAVR,
				formInterface.Specification.ReadFilePath_Flash);

			if (filePath != null)
			{
				formInterface.Specification.ReadFilePath_Flash = filePath;
			}
		}

		/// <summary>
		/// Same flow as the read Flash handler, using the EE filter.
		/// </summary>
		private void BrowseReadFile_IntEE_Click(object sender, EventArgs e)
		{
			var formInterface = (AVRCardsFormInterface)this.m_formInterface;

			string filePath = this.SafeShowFileDialog(
				false,
				Resources.text_OpenFileDialog_TitleIntEE,
				Resources.text_FileDialog_Filter_CardsEE,
				formInterface.Specification.ReadFilePath_IntEE);
			
			if (filePath != null)
			{
				formInterface.Specification.ReadFilePath_IntEE = filePath;
			}
		}

		/// <summary>
		/// Same flow as the read Flash handler, for the ExtEE path.
		/// </summary>
		private void BrowseReadFile_ExtEE_Click(object sender, EventArgs e)
		{
			var formInterface = (AVRCardsFormInterface)this.m_formInterface;

			string filePath = this.SafeShowFileDialog(
				false,
				Resources.text_OpenFileDialog_TitleExtEE,
				Resources.text_FileDialog_Filter_CardsEE,
				formInterface.Specification.ReadFilePath_ExtEE);
			
			if (filePath != null)
			{
				formInterface.Specification.ReadFilePath_ExtEE = filePath;
			}
		}



		/// <summary>
		/// Also raised when Update_ReadControls sets Text from the cache; the values are then
		/// already equal, so nothing changes.
		/// </summary>
		private void textBoxReadFlash_TextChanged(object sender, EventArgs e)
		{
			// The cache is set first so the next compare finds no change and does not rewrite the
			// box the user is typing in.
			this.m_cachedSpecification.ReadFilePath_Flash = this.textBoxReadFlash.Text;
			((AVRCardsFormInterface)this.m_formInterface).Specification.ReadFilePath_Flash =
				this.m_cachedSpecification.ReadFilePath_Flash;
		}

		private void textBoxReadIntEE_TextChanged(object sender, EventArgs e)
		{
			// The cache is set first so the next compare finds no change and does not rewrite the
			// box the user is typing in.
			this.m_cachedSpecification.ReadFilePath_IntEE = this.textBoxReadIntEE.Text;
			((AVRCardsFormInterface)this.m_formInterface).Specification.ReadFilePath_IntEE =
				this.m_cachedSpecification.ReadFilePath_IntEE;
		}

		private void textBoxReadExtEE_TextChanged(object sender, EventArgs e)
		{
			// The cache is set first so the next compare finds no change and does not rewrite the
			// box the user is typing in.
			this.m_cachedSpecification.ReadFilePath_ExtEE = this.textBoxReadExtEE.Text;
			((AVRCardsFormInterface)this.m_formInterface).Specification.ReadFilePath_ExtEE =
				this.m_cachedSpecification.ReadFilePath_ExtEE;
		}

		#endregion
	}
}
