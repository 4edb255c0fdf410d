/*
 * Shows a card mode with a write tab and a read tab, each offering a flash area and an external EE
 * area, and keeps its controls in step with the specification and progress data held by the form
 * interface. UpdateUI calls CompareAndUpdateData, which copies changed values into the cached
 * fields while holding the interface lock and returns a set of UpdateFlags bits. The Update_*
 * methods then redraw only the flagged controls, reading from the cached copies and not from the
 * interface. Checkbox, browse and text box events write user edits straight back into the
 * interface's Specification. The next UpdateUI picks those edits up and adjusts the enable state
 * of the related controls. The write, lock and read buttons are exposed as properties so that
 * their owner can attach click handlers.
 */
using System.Threading;
using Crownwood.DotNetMagic.Controls;

namespace TiProgApp.ModeForms.Cards.PIC
{
    /// <summary>
    /// User interface for the cards-form.
    /// </summary>
    public class PICCardsFormUI : CardsFormUI
    {
        #region Cached Fields

        // Note: All fields which use this data must be thread-safe.
        // Therefore, they must acquire the m_formInterface's lock
        // before accessing this field.
        private ProgressData m_cachedProgressData = new ProgressData();

        /// <summary>
        /// Its members are copied under the formInterface lock in CompareAndUpdateData. The path
        /// fields are also written by the text box handlers on the GUI thread.
        /// </summary>
        private CardsSpecificationData m_cachedSpecification = new CardsSpecificationData();

        // This field is only used by the GUI-Thread.
        private TransportState.TypeOfConnectionState m_cachedConnectionState;

        /// <summary>
        /// Base title passed to the constructor; CompareAndUpdateData builds the displayed title
        /// from a copy of it, so the field itself never carries the asterisk.
        /// </summary>
        private readonly string m_title;
        /// <summary>
        /// Title last written to the form's Text; Update_Title copies it out only when the Title
        /// bit is set.
        /// </summary>
        private string m_cachedTitle;
        /// <summary>
        /// True during a write or lock. It is derived only when the progress state changes.
        /// </summary>
        private bool m_cachedWriteInProgress;
        /// <summary>
        /// True while a read runs, recomputed together with the write flag only on a state change;
        /// it disables the read tab's checkboxes, path boxes and browse buttons.
        /// </summary>
        private bool m_cachedReadInProgress;

        #endregion

        #region Controls

        /// <summary>
        /// Designer container released in Dispose when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Hosts the write page first and the read page second, with the write page selected at
        /// start.
        /// </summary>
        private Crownwood.DotNetMagic.Controls.TabControl tabControl;
        private Crownwood.DotNetMagic.Controls.TabPage tabPageWrite;
        private System.Windows.Forms.Label labelWriteProgressPercent;
        private System.Windows.Forms.Label labelWriteProgressStatus;
        /// <summary>
        /// Lives on the write tab; a lock run shares the write tab's progress bar and labels.
        /// </summary>
        private System.Windows.Forms.Button butLock;
        /// <summary>
        /// Shared by write and lock runs; Update_ProgressOperation resets it to 0 when neither is
        /// active.
        /// </summary>
        private System.Windows.Forms.ProgressBar progbarWrite;
        private System.Windows.Forms.Button butWrite;
        private System.Windows.Forms.CheckBox checkBoxWriteExtEE;
        private System.Windows.Forms.CheckBox checkBoxWriteFlash;
        private System.Windows.Forms.Button butBrowseWriteExtEE;
        private System.Windows.Forms.Button butBrowseWriteFlash;
        private System.Windows.Forms.TextBox textBoxWriteExtEE;
        private System.Windows.Forms.TextBox textBoxWriteFlash;
        private Crownwood.DotNetMagic.Controls.TabPage tabPageRead;
        private System.Windows.Forms.Label labelReadProgressPercent;
        private System.Windows.Forms.Label labelReadProgressStatus;
        /// <summary>
        /// Used only by read runs and reset to 0 when no read is active.
        /// </summary>
        private System.Windows.Forms.ProgressBar progbarRead;
        private System.Windows.Forms.Button butRead;
        /// <summary>
        /// Holds only labelSelectMode; the constructor recolours it after InitializeComponent.
        /// </summary>
        private System.Windows.Forms.Panel topPanel;
        /// <summary>
        /// Holds the tab control and fills the rest of the form.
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
        private System.Windows.Forms.Label labelWriteProgressTime;
        private System.Windows.Forms.Label labelReadProgressTime;

        #endregion

        #region UpdateFlags

        /// <summary>
        /// Each bit selects one group of controls to redraw; CompareAndUpdateData combines bits
        /// with |=, and each Update_* method tests its own bit with &amp;.
        /// </summary>
        [System.Flags]
        private enum UpdateFlags
        {
            /// <summary>
            /// Returned when nothing changed; every Update_* method then leaves its controls alone.
            /// </summary>
            None                       = 0,
            Title                      = 1 << 0,
            ActionButtons              = 1 << 1, // this affects all buttons
            /// <summary>
            /// Set when the running operation changes; it switches which tab's progress labels are
            /// visible and resets idle bars.
            /// </summary>
            ProgressOperation          = 1 << 2,
            /// <summary>
            /// This covers the state text only. The enable state of the input controls follows
            /// WriteControls and ReadControls.
            /// </summary>
            ProgressState              = 1 << 3, // this affects all progress-controls
            /// <summary>
            /// Redraws the percent label and the bar of the tab that matches the current operation.
            /// </summary>
            ProgressPercent            = 1 << 4,
            /// <summary>
            /// Redraws the elapsed time label of the tab that matches the current operation.
            /// </summary>
            ProgressTime               = 1 << 5,
            /// <summary>
            /// The composite must list every write bit. Adding a new write bit without adding it
            /// here leaves it out when progress state changes.
            /// </summary>
            WriteControls              = WriteControls_Flash | WriteControls_ExtEE | WriteControls_FilePathFlash | WriteControls_FilePathExtEE,
            /// <summary>
            /// Write bits start at 8 and read bits at 16, which leaves room for each group to grow.
            /// </summary>
            WriteControls_Flash        = 1 << 8, // this affects all flash-controls
            WriteControls_ExtEE        = 1 << 9, // this affects all ee-controls
            /// <summary>
            /// The file path bits refresh only the text box text, never its enable state.
            /// </summary>
            WriteControls_FilePathFlash= 1 << 10,
            WriteControls_FilePathExtEE= 1 << 11,
            /// <summary>
            /// Same rule as WriteControls: every read bit must be listed here so that a read start
            /// or end refreshes the whole read group.
            /// </summary>
            ReadControls               = ReadControls_Flash | ReadControls_ExtEE | ReadControls_FilePathFlash | ReadControls_FilePathExtEE,
            ReadControls_Flash         = 1 << 16, // this affects all flash-controls
            ReadControls_ExtEE         = 1 << 17, // this affects all ee-controls
            ReadControls_FilePathFlash = 1 << 18,
            ReadControls_FilePathExtEE = 1 << 19,
            /// <summary>
            /// Sets every bit of a positive int, so every current and future flag is included.
            /// </summary>
            All                        = int.MaxValue
        }

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// InitializeComponent must run before topPanel is recoloured and before UpdateUI, because
        /// both use the controls it creates.
        /// </summary>
        internal PICCardsFormUI(PICCardsFormInterface formInterface,
                                string modeFormTitle)
            : base(formInterface)
        {
            m_title = modeFormTitle;
            InitializeComponent();
            // A fresh ColorDetails instance supplies the colour scheme used for the panel
            // background.
            Crownwood.DotNetMagic.Common.ColorDetails details = new Crownwood.DotNetMagic.Common.ColorDetails();
            // This replaces the designer's fixed grey with the current DotNetMagic base colour.
            topPanel.BackColor = details.BaseColor1;

            // The cached fields start at defaults, so this first pass draws every value that
            // differs from them.
            UpdateUI(false);
        }

        /// <summary>
        /// Designer components are released only on an explicit dispose (disposing true);
        /// base.Dispose runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Layout, sizes and texts come from resources, with each control's Name as its key;
        /// UpdateAllLanguageDependantTexts relies on the same keys later. The checkboxes, browse
        /// buttons and path boxes get their handlers here, but the write, lock and read buttons do
        /// not.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PICCardsFormUI));
            this.tabControl = new Crownwood.DotNetMagic.Controls.TabControl();
            this.tabPageWrite = new Crownwood.DotNetMagic.Controls.TabPage();
            this.labelWriteProgressTime = new System.Windows.Forms.Label();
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
            this.topPanel.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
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
            // PICCardsFormUI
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
            this.Name = "PICCardsFormUI";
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

        #region UpdateLanguageDependantTexts

        /// <summary>
        /// The progress percent and time labels, the bars and the panels are not re-applied here;
        /// UpdateUI redraws the live values after this with every flag set.
        /// </summary>
        private void UpdateAllLanguageDependantTexts()
        {
            // Texts are re-read from the resources for the current UI culture. The path boxes are
            // included, so their text must be restored afterwards.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PICCardsFormUI));
            // Each control's Name doubles as its resource key, so renaming a control without
            // renaming its resource entries loses its localized text.
            resources.ApplyResources(labelSelectMode, labelSelectMode.Name);
            resources.ApplyResources(tabPageWrite, tabPageWrite.Name);
            resources.ApplyResources(checkBoxWriteExtEE, checkBoxWriteExtEE.Name);
            resources.ApplyResources(checkBoxWriteFlash, checkBoxWriteFlash.Name);
            resources.ApplyResources(textBoxWriteFlash, textBoxWriteFlash.Name);
            resources.ApplyResources(textBoxWriteExtEE, textBoxWriteExtEE.Name);
            resources.ApplyResources(labelWriteProgressStatus, labelWriteProgressStatus.Name);
            resources.ApplyResources(labelWriteProgress, labelWriteProgress.Name);
            resources.ApplyResources(butWrite, butWrite.Name);
            resources.ApplyResources(butLock, butLock.Name);
            
            // The read tab gets the same treatment as the write tab above.
            resources.ApplyResources(tabPageRead, tabPageRead.Name);
            resources.ApplyResources(checkBoxReadExtEE, checkBoxReadExtEE.Name);
            resources.ApplyResources(checkBoxReadFlash, checkBoxReadFlash.Name);
            resources.ApplyResources(textBoxReadFlash, textBoxReadFlash.Name);
            resources.ApplyResources(textBoxReadExtEE, textBoxReadExtEE.Name);
            resources.ApplyResources(labelReadProgressStatus, labelReadProgressStatus.Name);
            resources.ApplyResources(labelReadProgress, labelReadProgress.Name);
            resources.ApplyResources(butRead, butRead.Name);

            // Change Button-Tooltip-Texts
            m_toolTip.SetToolTip(butBrowseWriteFlash, Resources.text_OpenFileDialog_TitleFlash);
            // Both browse buttons for the same area share one tooltip, so the flash buttons and
            // the EE buttons each use the matching dialog title.
            m_toolTip.SetToolTip(butBrowseReadFlash, Resources.text_OpenFileDialog_TitleFlash);
            m_toolTip.SetToolTip(butBrowseWriteExtEE, Resources.text_OpenFileDialog_TitleExtEE);
            m_toolTip.SetToolTip(butBrowseReadExtEE, Resources.text_OpenFileDialog_TitleExtEE);
        }

        #endregion

        #region UpdateUI

        /// <summary>
        /// The Update_* calls read only cached fields, so all drawing happens after
        /// CompareAndUpdateData has released the interface lock.
        /// </summary>
        protected override void UpdateUI(bool updateLanguageDependantTexts)
        {
            // Texts are applied first so that the later redraw with all flags set overwrites the
            // resource texts with current values.
            if (updateLanguageDependantTexts)
                UpdateAllLanguageDependantTexts();

            // Compare first, even when a full refresh is forced, so the cached copies match the
            // interface before any control is redrawn from them.
            UpdateFlags toUpdateFlags = CompareAndUpdateData();
            // A language change rewrites control texts from resources, so every group is redrawn
            // afterwards to put the live values back over them.
            if (updateLanguageDependantTexts)
                toUpdateFlags = UpdateFlags.All;

            // The title and buttons are drawn first, then progress, then the write and read input
            // groups; each step acts only on its own bits.
            Update_Title(toUpdateFlags);
            Update_ActionButtons(toUpdateFlags);

            // Progress is drawn before the input groups, but the groups read the in-progress flags
            // from the cache, so their result does not depend on this order.
            Update_Progress(toUpdateFlags);

            // Receives WriteControls when a write or lock starts or ends, plus any single write
            // bit from a specification change.
            Update_WriteControls(toUpdateFlags);
            Update_ReadControls(toUpdateFlags);
        }

        /// <summary>
        /// Compares all relevant data with the cached data. Updates the cached data and
        /// sets flags for the controls which must be updated.
        /// </summary>
        private UpdateFlags CompareAndUpdateData()
        {
            // Starts empty; each detected difference ORs in its bit and overwrites the cached
            // value, so a second call with no new changes returns None.
            UpdateFlags result = UpdateFlags.None;
            // m_formInterface must be a PICCardsFormInterface, or this cast throws.
            PICCardsFormInterface formInterface = (PICCardsFormInterface)m_formInterface;
            // The connection state is read before taking the lock. It is cached for the GUI thread
            // only and needs no lock.
            TransportState.TypeOfConnectionState connectionState = Program.TransportContainer.GetCachedConnectionState();

            // The worker thread updates Progress and Specification under this same lock, so every
            // comparison and copy stays inside it.
            lock (formInterface)
            {
                // The string is rebuilt on each call, so clearing DataChanged drops the asterisk
                // on the next pass.
                string title = m_title;
                // The asterisk marks unsaved specification changes, for example "Cards" becomes
                // "Cards *".
                if (formInterface.Specification.DataChanged)
                    title += " *";

                // m_cachedTitle starts as null, so the first call always flags the title.
                if (m_cachedTitle != title)
                {
                    result |= UpdateFlags.Title;
                    m_cachedTitle = title;
                }
                // The field starts at the enum default, so the first call flags the buttons only
                // when the current state differs from that default.
                if (m_cachedConnectionState != connectionState)
                {
                    result |= UpdateFlags.ActionButtons;
                    m_cachedConnectionState = connectionState;
                }

                #region Progress

                // The operation decides which tab later receives the state text, percent and time.
                if (m_cachedProgressData.Operation != formInterface.Progress.Operation)
                {
                    result |= UpdateFlags.ProgressOperation;
                    m_cachedProgressData.Operation = formInterface.Progress.Operation;
                }
                // A state change flags the state text and may also flag a whole input group when
                // the in-progress result flips.
                if (m_cachedProgressData.State != formInterface.Progress.State)
                {
                    result |= UpdateFlags.ProgressState;
                    m_cachedProgressData.State = formInterface.Progress.State;

                    // Lock counts as a write operation, so the write tab's inputs are disabled
                    // during both write and lock.
                    bool isWriteInProgress = formInterface.Progress.IsOperationInProgress(ProgressData.TypeOfOperation.WriteCard) ||
                                                formInterface.Progress.IsOperationInProgress(ProgressData.TypeOfOperation.LockCard);
                    // The in-progress flags are only recomputed when the state changes, not when
                    // only the operation changes. Either change leads to the whole write or read
                    // control group being redrawn.
                    if (m_cachedWriteInProgress != isWriteInProgress)
                    {
                        // WriteControls sets all four write bits, so the enable state, check state
                        // and path text are all refreshed together.
                        result |= UpdateFlags.WriteControls;
                        m_cachedWriteInProgress = isWriteInProgress;
                    }

                    // Only ReadCard counts as a read, so a lock never disables the read tab.
                    bool isReadInProgress = formInterface.Progress.IsOperationInProgress(ProgressData.TypeOfOperation.ReadCard);
                    if (m_cachedReadInProgress != isReadInProgress)
                    {
                        result |= UpdateFlags.ReadControls;
                        m_cachedReadInProgress = isReadInProgress;
                    }
                }
                // The percent and time are compared on every call, independent of state changes.
                if (m_cachedProgressData.Percent != m_formInterface.Progress.Percent)
                {
                    // Example: if only Percent moves from 10 to 20, the result is ProgressPercent
                    // alone (1 << 4, i.e. 16) and only the percent label and bar are redrawn.
                    result |= UpdateFlags.ProgressPercent;
                    m_cachedProgressData.Percent = m_formInterface.Progress.Percent;
                }
                // Time is a span compared by value; any change, however small, redraws the time
                // label.
                if (m_cachedProgressData.Time != m_formInterface.Progress.Time)
                {
                    result |= UpdateFlags.ProgressTime;
                    m_cachedProgressData.Time = m_formInterface.Progress.Time;
                }

                #endregion

                #region Specification

                // Each of the eight specification fields has its own bit. Ticking write flash from
                // false to true sets only WriteControls_Flash (1 << 8), so only that area's
                // controls are redrawn.
                if (m_cachedSpecification.WriteFlash != formInterface.Specification.WriteFlash)
                {
                    result |= UpdateFlags.WriteControls_Flash;
                    m_cachedSpecification.WriteFlash = formInterface.Specification.WriteFlash;
                }
                if (m_cachedSpecification.WriteExtEE != formInterface.Specification.WriteExtEE)
                {
                    result |= UpdateFlags.WriteControls_ExtEE;
                    m_cachedSpecification.WriteExtEE = formInterface.Specification.WriteExtEE;
                }
                // String != compares contents, so an equal path from another source raises no
                // flag.
                if (m_cachedSpecification.WriteFilePath_Flash != formInterface.Specification.WriteFilePath_Flash)
                {
                    result |= UpdateFlags.WriteControls_FilePathFlash;
                    m_cachedSpecification.WriteFilePath_Flash = formInterface.Specification.WriteFilePath_Flash;
                }
                if (m_cachedSpecification.WriteFilePath_ExtEE != formInterface.Specification.WriteFilePath_ExtEE)
                {
                    result |= UpdateFlags.WriteControls_FilePathExtEE;
                    m_cachedSpecification.WriteFilePath_ExtEE = formInterface.Specification.WriteFilePath_ExtEE;
                }

                if (m_cachedSpecification.ReadFlash != formInterface.Specification.ReadFlash)
                {
                    result |= UpdateFlags.ReadControls_Flash;
                    m_cachedSpecification.ReadFlash = formInterface.Specification.ReadFlash;
                }
                if (m_cachedSpecification.ReadExtEE != formInterface.Specification.ReadExtEE)
                {
                    result |= UpdateFlags.ReadControls_ExtEE;
                    m_cachedSpecification.ReadExtEE = formInterface.Specification.ReadExtEE;
                }
                if (m_cachedSpecification.ReadFilePath_Flash != formInterface.Specification.ReadFilePath_Flash)
                {
                    result |= UpdateFlags.ReadControls_FilePathFlash;
                    m_cachedSpecification.ReadFilePath_Flash = formInterface.Specification.ReadFilePath_Flash;
                }
                if (m_cachedSpecification.ReadFilePath_ExtEE != formInterface.Specification.ReadFilePath_ExtEE)
                {
                    result |= UpdateFlags.ReadControls_FilePathExtEE;
                    m_cachedSpecification.ReadFilePath_ExtEE = formInterface.Specification.ReadFilePath_ExtEE;
                }

                #endregion
            }

            // The returned flags describe only what changed since the previous call, unless
            // UpdateUI replaces them with All.
            return result;
        }

        /// <summary>
        /// Copies the cached title, including any asterisk, into the form caption.
        /// </summary>
        private void Update_Title(UpdateFlags updateFlags)
        {
            if ((updateFlags & UpdateFlags.Title) != UpdateFlags.None)
                this.Text = m_cachedTitle;
        }

        /// <summary>
        /// Runs only on a change of connection state; the three buttons are always enabled or
        /// disabled together.
        /// </summary>
        private void Update_ActionButtons(UpdateFlags updateFlags)
        {
            if ((updateFlags & UpdateFlags.ActionButtons) != UpdateFlags.None)
            {
                // Starts false so that any state not listed below keeps the buttons disabled.
                bool isEnabled = false;
                // Only Ready and UpgradeFirmware enable the actions. Every other connection state
                // disables write, lock and read.
                switch (m_cachedConnectionState)
                {
                    case TransportState.TypeOfConnectionState.Ready:
                    case TransportState.TypeOfConnectionState.UpgradeFirmware:
                        isEnabled = true;
                        break;
                    default:
                        isEnabled = false;
                        break;
                }
                // Write, lock and read follow the connection alone; an operation in progress does
                // not disable them here.
                butWrite.Enabled = isEnabled;
                butLock.Enabled = isEnabled;
                butRead.Enabled = isEnabled;
            }
        }

        /// <summary>
        /// The operation is handled first, so visibility and bar resets are in place before the
        /// percent sets a bar value.
        /// </summary>
        private void Update_Progress(UpdateFlags updateFlags)
        {
            Update_ProgressOperation(updateFlags);
            Update_ProgressState(updateFlags);
            Update_ProgressPercent(updateFlags);
            Update_ProgressTime(updateFlags);
        }

        /// <summary>
        /// Both tabs are processed on every call, so moving from a write to a read hides the write
        /// widgets and shows the read ones in one pass.
        /// </summary>
        private void Update_ProgressOperation(UpdateFlags updateFlags)
        {
            if ((updateFlags & UpdateFlags.ProgressOperation) != UpdateFlags.None)
            {
                // Lock counts as write here too, so a lock shows its progress on the write tab.
                bool showWriteProgress = (m_cachedProgressData.Operation == ProgressData.TypeOfOperation.WriteCard ||
                                            m_cachedProgressData.Operation == ProgressData.TypeOfOperation.LockCard);
                // The percent, time and state labels are hidden outside their operation; the bar
                // is disabled but stays visible.
                labelWriteProgressPercent.Visible = showWriteProgress;
                labelWriteProgressTime.Visible = showWriteProgress;
                labelWriteProgress.Visible = showWriteProgress;
                progbarWrite.Enabled = showWriteProgress;
                // Leaving a write or lock resets the bar, so a finished run does not stay half
                // full when the next one starts.
                if (!showWriteProgress) progbarWrite.Value = 0;

                // Any operation other than write, lock or read hides the progress widgets on both
                // tabs.
                bool showReadProgress = (m_cachedProgressData.Operation == ProgressData.TypeOfOperation.ReadCard);
                labelReadProgressPercent.Visible = showReadProgress;
                labelReadProgressTime.Visible = showReadProgress;
                labelReadProgress.Visible = showReadProgress;
                progbarRead.Enabled= showReadProgress;
                // The read bar is reset the same way when no read is running.
                if (!showReadProgress) progbarRead.Value = 0;
            }
        }

        /// <summary>
        /// Writes the state text to the label of the tab that owns the current operation.
        /// </summary>
        private void Update_ProgressState(UpdateFlags updateFlags)
        {
            if ((updateFlags & UpdateFlags.ProgressState) != UpdateFlags.None)
            {
                // The text comes from the cached copy, so no lock is needed here.
                string text = m_cachedProgressData.StateText;
                // The operation used here is the cached one, already updated in the same
                // CompareAndUpdateData call as the state.
                switch (m_cachedProgressData.Operation)
                {
                    case ProgressData.TypeOfOperation.WriteCard:
                    case ProgressData.TypeOfOperation.LockCard:
                        labelWriteProgress.Text = text;
                        break;
                    case ProgressData.TypeOfOperation.ReadCard:
                        labelReadProgress.Text = text;
                        break;
                    // Any other operation leaves both tabs' labels untouched.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the percent label and moves the bar of the tab that owns the current operation.
        /// </summary>
        private void Update_ProgressPercent(UpdateFlags updateFlags)
        {
            if ((updateFlags & UpdateFlags.ProgressPercent) != UpdateFlags.None)
            {
                // The percent is shown as given, for example 42 becomes "42 %". The bar takes the
                // integer part.
                string text = string.Format("{0} %", m_cachedProgressData.Percent);
                // With no matching operation the percent is cached but shown nowhere.
                switch (m_cachedProgressData.Operation)
                {
                    case ProgressData.TypeOfOperation.WriteCard:
                    case ProgressData.TypeOfOperation.LockCard:
                        labelWriteProgressPercent.Text = text;
                        // ProgressBar.Value throws if the value is outside Minimum..Maximum, which
                        // default to 0..100. The fraction is truncated, so 99.9 shows as 99.
                        progbarWrite.Value = (int)m_cachedProgressData.Percent;
                        break;
                    case ProgressData.TypeOfOperation.ReadCard:
                        labelReadProgressPercent.Text = text;
                        progbarRead.Value = (int)m_cachedProgressData.Percent;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the elapsed time label of the tab that owns the current operation.
        /// </summary>
        private void Update_ProgressTime(UpdateFlags updateFlags)
        {
            if ((updateFlags & UpdateFlags.ProgressTime) != UpdateFlags.None)
            {
                // The elapsed time is shown with one decimal, for example 12.34 s becomes "12.3".
                // The decimal separator follows the current culture.
                string text = string.Format(Resources.text_ProgressState_TimeFrmt, m_cachedProgressData.Time.TotalSeconds.ToString("0.0"));
                // The format string comes from resources and receives the seconds already rendered
                // as text.
                switch (m_cachedProgressData.Operation)
                {
                    case ProgressData.TypeOfOperation.WriteCard:
                    case ProgressData.TypeOfOperation.LockCard:
                        labelWriteProgressTime.Text = text;
                        break;
                    case ProgressData.TypeOfOperation.ReadCard:
                        labelReadProgressTime.Text = text;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The area bits set the checked and enabled states, while the path bits set only the box
        /// text; a progress change arrives as WriteControls and refreshes all four.
        /// </summary>
        private void Update_WriteControls(UpdateFlags updateFlags)
        {
            // Flash
            if ((updateFlags & UpdateFlags.WriteControls_Flash) != UpdateFlags.None)
            {
                // Setting Checked raises CheckedChanged, which writes the same value back into the
                // specification. This is harmless because the value is unchanged.
                checkBoxWriteFlash.Checked = m_cachedSpecification.WriteFlash;
                // The checkbox itself stays usable whenever no write or lock is running, whatever
                // its checked state.
                checkBoxWriteFlash.Enabled = !m_cachedWriteInProgress;
                // The path box and browse button are usable only when the area is selected and no
                // write or lock is running.
                textBoxWriteFlash.Enabled = m_cachedSpecification.WriteFlash && !m_cachedWriteInProgress;
                butBrowseWriteFlash.Enabled = m_cachedSpecification.WriteFlash && !m_cachedWriteInProgress;
            }

            // ExtEE
            if ((updateFlags & UpdateFlags.WriteControls_ExtEE) != UpdateFlags.None)
            {
                // The EE area follows the same rules as flash, using its own cached selection.
                checkBoxWriteExtEE.Checked = m_cachedSpecification.WriteExtEE;
                checkBoxWriteExtEE.Enabled = !m_cachedWriteInProgress;
                textBoxWriteExtEE.Enabled = m_cachedSpecification.WriteExtEE && !m_cachedWriteInProgress;
                butBrowseWriteExtEE.Enabled = m_cachedSpecification.WriteExtEE && !m_cachedWriteInProgress;
            }

            // FilePath Flash
            if ((updateFlags & UpdateFlags.WriteControls_FilePathFlash) != UpdateFlags.None)
            {
                // Setting Text raises TextChanged, which stores the same path back into the cache
                // and the interface.
                textBoxWriteFlash.Text = m_cachedSpecification.WriteFilePath_Flash;
            }

            // FilePath EE
            if ((updateFlags & UpdateFlags.WriteControls_FilePathExtEE) != UpdateFlags.None)
            {
                // Setting Text raises TextChanged, which stores the same path back, as in the
                // flash box.
                textBoxWriteExtEE.Text = m_cachedSpecification.WriteFilePath_ExtEE;
            }
        }

        /// <summary>
        /// Mirrors Update_WriteControls, gated by the read in-progress flag instead of the write
        /// one.
        /// </summary>
        private void Update_ReadControls(UpdateFlags updateFlags)
        {
            // Flash
            if ((updateFlags & UpdateFlags.ReadControls_Flash) != UpdateFlags.None)
            {
                // Setting Checked raises CheckedChanged, which stores the same value back into the
                // specification.
                checkBoxReadFlash.Checked = m_cachedSpecification.ReadFlash;
                // Only a running read disables the read checkboxes; a write or lock does not.
                checkBoxReadFlash.Enabled = !m_cachedReadInProgress;
                // The path box and browse button are usable only when the area is selected and no
                // read is running.
                textBoxReadFlash.Enabled = m_cachedSpecification.ReadFlash && !m_cachedReadInProgress;
                butBrowseReadFlash.Enabled = m_cachedSpecification.ReadFlash && !m_cachedReadInProgress;
            }

            // ExtEE
            if ((updateFlags & UpdateFlags.ReadControls_ExtEE) != UpdateFlags.None)
            {
                // The EE read area follows the same rules as the flash read area.
                checkBoxReadExtEE.Checked = m_cachedSpecification.ReadExtEE;
                checkBoxReadExtEE.Enabled = !m_cachedReadInProgress;
                textBoxReadExtEE.Enabled = m_cachedSpecification.ReadExtEE && !m_cachedReadInProgress;
                butBrowseReadExtEE.Enabled = m_cachedSpecification.ReadExtEE && !m_cachedReadInProgress;
            }

            // FilePath Flash
            if ((updateFlags & UpdateFlags.ReadControls_FilePathFlash) != UpdateFlags.None)
            {
                // Setting Text raises TextChanged, which stores the same path back into the cache
                // and the interface.
                textBoxReadFlash.Text = m_cachedSpecification.ReadFilePath_Flash;
            }

            // FilePath EE
            if ((updateFlags & UpdateFlags.ReadControls_FilePathExtEE) != UpdateFlags.None)
            {
                // The EE read path box behaves the same way as the flash read path box.
                textBoxReadExtEE.Text = m_cachedSpecification.ReadFilePath_ExtEE;
            }
        }

        #endregion

        #region Control - Event

        /// <summary>
        /// Writes to the interface without taking its lock. On the next UpdateUI,
        /// CompareAndUpdateData sees the new value against the cache, sets WriteControls_Flash, and
        /// the path box and browse button become enabled or disabled to match.
        /// </summary>
        private void checkboxWriteFlash_CheckedChanged(object sender, System.EventArgs e)
        {
            ((PICCardsFormInterface)m_formInterface).Specification.WriteFlash = checkBoxWriteFlash.Checked;
        }

        /// <summary>
        /// Same pattern for the EE write area: the next UpdateUI changes the enable state of the EE
        /// path controls.
        /// </summary>
        private void checkboxWriteExtEE_CheckedChanged(object sender, System.EventArgs e)
        {
            ((PICCardsFormInterface)m_formInterface).Specification.WriteExtEE = checkBoxWriteExtEE.Checked;
        }

        /// <summary>
        /// Same pattern for the flash read area, flagged as ReadControls_Flash.
        /// </summary>
        private void checkboxReadFlash_CheckedChanged(object sender, System.EventArgs e)
        {
            ((PICCardsFormInterface)m_formInterface).Specification.ReadFlash = checkBoxReadFlash.Checked;
        }

        /// <summary>
        /// Same pattern for the EE read area, flagged as ReadControls_ExtEE.
        /// </summary>
        private void checkboxReadExtEE_CheckedChanged(object sender, System.EventArgs e)
        {
            ((PICCardsFormInterface)m_formInterface).Specification.ReadExtEE = checkBoxReadExtEE.Checked;
        }

        /// <summary>
        /// Stores the chosen path only in the interface; the next UpdateUI flags
        /// WriteControls_FilePathFlash and copies it into the text box.
        /// </summary>
        private void BrowseWriteFile_Flash_Click(object sender, System.EventArgs e)
        {
            PICCardsFormInterface formInterface = (PICCardsFormInterface)m_formInterface;
            // The current stored path is passed in as the dialog's starting value; both write
            // handlers pass true as the first argument and both read handlers pass false.
            string filePath = SafeShowFileDialog(true, Resources.text_OpenFileDialog_TitleFlash, Resources.text_FileDialog_Filter_CardsFlashPIC, formInterface.Specification.WriteFilePath_Flash);
            // A null result leaves the stored path unchanged.
            if (filePath != null)
                formInterface.Specification.WriteFilePath_Flash = filePath;
        }

        /// <summary>
        /// Same flow as the flash browse, using the EE dialog title and filter.
        /// </summary>
        private void BrowseWriteFile_ExtEE_Click(object sender, System.EventArgs e)
        {
            PICCardsFormInterface formInterface = (PICCardsFormInterface)m_formInterface;
            // The EE write path is offered as the starting value.
            string filePath = SafeShowFileDialog(true, Resources.text_OpenFileDialog_TitleExtEE, Resources.text_FileDialog_Filter_CardsEE, formInterface.Specification.WriteFilePath_ExtEE);
            if (filePath != null)
                formInterface.Specification.WriteFilePath_ExtEE = filePath;
        }

        private void textBoxWriteFlash_TextChanged(object sender, System.EventArgs e)
        {
            // The cache is updated before the interface so that the next CompareAndUpdateData
            // finds no difference and does not write the same text back into the box while the
            // user is typing. Setting Text would raise TextChanged again.
            m_cachedSpecification.WriteFilePath_Flash = textBoxWriteFlash.Text;
            ((PICCardsFormInterface)m_formInterface).Specification.WriteFilePath_Flash = m_cachedSpecification.WriteFilePath_Flash;
        }

        private void textBoxWriteExtEE_TextChanged(object sender, System.EventArgs e)
        {
            // Updated before the interface for the same reason as the flash path box.
            m_cachedSpecification.WriteFilePath_ExtEE = textBoxWriteExtEE.Text;
            ((PICCardsFormInterface)m_formInterface).Specification.WriteFilePath_ExtEE = m_cachedSpecification.WriteFilePath_ExtEE;
        }

        /// <summary>
        /// Same flow as the write browse handlers, with false as the first argument.
        /// </summary>
        private void BrowseReadFile_Flash_Click(object sender, System.EventArgs e)
        {
            PICCardsFormInterface formInterface = (PICCardsFormInterface)m_formInterface;
            // Uses the flash filter and the stored read path, so the read and write paths are kept
            // apart.
            string filePath = SafeShowFileDialog(false, Resources.text_OpenFileDialog_TitleFlash, Resources.text_FileDialog_Filter_CardsFlashPIC, formInterface.Specification.ReadFilePath_Flash);
            if (filePath != null)
                formInterface.Specification.ReadFilePath_Flash = filePath;
        }

        /// <summary>
        /// EE counterpart of the flash read browse.
        /// </summary>
        private void BrowseReadFile_ExtEE_Click(object sender, System.EventArgs e)
        {
            PICCardsFormInterface formInterface = (PICCardsFormInterface)m_formInterface;
            // A null result keeps the stored read EE path.
            string filePath = SafeShowFileDialog(false, Resources.text_OpenFileDialog_TitleExtEE, Resources.text_FileDialog_Filter_CardsEE, formInterface.Specification.ReadFilePath_ExtEE);
            if (filePath != null)
                formInterface.Specification.ReadFilePath_ExtEE = filePath;
        }

        private void textBoxReadFlash_TextChanged(object sender, System.EventArgs e)
        {
            // Updated before the interface for the same reason as the write path boxes.
            m_cachedSpecification.ReadFilePath_Flash = textBoxReadFlash.Text;
            ((PICCardsFormInterface)m_formInterface).Specification.ReadFilePath_Flash = m_cachedSpecification.ReadFilePath_Flash;
        }

        private void textBoxReadExtEE_TextChanged(object sender, System.EventArgs e)
        {
            // Updated before the interface for the same reason as the write path boxes.
            m_cachedSpecification.ReadFilePath_ExtEE = textBoxReadExtEE.Text;
            ((PICCardsFormInterface)m_formInterface).Specification.ReadFilePath_ExtEE = m_cachedSpecification.ReadFilePath_ExtEE;
        }

        #endregion

        #region Control - Properties

        /// <summary>
        /// No Click handler for this button is wired in this class. The property lets the owner
        /// attach one.
        /// </summary>
        public System.Windows.Forms.Button WriteButton { [System.Diagnostics.DebuggerStepThrough] get { return this.butWrite; } }
        /// <summary>
        /// The lock action button; no Click handler is wired for it in this class.
        /// </summary>
        public System.Windows.Forms.Button LockButton { [System.Diagnostics.DebuggerStepThrough] get { return this.butLock; } }
        /// <summary>
        /// The read action button; like the other two, its enabled state is set only by
        /// Update_ActionButtons.
        /// </summary>
        public System.Windows.Forms.Button ReadButton { [System.Diagnostics.DebuggerStepThrough] get { return this.butRead; } }

        #endregion
    }
}
