using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using TiProgApp;
using TiProgApp.ModeForms;
using Xunit;
using Key = TiProgApp.ModeSelector.ModeSelectorNodeKey;
using State = TiProgApp.TransportState.TypeOfConnectionState;

namespace TiProg.Tests
{
	[Collection("App")]
	public class TranspFixtureAboutTests
	{
		private readonly AppFixture m_app;

		public TranspFixtureAboutTests(AppFixture app)
		{
			m_app = app;
		}

		private static void Raise(Control control, string method, EventArgs args)
		{
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
		}

		/// <summary>Opens the mode's tab as the tree's double click does; returns its form.</summary>
		private Form Open(Key key)
		{
			return m_app.OnUI(() =>
			{
				m_app.Main.ActivateModeBySelector(key, key);
				return ((ModeTabPage)m_app.Form.TabControl.SelectedTab).FormInterface.Form;
			});
		}

		/// <summary>Clicks the button once the form has enabled it (it follows the state a little later).</summary>
		private void Click(Form form, string button)
		{
			AppFixture.WaitFor(() => m_app.OnUI(() => form.Controls[button].Enabled));
			m_app.OnUI(() => ((Button)form.Controls[button]).PerformClick());
		}

		/// <summary>
		/// Waits until the program is Ready and the tab's buttons show it (Start on, Stop off), so that
		/// the ping thread has handed the change to the tab and the tab may be closed.
		/// </summary>
		private void WaitForReady(Form form)
		{
			AppFixture.WaitFor(() => m_app.State == State.Ready);
			AppFixture.WaitFor(() => m_app.OnUI(() => form.Controls["startButton"].Enabled && !form.Controls["stopButton"].Enabled));
		}

		[Fact]
		public void FbusAndMbusOpenTheirTabOnceStartPassesThroughOfflineAndStopGoesOnline()
		{
			m_app.GoReady();
			foreach (Key key in new[] { Key.Transparent_FBUS, Key.Transparent_MBUS })
			{
				Form form = Open(key);
				Assert.Same(form, Open(key));
				Assert.Equal(ModeSelector.ModeKeyToUIText(key), m_app.OnUI(() => m_app.Form.TabControl.SelectedTab.Title));

				// FBUS leaves the window as it is; MBUS is asked to minimize (the check box, kept in the config).
				bool minimize = key == Key.Transparent_MBUS;
				m_app.OnUI(() =>
				{
					CheckBox minimizeBox = (CheckBox)form.Controls["checkBoxMinimize"];
					if (minimizeBox.Checked != minimize)
						Raise(minimizeBox, "OnClick", EventArgs.Empty);
				});
				Assert.Equal(minimize, AppFixture.Config.TranspMode_MinimizeOnStart);

				// Under Xvfb no window manager iconifies the window and WindowState reads X's Normal
				// back; Mono keeps the state the program asked for in Form.window_state until then.
				FieldInfo asked = typeof(Form).GetField("window_state", BindingFlags.Instance | BindingFlags.NonPublic);
				AppFixture.WaitFor(() => m_app.OnUI(() => form.Controls["startButton"].Enabled));
				FormWindowState started = m_app.OnUI(() =>
				{
					((Button)form.Controls["startButton"]).PerformClick();
					return (FormWindowState)asked.GetValue(m_app.Form);
				});
				Assert.Equal(minimize ? FormWindowState.Minimized : FormWindowState.Normal, started);
				m_app.OnUI(() => m_app.Form.WindowState = FormWindowState.Normal);
				Assert.True(m_app.Device.WaitForLog("SetTransparentMode " + (minimize ? "MBUS" : "FBUS") + ", clock Frequency6000KHz"), m_app.Device.Log);
				AppFixture.WaitFor(() => m_app.State == State.Offline);
				AppFixture.WaitFor(() => m_app.OnUI(() => !form.Controls["startButton"].Enabled && form.Controls["stopButton"].Enabled));

				Click(form, "stopButton");
				WaitForReady(form);
				// A closed tab stops following the connection state, which the MBUS round changes.
				m_app.CloseTab((ModeTabPage)form.Parent);
			}
		}

		[Fact]
		public void StartOnAStoppedDeviceSaysSoAndStaysOnline()
		{
			m_app.GoReady();
			Form form = Open(Key.Transparent_FBUS);
			AppFixture.WaitFor(() => m_app.OnUI(() => form.Controls["startButton"].Enabled));
			const string start = "SetTransparentMode FBUS, clock Frequency6000KHz";
			int starts = m_app.Device.Log.Split(new[] { start }, StringSplitOptions.None).Length - 1;
			Process.Start("kill", "-STOP " + m_app.Device.ProcessId).WaitForExit();
			try
			{
				m_app.Form.BeginInvoke((Action)(() => ((Button)form.Controls["startButton"]).PerformClick()));
				Assert.Equal(AppStartTests.Text("text_CardOperation_NoResponse", AppFixture.Config.Language), m_app.AnswerMessageBox(DialogResult.OK, 60000));
				Assert.NotEqual(State.Offline, m_app.State);
			}
			finally
			{
				Process.Start("kill", "-CONT " + m_app.Device.ProcessId).WaitForExit();
			}
			// A ping that was waiting reads the held answer to Start as unexpected, and Error stays until
			// a new command: once the stand-in has answered, the user goes offline and picks the port again.
			Assert.True(m_app.Device.WaitForLog(start, starts + 1), m_app.Device.Log);
			m_app.OnUI(() => AppFixture.Call("SwitchOnOffLine", false, ""));
			AppFixture.WaitFor(() => m_app.State == State.Offline);
			m_app.GoReady();
			WaitForReady(form);
			m_app.CloseTab((ModeTabPage)form.Parent);
		}

		[Fact]
		public void SimStartSendsTheResetAndClockPickedInTheTreeWhichTheConfigKeeps()
		{
			m_app.GoReady();
			Form form = Open(Key.Transparent_SIM);
			m_app.OnUI(() => ((CheckBox)form.Controls["checkBoxMinimize"]).Checked = false);
			TreeControl tree = m_app.Form.ModeSelectorTreeControl;
			foreach (var pick in new[] { new { HighReset = true, Frequency = Key.Transparent_SIM_Frequency_12000, Clock = 4, Expected = "HighReset, clock Frequency12000KHz" },
				new { HighReset = false, Frequency = Key.Transparent_SIM_Frequency_3579, Clock = 1, Expected = "LowReset, clock Frequency3579KHz" } })
			{
				// As a click in the tree does: the high-reset box toggles, the frequency radio is picked.
				m_app.OnUI(() =>
				{
					Node highReset = tree.GetNodeFromKey(Key.Transparent_SIM_HighReset);
					if (highReset.Checked != pick.HighReset)
						highReset.Checked = !highReset.Checked;
					tree.GetNodeFromKey(pick.Frequency).Checked = true;
				});
				Assert.Equal(pick.HighReset, AppFixture.Config.TranspMode_SIM_HighReset);
				Assert.Equal(pick.Clock, AppFixture.Config.TranspMode_SIM_Clock);

				Click(form, "startButton");
				Assert.True(m_app.Device.WaitForLog("SetTransparentMode " + pick.Expected), m_app.Device.Log);
				AppFixture.WaitFor(() => m_app.State == State.Offline);
				Click(form, "stopButton");
				WaitForReady(form);
			}
			m_app.CloseTab((ModeTabPage)form.Parent);
		}

		[Fact]
		public void FixtureTabListsItsPortsAndStartRunsInProgressWithCancelAskingFirst()
		{
			m_app.GoReady();
			Form form = Open(Key.TestFixture);
			Assert.Equal(((SortedListOfPorts)AppFixture.Get("TestFixtureCommPortNames")).Select(p => p.SerialNumber),
				m_app.OnUI(() => ((ComboBox)form.Controls["cbox_TestFixture"]).Items.Cast<string>().ToArray()));

			Click(form, "btn_Start");
			AppFixture.WaitFor(() => m_app.State == State.OperationInProgress);
			AppFixture.WaitFor(() => m_app.StatusText.EndsWith(AppStartTests.Text("StatusText_ConnectionOperationInProgress")));
			AppFixture.WaitFor(() => m_app.OnUI(() => m_app.StatusPanel("m_progressPanel").Visible));

			// A double click on the status bar cancels: the operation pauses and asks first; refused, it carries on.
			Control status = m_app.OnUI(() => m_app.StatusPanel("m_connectionState"));
			m_app.Form.BeginInvoke((Action)(() => Raise(status, "OnDoubleClick", EventArgs.Empty)));
			m_app.AnswerMessageBox(DialogResult.Cancel);
			Assert.Equal(State.OperationInProgress, m_app.State);
			AppFixture.WaitFor(() => m_app.State == State.Ready, 20000);
			m_app.CloseTab((ModeTabPage)form.Parent);
		}

		[Fact]
		public void AboutShowsSoftwareAndFirmwareAndCopyInfoPutsTheReportOnTheClipboard()
		{
			foreach (bool online in new[] { true, false })
			{
				if (online)
					m_app.GoReady();
				else
				{
					m_app.OnUI(() => AppFixture.Call("SwitchOnOffLine", false, ""));
					AppFixture.WaitFor(() => m_app.State == State.Offline);
				}
				m_app.Form.BeginInvoke((Action)(() => m_app.ClickMenu(3, 0)));
				Form about = m_app.WaitForForm(f => f is AboutForm);
				Func<string, Control> field = name => about.Controls.Find(name, true).Single();
				string notAvailable = AppStartTests.Text("text_AboutForm_NotAvailable");
				m_app.OnUI(() =>
				{
					Assert.NotNull(((PictureBox)field("m_logo")).Image);
					Assert.Equal(online ? "20080601" : notAvailable, field("firmwareSignature").Text);
					Assert.Equal(online ? "0.9.4" : notAvailable, field("firmwareVersion").Text);
					Assert.Equal(online ? "1" : notAvailable, field("firmwareSerial").Text);
				});
				if (online)
				{
					// Copy info, then its message box ("copied") is closed as the user does.
					about.BeginInvoke((Action)(() => ((Button)field("btnCopyInfo")).PerformClick()));
					m_app.AnswerMessageBox(DialogResult.OK);
					string report = m_app.OnUI(() => Clipboard.GetText());
					Assert.Contains("Firmware version:\t0.9.4", report);
					Assert.Contains("Firmware serial #:\t1", report);
				}
				m_app.OnUI(() => ((Button)field("btnOK")).PerformClick());
				AppFixture.WaitFor(() => !m_app.OnUI(() => about.Visible));
			}
			m_app.GoReady();
		}
	}
}
