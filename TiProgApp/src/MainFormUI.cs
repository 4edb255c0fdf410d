using System;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Forms;
using TiProgApp.ModeForms;

namespace TiProgApp
{
	/// <summary>
	/// The main window: the menu at the top, the mode tab area and the status bar; the mode
	/// selector tree is docked on the left by the docking manager of MainFormInterface.
	/// </summary>
	public class MainFormUI : DotNetMagicForm
	{
		private readonly MainFormInterface m_mainFormInterface;
		private readonly Crownwood.DotNetMagic.Controls.TabControl m_tabControl = new Crownwood.DotNetMagic.Controls.TabControl();
		private readonly TreeControl m_modeSelectorTreeControl = new TreeControl();
		private readonly MenuStrip m_menuControl = new MenuStrip();

		public MainFormUI(MainFormInterface mainFormInterface)
		{
			m_mainFormInterface = mainFormInterface;

			Style = Program.VisualStyle;
			Icon = Resources.Application;
			Text = Program.ProductName;
			Size = new System.Drawing.Size(900, 640);
			StartPosition = FormStartPosition.CenterScreen;

			m_tabControl.Dock = DockStyle.Fill;
			m_tabControl.ClosePressed += TabControl_ClosePressed;
			m_menuControl.Dock = DockStyle.Top;
			MainMenuStrip = m_menuControl;

			StatusBarUI statusBar = mainFormInterface.StatusBarInterface.StatusBarControl;
			statusBar.Dock = DockStyle.Bottom;

			Controls.Add(m_tabControl);
			Controls.Add(statusBar);
			Controls.Add(m_menuControl);

			FormClosing += mainFormInterface.OnMainFormClosing;
			FormClosed += mainFormInterface.OnMainFormClosed;
		}

		public Crownwood.DotNetMagic.Controls.TabControl TabControl
		{
			get { return m_tabControl; }
		}

		public TreeControl ModeSelectorTreeControl
		{
			get { return m_modeSelectorTreeControl; }
		}

		public MenuStrip MenuControl
		{
			get { return m_menuControl; }
		}

		private void TabControl_ClosePressed(object sender, EventArgs e)
		{
			ModeTabPage modeTabPage = m_tabControl.SelectedTab as ModeTabPage;
			if (modeTabPage != null)
			{
				m_mainFormInterface.DisactivateMode(modeTabPage);
			}
		}
	}
}
