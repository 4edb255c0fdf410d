/*
 * Drives the running WinForms application through a shared AppFixture. Each test posts work to the
 * UI thread with OnUI, reaches private methods through AppFixture.Call, and polls the connection
 * state and status text with WaitFor until the background connection catches up. All tests share
 * one application and one device process, so several end by restoring the state later tests
 * expect, such as GoReady or English through the language menu. Expected texts come from the
 * application's own resources, so the assertions hold in whichever language the menus show.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using TiProgApp;
using Xunit;
using Key = TiProgApp.ModeSelector.ModeSelectorNodeKey;
using State = TiProgApp.TransportState.TypeOfConnectionState;

namespace TiProg.Tests
{
	/// <summary>
	/// Tests in the xUnit collection named App never run in parallel with each other, which matters
	/// because they all drive the one shared application.
	/// </summary>
	[Collection("App")]
	public class AppStartTests
	{
		/// <summary>
		/// Reads the resource strings from the assembly that holds MainFormInterface, so expected
		/// texts are the ones the UI itself shows for a culture.
		/// </summary>
		private static readonly ResourceManager Texts = new ResourceManager("TiProgApp.Properties.Resources", typeof(MainFormInterface).Assembly);
		private readonly AppFixture m_app;

		public AppStartTests(AppFixture app)
		{
			m_app = app;
		}

		/// <summary>
		/// Resource fallback applies, so a key with no entry for that culture comes from the
		/// neutral resources instead.
		/// </summary>
		public static string Text(string key, string language = "en")
		{
			return Texts.GetString(key, new CultureInfo(language));
		}

		[Fact]
		public void StartShowsModeTreeTabAreaMenuAndStatusBar()
		{
			m_app.OnUI(() =>
			{
				MainFormUI form = m_app.Form;
				Assert.True(form.TabControl.Visible);
				// The other tests address these items by index: 1 opens the language menu and 2
				// the settings menu.
				Assert.Equal(4, form.MenuControl.Items.Count);
				foreach (Key key in new[] { Key.Cards_AVR_AT90S8515_FunCard2, Key.Cards_PIC_PIC16F84A_GoldCard, Key.Transparent_FBUS,
					Key.Transparent_MBUS, Key.Transparent_SIM_HighReset, Key.Transparent_SIM_Frequency_3579 })
				{
					Assert.NotNull(form.ModeSelectorTreeControl.GetNodeFromKey(key));
				}
				// The TestFixture mode must not appear in the tree of a normal start.
				Assert.Null(form.ModeSelectorTreeControl.GetNodeFromKey(Key.TestFixture));
				Assert.True(form.ModeSelectorTreeControl.Visible);
				Assert.True(m_app.StatusPanel("m_connectionState").Visible);
			});
		}

		[Fact]
		public void PickingThePortGoesReadyAndTheToggleGoesOfflineAndBack()
		{
			// Forces the Offline state first through the private SwitchOnOffLine, so the port pick
			// below starts from a known state.
			m_app.OnUI(() => AppFixture.Call("SwitchOnOffLine", false, ""));
			AppFixture.WaitFor(() => m_app.State == State.Offline);
			m_app.PickPort(AppFixture.PortPath);
			AppFixture.WaitFor(() => m_app.State == State.Ready);
			// The status reads as the upper-cased port path, a colon and the localised OK text,
			// and the configuration also stores the name upper-cased.
			AppFixture.WaitFor(() => m_app.StatusText == AppFixture.PortPath.ToUpper() + ": " + Text("StatusText_ConnectionOK"));
			Assert.Equal(AppFixture.PortPath.ToUpper(), AppFixture.Config.COMPortName);

			// Settings > COM Port > Online/Offline
			m_app.ClickMenu(2, 0, 0);
			AppFixture.WaitFor(() => m_app.State == State.Offline);
			m_app.ClickMenu(2, 0, 0);
			AppFixture.WaitFor(() => m_app.State == State.Ready);
		}

		[Fact]
		public void StatusBarDoubleClickAndContextMenuToggleOnline()
		{
			m_app.GoReady();
			Control panel = m_app.OnUI(() => m_app.StatusPanel("m_connectionState"));
			// OnDoubleClick is protected on Control, so reflection is used to raise DoubleClick
			// the way a real double click would.
			MethodInfo onDoubleClick = typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic);
			m_app.OnUI(() => onDoubleClick.Invoke(panel, new object[] { EventArgs.Empty }));
			AppFixture.WaitFor(() => m_app.State == State.Offline);
			m_app.OnUI(() =>
			{
				// The menu is shown before its item is used; item 0 must offer going Online
				// because the state is Offline now.
				panel.ContextMenuStrip.Show(panel, 0, 0);
				ToolStripItem onOffLine = panel.ContextMenuStrip.Items[0];
				Assert.Equal(Text("Menu_Settings_COMPortOnline"), onOffLine.Text);
				onOffLine.PerformClick();
				panel.ContextMenuStrip.Close();
			});
			AppFixture.WaitFor(() => m_app.State == State.Ready);
		}

		[Fact]
		public void StoppedDeviceGivesNoResponseAndOldFirmwareGivesUpgrade()
		{
			m_app.GoReady();
			// SIGSTOP freezes the device process without closing its port, so the application
			// meets silence rather than a disconnect; the 30 s wait leaves room for its timeouts.
			Process.Start("kill", "-STOP " + m_app.Device.ProcessId).WaitForExit();
			try
			{
				AppFixture.WaitFor(() => m_app.State == State.NoResponse, 30000);
				AppFixture.WaitFor(() => m_app.StatusText.EndsWith(Text("StatusText_ConnectionNoResponse")));
			}
			finally
			{
				// SIGCONT sits in finally so that a failed wait never leaves the shared device
				// frozen for the tests that follow.
				Process.Start("kill", "-CONT " + m_app.Device.ProcessId).WaitForExit();
			}
			AppFixture.WaitFor(() => m_app.State == State.Ready, 30000);

			// A second device on a sibling port path reports firmware 0.9.0, which must lead to
			// UpgradeFirmware; disposing it and calling GoReady afterwards return to the main
			// device.
			using (DeviceStandIn oldDevice = new DeviceStandIn(AppFixture.PortPath + "0", "--firmware", "0.9.0"))
			{
				m_app.PickPort(oldDevice.LinkPath);
				AppFixture.WaitFor(() => m_app.State == State.UpgradeFirmware);
				AppFixture.WaitFor(() => m_app.StatusText == oldDevice.LinkPath.ToUpper() + ": " + Text("StatusText_ConnectionUpgradeFirmware"));
			}
			m_app.GoReady();
		}

		[Fact]
		public void LanguageMenuSwitchesMenuTreeAndStatusTexts()
		{
			foreach (string language in new[] { "ru", "en" })
			{
				// In the language submenu, index 1 picks Russian and index 0 English; ending on
				// English leaves the shared app as the other tests expect it.
				m_app.ClickMenu(1, 0, language == "ru" ? 1 : 0);
				m_app.OnUI(() =>
				{
					Assert.Equal(Text("Menu_File", language), m_app.Form.MenuControl.Items[0].Text);
					Assert.Equal(Text("ModeSelector_Transparent", language), m_app.Form.ModeSelectorTreeControl.GetNodeFromKey(Key.Transparent).Text);
				});
				// The expected caption depends on whether earlier tests left the port Ready or
				// Offline.
				string caption = m_app.State == State.Ready ? "StatusText_ConnectionOK" : "StatusText_ConnectionOffline";
				AppFixture.WaitFor(() => m_app.StatusText.EndsWith(Text(caption, language)));
			}
		}

		[Fact]
		public void ExitSavesPortLanguageAndSettingsForTheNextStart()
		{
			m_app.GoReady();
			// The starting values are kept so the checks can show that each menu click flipped its
			// setting.
			bool skip = AppFixture.Config.Programming_SkipInvalidBlocks, verify = AppFixture.Config.Programming_VerifyBlocks;
			m_app.ClickMenu(2, 1);
			m_app.ClickMenu(2, 2);
			m_app.ClickMenu(1, 0, 1);
			Assert.Equal(!skip, m_app.OnUI(() => m_app.Menu(2, 1).Checked));
			m_app.OnUI(m_app.CloseMenus);
			Assert.Equal(!skip, AppFixture.Config.Programming_SkipInvalidBlocks);
			Assert.Equal(!verify, AppFixture.Config.Programming_VerifyBlocks);

			// What Main does on exit, then at the next start
			AppFixture.Call("SaveApplicationConfig");
			m_app.OnUI(() =>
			{
				AppFixture.Call("PrepareApplicationConfig");
				AppFixture.Call("LoadApplicationConfig");
			});
			Assert.Equal(AppFixture.PortPath.ToUpper(), AppFixture.Config.COMPortName);
			Assert.Equal("ru", AppFixture.Config.Language);
			Assert.Equal(!skip, AppFixture.Config.Programming_SkipInvalidBlocks);
			Assert.Equal(!verify, AppFixture.Config.Programming_VerifyBlocks);
			// Back to English for the tests that follow.
			m_app.ClickMenu(1, 0, 0);
		}
	}
}
