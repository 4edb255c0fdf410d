/*
 * A status bar control with three panels in this order: a stretching text panel, a fixed-width
 * 0–100 progress bar, and a connection-state panel. The connection image and text arrive through
 * property setters, and progress visibility and value are read from the shared StatusBarInterface.
 * Any thread may request a redraw through SafeUpdateUI, which moves the work to the UI thread when
 * needed. The connection panel's context menu is rebuilt each time it opens, from the cached
 * transport state and the port list. Its handlers either call Program.SwitchOnOffLine with a port
 * name or cancel the running operation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Crownwood.DotNetMagic.Controls;
using Brivovo.HW.Shared.CommonLib;
using TiProgApp.ModeForms;

namespace TiProgApp
{
    public class StatusBarUI : StatusBarControl
    {
        //
        //  Общие USER INTERFACE элементы
        //
        private StatusBarInterface m_statusInterface;
        /// <summary>
        /// Created once in the constructor so every BeginInvoke from a worker thread reuses the
        /// same delegate to UpdateUI.
        /// </summary>
        private DelegateOfUpdateUI m_delegateOfUpdateUI;
        private StatusPanel m_progressPanel;
        private StatusPanel m_connectionState;
        private ProgressBar m_progressBar;
        private delegate void DelegateOfUpdateUI();
        private Image m_connectionStateImage = null;
        public Image ConnectionStateImage
        {
            set {
                // Image does not overload equality, so this compares references; assigning the
                // same instance again triggers no redraw.
                if (m_connectionStateImage != value) {
                    m_connectionStateImage = value;
                    this.SafeUpdateUI();
                }
            }
        }

        private string m_connectionStateText = "";
        public string ConnectionStateText
        {
            set {
                // Strings compare by value, so setting identical text skips the redraw.
                if (m_connectionStateText != value) {
                    m_connectionStateText = value;
                    this.SafeUpdateUI();
                }
            }
        }
        //--------------------------------------------------------------------------------------
        // Иницализация внешнего вида и взаимодействия элементов строки состояния
        //
        public StatusBarUI(StatusBarInterface statusInterface)
        {
            this.m_statusInterface = statusInterface;
            this.m_delegateOfUpdateUI = new DelegateOfUpdateUI(this.UpdateUI);
            this.Height = this.Height + 2; /* подстраховка, GUI в Windows XP отображается не корректно без этого */
            
            StatusPanel statusText = new StatusPanel();
            statusText.AutoSizing = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            statusText.PanelBorder = Crownwood.DotNetMagic.Controls.PanelBorder.None;

            m_progressPanel = new StatusPanel();
            m_progressPanel.PanelBorder = Crownwood.DotNetMagic.Controls.PanelBorder.None;
            // AutoSizing is None, so the panel keeps this 205-pixel width instead of sizing to its
            // content.
            m_progressPanel.RequestedWidth = 205;
            m_progressPanel.AutoSizing = System.Windows.Forms.StatusBarPanelAutoSize.None;
            m_progressBar = new ProgressBar();
            m_progressBar.Minimum = 0;
            // Values from the interface must stay within 0 to 100, because ProgressBar.Value
            // throws for values outside Minimum..Maximum.
            m_progressBar.Maximum = 100;
            m_progressBar.Dock = DockStyle.Fill;
            m_progressPanel.Controls.Add(m_progressBar);
            
            m_connectionState = new StatusPanel();
            m_connectionState.PanelBorder = Crownwood.DotNetMagic.Controls.PanelBorder.None;
            m_connectionState.AutoSizing = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            // The menu starts empty; ConnectionStateMenu_Opening fills it every time it is shown.
            m_connectionState.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            m_connectionState.ContextMenuStrip.Opening += new CancelEventHandler(this.ConnectionStateMenu_Opening);
            // Double-clicking the panel runs the same handler as the on/off menu item.
            m_connectionState.DoubleClick += new EventHandler(this.ConnectionStateMenuOnOffLine_Click);
 
            // The order here sets the left-to-right layout: text, then progress, then connection
            // state.
            this.StatusPanels.AddRange(new StatusPanel[] { statusText, m_progressPanel, m_connectionState });
        }
        //--------------------------------------------------------------------------------------
        // Вызывает обновление данных статус-бара из любого потока.
        //
        public void SafeUpdateUI()
        {
            // On the UI thread the update runs at once; from another thread BeginInvoke queues it
            // and returns without waiting, so the caller is never blocked.
            if (!this.InvokeRequired) {
                this.UpdateUI();
            }
            else {
                this.BeginInvoke(this.m_delegateOfUpdateUI);
            }
        }
        //--------------------------------------------------------------------------------------
        // Обновление данных статус-бара
        //
        private void UpdateUI()
        {
            // Visibility and value are read under a lock on the shared interface object, so both
            // come from one consistent state for any writer that locks the same object.
            lock (m_statusInterface)
            {
                m_connectionState.Image = this.m_connectionStateImage;
                m_connectionState.Text = this.m_connectionStateText;
                
                if (m_progressPanel.Visible != m_statusInterface.ProgressPanel_Visible) {
                    m_progressPanel.Visible = m_statusInterface.ProgressPanel_Visible;
                }
                // The assignment is skipped when nothing changed, which avoids a needless repaint
                // on every call.
                if (m_progressBar.Value != m_statusInterface.ProgressPanel_Value) {
                    m_progressBar.Value = (int)m_statusInterface.ProgressPanel_Value;
                }
            }
        }
        //--------------------------------------------------------------------------------------
        // Обработки события меню статус строки -- перед тем как его отобразить
        //
        private void ConnectionStateMenu_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            // Clearing first keeps items from piling up, since this runs on every opening.
            menu.Items.Clear();
            e.Cancel = false;

            TransportState.TypeOfConnectionState currConSt = Program.TransportContainer.GetCachedConnectionState();
            // While an operation is in progress, the menu offers only Cancel and skips the port
            // list.
            if (currConSt == TransportState.TypeOfConnectionState.OperationInProgress) {
                ToolStripMenuItem cancelIt = new ToolStripMenuItem(Resources.text_CancelOperation, null, this.ConnectionStateMenuCancel_Click);
                menu.Items.Add(cancelIt);
                return;
            }

            string comPortName = Program.TransportContainer.GetCachedCOMPortName();


            ToolStripMenuItem onOffI = new ToolStripMenuItem();
            onOffI.Click += new EventHandler(this.ConnectionStateMenuOnOffLine_Click);
            // When offline, the item offers going online and is enabled only if a port name is
            // cached (an empty name disables it); when online, going offline is always allowed.
            if (currConSt == TransportState.TypeOfConnectionState.Offline) {
                onOffI.Checked = true;
                onOffI.Text = Resources.Menu_Settings_COMPortOnline;
                onOffI.Enabled = comPortName.Length > 0;
            }
            else {
                onOffI.Checked = false;
                onOffI.Text = Resources.Menu_Settings_COMPortOffline;
                onOffI.Enabled = true;
            }

            menu.Items.AddRange(new ToolStripItem[] {
                onOffI,
                new ToolStripSeparator()
            });

            SortedListOfPorts ports = Program.CommPortNames;
            foreach (IPortDescription port in ports)
            {
                ToolStripMenuItem portItem = new ToolStripMenuItem(port.NameForUI, null, this.ConnectionStateMenuCommPort_Click);
                portItem.Tag = port.ComPortName;
                // A port is checked only when the link is not offline and its name matches the
                // cached port, so nothing is ticked while offline.
                portItem.Checked = (currConSt != TransportState.TypeOfConnectionState.Offline && port.ComPortName == comPortName);
                portItem.Enabled = true;
                menu.Items.Add(portItem);
            }

            // With an empty port list, a disabled placeholder keeps the menu from showing only the
            // on/off item and a separator.
            if (ports.Count == 0) {
                ToolStripMenuItem noPortsItem = new ToolStripMenuItem(Resources.Menu_Settings_COMPortNotFound);
                noPortsItem.Enabled = false;
                menu.Items.Add(noPortsItem);
            }
        }
        //--------------------------------------------------------------------------------------
        // Обработчик пользовательских сообщений
        //
        void ConnectionStateMenuOnOffLine_Click(object sender, EventArgs e)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                TransportState.TypeOfConnectionState currConSt = Program.TransportContainer.GetCachedConnectionState();
                // Toggles the state: Offline requests online on the cached port, any other idle
                // state requests offline, and during an operation the operation is cancelled
                // instead.
                if (currConSt != TransportState.TypeOfConnectionState.OperationInProgress) {
                    string newPortName = Program.TransportContainer.GetCachedCOMPortName();
                    bool newOnOffLine = currConSt == TransportState.TypeOfConnectionState.Offline;
                    Program.SwitchOnOffLine(newOnOffLine, newPortName);
                }
                else {
                    Program.CancelCurrentOperation();
                }
            }
        }
        //--------------------------------------------------------------------------------------
        // Обработчик пользовательских сообщений
        //
        private void ConnectionStateMenuCommPort_Click(object sender, EventArgs e)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                ToolStripItem menuItem = (ToolStripItem)sender;
                // Tag holds the port name stored when the menu was built; choosing a port always
                // requests online on it, even if another port is connected.
                Program.SwitchOnOffLine(true, (string)menuItem.Tag);
            }
        }
        //--------------------------------------------------------------------------------------
        // Обработчик пользовательских сообщений
        //
        private void ConnectionStateMenuCancel_Click(object sender, EventArgs e)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                // Reached only from the Cancel item, which the menu shows only while an operation
                // is in progress.
                Program.CancelCurrentOperation();
            }
        }
    }
}
