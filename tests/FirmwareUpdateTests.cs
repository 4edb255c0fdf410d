using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Brivovo.TiProg.Transport.Control;
using TiProgApp;
using TiProgApp.ModeForms;
using TiProgApp.ModeForms.Cards;
using TiProgApp.ModeForms.Cards.AVR;
using Xunit;
using Key = TiProgApp.ModeSelector.ModeSelectorNodeKey;
using State = TiProgApp.TransportState.TypeOfConnectionState;

namespace TiProg.Tests
{
	// Help > Update firmware, the "upgrade required" prompt and the firmware file, on the running program.
	[Collection("App")]
	public class FirmwareUpdateTests
	{
		private readonly AppFixture m_app;

		public FirmwareUpdateTests(AppFixture app)
		{
			m_app = app;
		}

		private static string Text(string key)
		{
			return AppStartTests.Text(key);
		}

		private static T Field<T>(object owner, string name)
		{
			// Reads a private instance field by reflection; a field name that does not exist makes
			// GetField return null, and the call then fails with a NullReferenceException.
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		/// <summary>Next, then Start, on the wizard's one button, as the user clicks it.</summary>
		private void NextThenStart(UpdateWizard wizard)
		{
			// The first click is Next, which turns the same button into Start; the assertion
			// confirms that before the second click starts the upload.
			Button button = Field<Button>(wizard, "m_button");
			m_app.OnUI(() => button.PerformClick());
			Assert.Equal(Text("text_UpdateWizard_Start"), m_app.OnUI(() => button.Text));
			m_app.OnUI(() => button.PerformClick());
		}

		private string WaitForOutcome(UpdateWizard wizard)
		{
			Label status = Field<Label>(wizard, "m_statusLabel");
			string[] outcomes = { Text("text_UpdateWizard_StatusSuccess"), Text("text_UpdateWizard_StatusFailed"), Text("text_UpdateWizard_StatusAborted") };
			string text = null;
			// The lambda stores each status it reads in text, so the value returned is the one
			// that matched one of the three final outcomes.
			AppFixture.WaitFor(() => outcomes.Contains(text = m_app.OnUI(() => status.Text)), 30000);
			return text;
		}

		/// <summary>Closes the wizards left open once their upload has ended (a running one would ask first).</summary>
		private void CloseWizards()
		{
			foreach (UpdateWizard wizard in m_app.OnUI(() => Application.OpenForms.OfType<UpdateWizard>().ToArray()))
			{
				// The upload thread is null if Start was never clicked; otherwise joining it lets
				// Close go through without the running-upload question.
				Field<Thread>(wizard, "m_uploadThread")?.Join(30000);
				m_app.OnUI(() => wizard.Close());
			}
			AppFixture.WaitFor(() => m_app.OnUI(() => !Application.OpenForms.OfType<UpdateWizard>().Any()));
		}

		private DeviceStandIn OldDeviceInUpgradeState(string suffix)
		{
			// The suffix gives each test its own port path, so links left by another test cannot
			// clash; firmware 0.9.0 is older than the shipped 0.9.4, which puts the program into
			// UpgradeFirmware.
			DeviceStandIn oldDevice = new DeviceStandIn(AppFixture.PortPath + suffix, "--firmware", "0.9.0");
			m_app.PickPort(oldDevice.LinkPath);
			AppFixture.WaitFor(() => m_app.State == State.UpgradeFirmware);
			return oldDevice;
		}

		[Fact]
		public void HelpUpdateFirmwareUploadsAndTheAppIsReadyOnTheNewVersion()
		{
			try
			{
				using (DeviceStandIn oldDevice = OldDeviceInUpgradeState("1"))
				{
					// Help > Update firmware: ShowUpdateWizard's ShowDialog keeps the UI thread until the wizard closes.
					m_app.Form.BeginInvoke((Action)(() =>
					{
						// The menu is closed before the item is clicked, and this runs through
						// BeginInvoke because the wizard's ShowDialog blocks until the wizard
						// closes.
						ToolStripMenuItem update = m_app.Menu(3, 1);
						m_app.CloseMenus();
						update.PerformClick();
					}));
					UpdateWizard wizard = (UpdateWizard)m_app.WaitForForm(f => f is UpdateWizard);
					// The wizard text names the device's old version, then the shipped one.
					Assert.Equal(string.Format(Text("text_UpdateWizard_FirmwareUpgrade"), "0.9.0", "0.9.4"),
						m_app.OnUI(() => Field<Label>(wizard, "m_textLabel").Text));

					NextThenStart(wizard);
					Assert.Equal(Text("text_UpdateWizard_StatusSuccess"), WaitForOutcome(wizard));
					Assert.Equal(100, m_app.OnUI(() => Field<ProgressBar>(wizard, "m_progressBar").Value));

					// Back online on the same port, Ready on the uploaded firmware's version.
					AppFixture.WaitFor(() => m_app.State == State.Ready);
					Assert.Equal(oldDevice.LinkPath.ToUpper(), AppFixture.Transport.GetCachedCOMPortName());
					Assert.Equal("0.9.4", AppFixture.Transport.CachedFirmwareInfo.Version.ToString());
					// The old device must log exactly four applied data pages for the shipped
					// image.
					Assert.Equal(4, oldDevice.Log.Split('\n').Count(line => line.StartsWith("Bootloader: FlashPageData")));
				}
			}
			finally
			{
				CloseWizards();
				// Returns the shared program to Ready on the fixture's own device for the tests
				// that follow.
				m_app.GoReady();
			}
		}

		[Fact]
		public void CardWriteOnOldFirmwareOffersTheUpdateInsteadOfWriting()
		{
			try
			{
				using (OldDeviceInUpgradeState("2"))
				{
					m_app.OnUI(() => m_app.Main.ActivateModeBySelector(Key.Cards_AVR, Key.Cards_AVR_AT90S8515_FunCard2));
					ModeTabPage tab = m_app.OnUI(() => (ModeTabPage)m_app.Form.TabControl.SelectedTab);
					AVRCardsFormInterface card = (AVRCardsFormInterface)tab.FormInterface;
					Button write = ((AVRCardsFormUI)card.Form).WriteButton;

					// Cancel on the prompt: no write starts.
					m_app.Form.BeginInvoke((Action)(() => write.PerformClick()));
					Assert.Equal(Text("text_FirmwareUpgradeRequired"), m_app.AnswerMessageBox(DialogResult.Cancel));
					// An operation of None shows that cancelling the prompt started no write.
					Assert.Equal(ProgressData.TypeOfOperation.None, m_app.OnUI(() => card.Progress.Operation));

					// OK on the prompt opens the update wizard.
					m_app.Form.BeginInvoke((Action)(() => write.PerformClick()));
					m_app.AnswerMessageBox(DialogResult.OK);
					m_app.WaitForForm(f => f is UpdateWizard);
					CloseWizards();
					Assert.Equal(ProgressData.TypeOfOperation.None, m_app.OnUI(() => card.Progress.Operation));
					m_app.CloseTab(tab);
				}
			}
			finally
			{
				CloseWizards();
				m_app.GoReady();
			}
		}

		[Fact]
		public void CorruptedFrameIsRetriedThenTheWizardEndsInFailedAndTheAppGoesBackOnline()
		{
			// Unlike the other tests, this one uses the fixture's device, so log lines are counted
			// before and after rather than in absolute terms.
			m_app.GoReady();
			Func<string, int> lines = text => m_app.Device.Log.Split('\n').Count(line => line.Contains(text));
			int refusedBefore = lines("refused (BadCRC)"), appliedBefore = lines("FlashPageData");

			// The shipped firmware with its first frame's CRC broken, given to the wizard as ShowUpdateWizard does.
			IFirmware firmware = (IFirmware)AppFixture.Call("LoadFirmwareFile");
			MemoryStream stream = new MemoryStream();
			firmware.GetStream().CopyTo(stream);
			byte[] wire = stream.ToArray();
			// The first two bytes are read as a big-endian length N, and byte N+1 is inverted; for
			// N = 0x0105 that is byte 262, the last byte counted by the length.
			wire[1 + (wire[0] << 8 | wire[1])] ^= 0xFF;
			UpdateWizard wizard = m_app.OnUI(() =>
			{
				// The wizard is built directly and opened with Show rather than ShowDialog, so the
				// test thread keeps control of it.
				UpdateWizard w = new UpdateWizard(AppFixture.Transport.CachedFirmwareInfo, firmware.Version, new MemoryStream(wire),
					AppFixture.Transport.GetCachedCOMPortName());
				w.Show(m_app.Form);
				return w;
			});
			try
			{
				NextThenStart(wizard);
				Assert.Equal(Text("text_UpdateWizard_StatusFailed"), WaitForOutcome(wizard));
				Assert.Equal(Text("text_UpdateWizard_MsgUploadingFailure") + "\n\n" + string.Format(Text("text_UpdateWizard_MsgError"), "BadCRC"),
					m_app.AnswerMessageBox(DialogResult.OK));

				// Four more BadCRC refusals are expected, so the broken frame is retried before
				// the wizard gives up.
				Assert.True(m_app.Device.WaitForLog("refused (BadCRC)", refusedBefore + 4), m_app.Device.Log);
				AppFixture.WaitFor(() => m_app.State == State.Ready);
				// After going back to Ready, the count of applied pages is unchanged, so the
				// broken frame was never flashed.
				Assert.Equal(new[] { refusedBefore + 4, appliedBefore }, new[] { lines("refused (BadCRC)"), lines("FlashPageData") });
			}
			finally
			{
				CloseWizards();
			}
		}

		[Fact]
		public void FirmwareFileWithABrokenSignatureIsRefused()
		{
			string shipped = File.ReadAllText(Path.Combine(Application.StartupPath, "Firmware", "TiProgFirmware.xml"));
			// Adding 6, the length of "<body>", points at the first character of the body; adding
			// 12, the length of "</Signature>", makes the signature substring include its end tag.
			int body = shipped.IndexOf("<body>") + 6;
			string signature = shipped.Substring(shipped.IndexOf("<Signature"), shipped.IndexOf("</Signature>") + 12 - shipped.IndexOf("<Signature"));
			var cases = new[]
			{
				// One changed byte of the body, the signature missing, the signature twice.
				Tuple.Create(shipped.Substring(0, body) + (shipped[body] == '0' ? '1' : '0') + shipped.Substring(body + 1), "text_FirmwareNotValid"),
				Tuple.Create(shipped.Replace(signature, ""), "text_FirmwareNoSignature"),
				Tuple.Create(shipped.Replace(signature, signature + signature), "text_FirmwareMoreThenOneSignature"),
			};
			// A fresh GUID file name keeps runs from sharing the file, and the finally block
			// deletes it.
			string path = Path.Combine(Path.GetTempPath(), "tiprog-firmware-" + Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				foreach (var item in cases)
				{
					File.WriteAllText(path, item.Item1);
					// xUnit's Assert.Throws requires exactly Exception rather than a subtype, and
					// its message must be the localized text for that case.
					Assert.Equal(Text(item.Item2), Assert.Throws<Exception>(() => FirmwareUpdate.CreateFromXmlFile(path)).Message);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
