using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brivovo.HW.Shared.CommonLib;
using TiProgApp;
using TiProgApp.ModeForms;
using TiProgApp.ModeForms.Cards;
using TiProgApp.ModeForms.Cards.AVR;
using Xunit;
using Key = TiProgApp.ModeSelector.ModeSelectorNodeKey;
using UIState = TiProgApp.ModeForms.Cards.ProgressData.TypeOfUIState;

namespace TiProg.Tests
{
	// The AVR card modes against the programmer stand-in: each card is opened from a project file
	// (File > Load) with its files set, and its Write, Read and Lock buttons are clicked on their tabs.
	// Every error of a card operation asks the user through a MessageBox (retry, skip, cancel, the
	// erase before an external read), answered here as the user would.
	[Collection("App")]
	public sealed class CardsAvrTests : IDisposable
	{
		/// <summary>A card of the tree: its CPU and external EEPROM as the stand-in logs them.</summary>
		public sealed class Card
		{
			public Key Key;
			public string Cpu, ExtEE;
			public int FlashBytes, EepromBytes, PageBytes;
			public uint LockCommand;
		}

		static readonly Card[] Cards =
		{
			new Card { Key = Key.Cards_AVR_ATmega163_ATMegaCard, Cpu = "ATmega163", FlashBytes = 16384, EepromBytes = 512, ExtEE = "ExtEE_24C256", PageBytes = 64, LockCommand = 0xFC00E0AC },
			new Card { Key = Key.Cards_AVR_AT90S2323_JupiterCard, Cpu = "AT90S2323", FlashBytes = 2048, EepromBytes = 128, ExtEE = "ExtEE_24C16", PageBytes = 16, LockCommand = 0xF9AC },
			new Card { Key = Key.Cards_AVR_AT90S2343_JupiterCard, Cpu = "AT90S2343", FlashBytes = 2048, EepromBytes = 128, ExtEE = "ExtEE_24C16", PageBytes = 16, LockCommand = 0xF9AC },
			new Card { Key = Key.Cards_AVR_AT90S8515_FunCard2, Cpu = "AT90S8515", FlashBytes = 8192, EepromBytes = 512, ExtEE = "ExtEE_24C64", PageBytes = 32, LockCommand = 0xE0AC },
			new Card { Key = Key.Cards_AVR_AT90S8515_FunCard3, Cpu = "AT90S8515", FlashBytes = 8192, EepromBytes = 512, ExtEE = "ExtEE_24C128", PageBytes = 64, LockCommand = 0xE0AC },
			new Card { Key = Key.Cards_AVR_AT90S8515_FunCard5, Cpu = "AT90S8515", FlashBytes = 8192, EepromBytes = 512, ExtEE = "ExtEE_24C512", PageBytes = 128, LockCommand = 0xE0AC },
			new Card { Key = Key.Cards_AVR_AT90S8515_FunCard6, Cpu = "AT90S8515", FlashBytes = 8192, EepromBytes = 512, ExtEE = "ExtEE_24C1024", PageBytes = 256, LockCommand = 0xE0AC },
			new Card { Key = Key.Cards_AVR_AT90S8535_JupiterCard2, Cpu = "AT90S8535", FlashBytes = 8192, EepromBytes = 512, ExtEE = "ExtEE_24C64", PageBytes = 32, LockCommand = 0xF9AC },
		};

		/// <summary>One card of each CPU, and one of each external EEPROM: the paths they take differ.</summary>
		static readonly Card[] OneCardPerCpu = Cards.GroupBy(c => c.Cpu).Select(g => g.First()).ToArray();
		static readonly Card[] OneCardPerExtEE = Cards.GroupBy(c => c.ExtEE).Select(g => g.First()).ToArray();

		private readonly AppFixture m_app;
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "tiprog-avr-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		private readonly string m_currentFolder = Directory.GetCurrentDirectory();
		private readonly bool m_verify, m_skip;
		private int m_logMark;
		/// <summary>The texts of the prompts that Run answered.</summary>
		private readonly List<string> m_messages = new List<string>();

		public CardsAvrTests(AppFixture app)
		{
			m_app = app;
			Directory.CreateDirectory(m_folder);
			m_verify = AppFixture.Config.Programming_VerifyBlocks;
			m_skip = AppFixture.Config.Programming_SkipInvalidBlocks;
			AppFixture.Config.Programming_VerifyBlocks = true;
			AppFixture.Config.Programming_SkipInvalidBlocks = false;
			m_app.GoReady();
		}

		public void Dispose()
		{
			AppFixture.Config.Programming_VerifyBlocks = m_verify;
			AppFixture.Config.Programming_SkipInvalidBlocks = m_skip;
			// A card's tab makes its project's folder the current one.
			Directory.SetCurrentDirectory(m_currentFolder);
			Directory.Delete(m_folder, true);
		}

		static string Text(string key) => AppStartTests.Text(key, AppFixture.Config.Language);

		static byte[] Erased(byte[] data, int length) => data.Concat(Enumerable.Repeat((byte)0xFF, length - data.Length)).ToArray();

		string Path_(string name) => Path.Combine(m_folder, name);

		/// <summary>Intel HEX of data at byte address 0 in 16-byte records, plus extra records.</summary>
		string HexFile(string name, byte[] data, params IntelHexRecord[] extra)
		{
			using (var writer = new IntelHexWriter(File.Create(Path_(name))))
			{
				for (uint offset = 0; offset < data.Length; offset += 16)
					writer.WriteRecord(new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, offset, data, offset, Math.Min(16u, (uint)data.Length - offset)));
				foreach (IntelHexRecord record in extra)
					writer.WriteRecord(record);
				writer.WriteRecord(new IntelHexRecord(IntelHexRecord.TypeOfRecord.EndOfFile, 0, null));
			}
			return Path_(name);
		}

		string BinFile(string name, byte[] data)
		{
			File.WriteAllBytes(Path_(name), data);
			return Path_(name);
		}

		/// <summary>The data of an Intel HEX file as one image from address 0.</summary>
		static byte[] ReadHex(string path)
		{
			SortedDictionary<uint, byte> bytes = AppFixture.ReadHex(path);
			Assert.Equal(Enumerable.Range(0, bytes.Count).Select(i => (uint)i), bytes.Keys);
			return bytes.Values.ToArray();
		}

		static string Section(string name, string path)
		{
			return string.Format("<{0} enabled=\"{1}\"><AbsFilePath>{2}</AbsFilePath><RelFilePath /></{0}>", name, path != null, path);
		}

		/// <summary>
		/// File > Load of a project of the card with these files to write and read (null: unticked);
		/// the card's tab opens.
		/// </summary>
		AVRCardsFormInterface OpenProject(Key key, string writeFlash = null, string writeIntEE = null, string writeExtEE = null,
			string readFlash = null, string readIntEE = null)
		{
			string project = Path_(key + ".xml");
			File.WriteAllText(project, "<TiProgProject version=\"1\"><Mode key=\"" + (int)key + "\">" + key + "</Mode><Specification>"
				+ "<Write>" + Section("Flash", writeFlash) + Section("ExtEE", writeExtEE) + Section("IntEE", writeIntEE) + "</Write>"
				+ "<Read>" + Section("Flash", readFlash) + Section("ExtEE", null) + Section("IntEE", readIntEE) + "</Read>"
				+ "</Specification></TiProgProject>");
			return m_app.OnUI(() =>
			{
				m_app.Main.LoadProject(project);
				return (AVRCardsFormInterface)((ModeTabPage)m_app.Form.TabControl.SelectedTab).FormInterface;
			});
		}

		/// <summary>Closes the card's tab as its close button does (no prompt: nothing runs, nothing changed).</summary>
		void Close(AVRCardsFormInterface card)
		{
			m_app.CloseTab((ModeTabPage)card.Form.Parent);
		}

		/// <summary>
		/// Picks the button's tab of the card form, clicks the button, answers the prompts it shows
		/// (their texts go to m_messages) and waits until the operation has ended; see WaitForEnd.
		/// </summary>
		UIState Run(AVRCardsFormInterface card, Func<AVRCardsFormUI, Button> button, params DialogResult[] answers)
		{
			Click(card, button);
			foreach (DialogResult answer in answers)
				m_messages.Add(m_app.AnswerMessageBox(answer));
			return WaitForEnd(card);
		}

		void Click(AVRCardsFormInterface card, Func<AVRCardsFormUI, Button> button)
		{
			m_logMark = m_app.Device.Log.Length;
			Button b = button((AVRCardsFormUI)card.Form);
			m_app.OnUI(() => ((Crownwood.DotNetMagic.Controls.TabPage)b.Parent).Selected = true);
			// The form follows the connection state a little later (e.g. just after a port change).
			AppFixture.WaitFor(() => m_app.OnUI(() => b.CanSelect), 5000);
			m_app.OnUI(() => b.PerformClick());
		}

		/// <summary>
		/// Waits until the operation has ended and the programmer is Ready again; what the stand-in
		/// logged meanwhile is in OperationLog.
		/// </summary>
		UIState WaitForEnd(AVRCardsFormInterface card)
		{
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (card.Progress.State < UIState.Stopped || m_app.State != TransportState.TypeOfConnectionState.Ready)
			{
				// A prompt the user would have to answer stops the operation: say which.
				Assert.True(watch.ElapsedMilliseconds < 30000, "no end in " + card.Progress.State + "; windows: "
					+ m_app.OnUI(() => string.Join(" | ", Application.OpenForms.Cast<Form>().Select(f => f.Text))));
				System.Threading.Thread.Sleep(20);
			}
			// The stand-in's log comes through a pipe, a little after its answers.
			for (int length = -1; length != m_app.Device.Log.Length; System.Threading.Thread.Sleep(100))
				length = m_app.Device.Log.Length;
			return card.Progress.State;
		}

		string OperationLog
		{
			get { return m_app.Device.Log.Substring(m_logMark); }
		}

		/// <summary>The stand-in's log lines of one request kind, e.g. "WriteDevice AT90S8515 Flash".</summary>
		string[] Requests(string prefix)
		{
			return OperationLog.Split('\n').Select(line => line.Trim()).Where(line => line == prefix || line.StartsWith(prefix + " "))
				.Select(line => line.Substring(prefix.Length).Trim()).ToArray();
		}

		[Fact]
		public void EachAvrCpuWritesFlashAndEepromWithVerifyThenReadsThemBackToHexAndBin()
		{
			for (int i = 0; i < OneCardPerCpu.Length; i++)
			{
				// Half the cards take .hex files in and give .bin out, the other half the other way.
				Card c = OneCardPerCpu[i];
				bool hexIn = i % 2 == 0;
				byte[] flash = AppFixture.Pattern(300, i), eeprom = AppFixture.Pattern(100, i + 50);
				AVRCardsFormInterface card = OpenProject(c.Key,
					writeFlash: hexIn ? HexFile("w-flash.hex", flash) : BinFile("w-flash.bin", flash),
					writeIntEE: hexIn ? HexFile("w-ee.hex", eeprom) : BinFile("w-ee.bin", eeprom),
					readFlash: Path_(hexIn ? "r-flash.bin" : "r-flash.hex"), readIntEE: Path_(hexIn ? "r-ee.bin" : "r-ee.hex"));

				Assert.Equal(UIState.Stopped_WriteOK, Run(card, f => f.WriteButton));
				// One erase, the signature checked before each memory, each memory read back after its write.
				Assert.Single(Requests("EraseDevice " + c.Cpu));
				Assert.Equal(6, Requests("ReadDevice " + c.Cpu + " Signature").Length);
				Assert.Equal(300, Requests("WriteDevice " + c.Cpu + " Flash").Sum(line => int.Parse(line.Split(' ')[1])));
				Assert.Equal(300, Requests("ReadDevice " + c.Cpu + " Flash").Sum(line => int.Parse(line.Split(' ')[1])));
				Assert.Equal(100, Requests("ReadDevice " + c.Cpu + " Eeprom").Sum(line => int.Parse(line.Split(' ')[1])));
				Assert.Equal(100u, card.Progress.Percent);
				Assert.Equal(100u, m_app.Main.StatusBarInterface.ProgressPanel_Value);

				var percents = new List<uint>();
				EventHandler change = (sender, e) =>
				{
					if (card.Progress.IsOperationInProgress(ProgressData.TypeOfOperation.ReadCard))
						lock (percents)
							percents.Add(card.Progress.Percent);
				};
				card.Progress.Change += change;
				Assert.Equal(UIState.Stopped_ReadOK, Run(card, f => f.ReadButton));
				card.Progress.Change -= change;
				Assert.Equal(Erased(flash, c.FlashBytes), hexIn ? File.ReadAllBytes(Path_("r-flash.bin")) : ReadHex(Path_("r-flash.hex")));
				Assert.Equal(Erased(eeprom, c.EepromBytes), hexIn ? File.ReadAllBytes(Path_("r-ee.bin")) : ReadHex(Path_("r-ee.hex")));
				// The percent climbs page by page to 100, and the time runs.
				lock (percents)
					Assert.True(percents.Distinct().Count() > 10 && percents.SequenceEqual(percents.OrderBy(p => p)) && percents.Last() == 100, string.Join(",", percents));
				Assert.True(card.Progress.Time > TimeSpan.Zero);

				// The next card's operation changes the connection state: this closed tab must not take it.
				Close(card);
			}
		}

		[Fact]
		public void EachExternalEepromOfTheAvrCardsIsWrittenThroughItsLoaderInWholePages()
		{
			for (int i = 0; i < OneCardPerExtEE.Length; i++)
			{
				Card c = OneCardPerExtEE[i];
				byte[] ext = AppFixture.Pattern(100, i);
				AVRCardsFormInterface card = OpenProject(c.Key, writeExtEE: i % 2 == 0 ? HexFile("w-ext.hex", ext) : BinFile("w-ext.bin", ext));
				Assert.Equal(UIState.Stopped_WriteOK, Run(card, f => f.WriteButton));

				// The loader (the signed file's 16 bytes) goes into the erased CPU and is verified...
				Assert.Single(Requests("EraseDevice " + c.Cpu));
				Assert.Equal(new[] { "Flash 0x0 16 bytes" }, Requests("WriteDevice " + c.Cpu));
				Assert.Equal(new[] { "0x0 16 bytes" }, Requests("ReadDevice " + c.Cpu + " Flash"));
				// ...then the EEPROM's control block gives its page size, and the data goes in whole
				// pages, each page in transfers of at most 64 bytes, and is read back the same way.
				Assert.Equal(new[] { "Signature 0x0 10 bytes" }, Requests("ReadDevice " + c.ExtEE).Take(1));
				int chunk = Math.Min(c.PageBytes, 64), pages = (ext.Length + c.PageBytes - 1) / c.PageBytes;
				string[] transfers = Enumerable.Range(0, pages * c.PageBytes / chunk).Select(n => string.Format("Eeprom 0x{0:X} {1} bytes", n * chunk, chunk)).ToArray();
				Assert.Equal(transfers, Requests("WriteDevice " + c.ExtEE));
				Assert.Equal(transfers, Requests("ReadDevice " + c.ExtEE).Skip(1));
				Close(card);
			}
		}

		[Fact]
		public void EachAvrCpuLockSendsItsLockCommandAfterTheSignatureCheck()
		{
			foreach (Card c in OneCardPerCpu)
			{
				AVRCardsFormInterface card = OpenProject(c.Key);
				Assert.Equal(UIState.Stopped_LockOK, Run(card, f => f.LockButton));
				Assert.Equal(3, Requests("ReadDevice " + c.Cpu + " Signature").Length);
				Assert.Equal(new[] { string.Format("{0}: command 0x{1:X8}", c.Cpu, c.LockCommand) }, Requests("Lock"));
				Assert.Equal(100u, card.Progress.Percent);
				Close(card);
			}
		}

		[Fact]
		public void SkipInvalidBlocksDropsRecordsOutsideTheFlashAndOverlappingOnesWithoutAsking()
		{
			AppFixture.Config.Programming_SkipInvalidBlocks = true;
			byte[] flash = AppFixture.Pattern(64, 1);
			// AT90S8515: 4 K words of flash, byte 0x2000 is past its end; byte 8 is already in the first record.
			AVRCardsFormInterface card = OpenProject(Key.Cards_AVR_AT90S8515_FunCard2, writeFlash: HexFile("w-flash.hex", flash,
				new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, 0x2000, AppFixture.Pattern(16, 2)),
				new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, 0x0008, AppFixture.Pattern(16, 3))), readFlash: Path_("r-flash.bin"));
			Assert.Equal(UIState.Stopped_WriteOK, Run(card, f => f.WriteButton));
			Assert.Equal(new[] { "Flash 0x0 64 bytes" }, Requests("WriteDevice AT90S8515"));
			Assert.Equal(UIState.Stopped_ReadOK, Run(card, f => f.ReadButton));
			Assert.Equal(Erased(flash, 8192), File.ReadAllBytes(Path_("r-flash.bin")));
			Close(card);
		}

		[Fact]
		public void VerifyOffWritesWithoutReadingBack()
		{
			AppFixture.Config.Programming_VerifyBlocks = false;
			AVRCardsFormInterface card = OpenProject(Key.Cards_AVR_AT90S2343_JupiterCard, writeFlash: BinFile("w-flash.bin", AppFixture.Pattern(100, 1)),
				writeIntEE: BinFile("w-ee.bin", AppFixture.Pattern(10, 2)), writeExtEE: BinFile("w-ext.bin", AppFixture.Pattern(20, 3)));
			Assert.Equal(UIState.Stopped_WriteOK, Run(card, f => f.WriteButton));
			Assert.Equal(new[] { "Flash 0x0 16 bytes", "Flash 0x0 64 bytes", "Flash 0x20 36 bytes", "Eeprom 0x0 10 bytes" }, Requests("WriteDevice AT90S2343"));
			Assert.Equal(new[] { "Eeprom 0x0 16 bytes", "Eeprom 0x10 16 bytes" }, Requests("WriteDevice ExtEE_24C16"));
			// Only the signatures are read: 3 bytes before each of the three CPU writes, the control block before the EEPROM's.
			Assert.Equal(9, Requests("ReadDevice AT90S2343").Count(line => line.StartsWith("Signature ")));
			Assert.Equal(9, Requests("ReadDevice AT90S2343").Length);
			Assert.Equal(new[] { "Signature 0x0 10 bytes" }, Requests("ReadDevice ExtEE_24C16"));
			Assert.Equal(100u, card.Progress.Percent);
			Close(card);
		}

		[Fact]
		public void WrongCardInTheSlotFailsTheSignatureCheckAndNothingIsWritten()
		{
			// An AT90S8515 card in the slot, written as a Jupiter card (AT90S2343).
			DeviceStandIn slot = new DeviceStandIn(AppFixture.PortPath + "3", "--card", "AT90S8515");
			try
			{
				m_app.PickPort(slot.LinkPath);
				AppFixture.WaitFor(() => m_app.State == TransportState.TypeOfConnectionState.Ready);
				AVRCardsFormInterface card = OpenProject(Key.Cards_AVR_AT90S2343_JupiterCard, writeFlash: BinFile("w-flash.bin", AppFixture.Pattern(100, 1)));
				// Retry reads the signature again; Cancel ends the write.
				Assert.Equal(UIState.Stopped_WriteFailed, Run(card, f => f.WriteButton, DialogResult.Retry, DialogResult.Cancel));
				string incorrect = string.Format(Text("text_CardOperation_MsgFailure"), Text("text_CardOperation_IncorrectCard"));
				Assert.Equal(new[] { incorrect, incorrect }, m_messages);
				Assert.True(slot.WaitForLog("ReadDevice AT90S2343 Signature", 6));
				Assert.DoesNotContain("WriteDevice", slot.Log);
				Close(card);
			}
			finally
			{
				m_app.GoReady();
				slot.Dispose();
			}
		}

		[Fact]
		public void SkipInvalidBlocksOffAsksAbortFailsTheWriteUntouchedIgnoreWritesTheRest()
		{
			// Byte 0x2000 is past the AT90S8515's 4 K words of flash.
			AVRCardsFormInterface card = OpenProject(Key.Cards_AVR_AT90S8515_FunCard2, writeFlash: HexFile("w-flash.hex", AppFixture.Pattern(64, 1),
				new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, 0x2000, AppFixture.Pattern(16, 2))));
			Assert.Equal(UIState.Stopped_WriteFailed, Run(card, f => f.WriteButton, DialogResult.Abort));
			Assert.Equal(string.Format(Text("text_ConfirmSkipInvalidBlocks"), Path_("w-flash.hex")), m_messages[0]);
			Assert.Empty(Requests("EraseDevice AT90S8515"));
			Assert.Empty(Requests("WriteDevice AT90S8515"));

			Assert.Equal(UIState.Stopped_WriteOK, Run(card, f => f.WriteButton, DialogResult.Ignore));
			Assert.Equal(m_messages[0], m_messages[1]);
			Assert.Equal(new[] { "Flash 0x0 64 bytes" }, Requests("WriteDevice AT90S8515"));
			Close(card);
		}

		[Fact]
		public void CancelFromTheStatusBarPausesTheWriteAsksThenStopsIt()
		{
			AVRCardsFormInterface card = OpenProject(Key.Cards_AVR_ATmega163_ATMegaCard, writeFlash: BinFile("w-flash.bin", AppFixture.Pattern(16384, 1)));
			Click(card, f => f.WriteButton);
			AppFixture.WaitFor(() => Requests("WriteDevice ATmega163 Flash").Length > 0);

			// The status bar's menu holds only Cancel while an operation runs.
			Control status = m_app.StatusPanel("m_connectionState");
			string[] items = null;
			m_app.Form.BeginInvoke((System.Action)(() =>
			{
				ContextMenuStrip menu = status.ContextMenuStrip;
				menu.Show(status, System.Drawing.Point.Empty);
				items = menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
				ToolStripItem cancel = menu.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == Text("text_CancelOperation"));
				menu.Close();
				cancel?.PerformClick();
			}));
			// While it asks, the write waits.
			m_app.WaitForMessageBox();
			System.Threading.Thread.Sleep(300);
			int length = m_app.Device.Log.Length;
			System.Threading.Thread.Sleep(500);
			Assert.Equal(length, m_app.Device.Log.Length);

			Assert.Equal(new[] { Text("text_CancelOperation") }, items);
			Assert.Equal(Text("text_ConfirmCancelOfOperation"), m_app.AnswerMessageBox(DialogResult.OK));
			Assert.Equal(UIState.Stopped_Canceled, WaitForEnd(card));
			Assert.InRange(Requests("WriteDevice ATmega163 Flash").Length, 1, 16384 / 64 - 1);
			Assert.Empty(Requests("ReadDevice ATmega163 Flash"));
			Close(card);
		}

		[Fact]
		public void NoResponseFromTheProgrammerAsksRetryCarriesOnCancelFailsTheWrite()
		{
			AVRCardsFormInterface card = OpenProject(Key.Cards_AVR_ATmega163_ATMegaCard, writeFlash: BinFile("w-flash.bin", AppFixture.Pattern(16384, 1)));
			string noResponse = string.Format(Text("text_CardOperation_MsgFailure"), Text("text_CardOperation_NoResponse"));
			foreach (DialogResult answer in new[] { DialogResult.Retry, DialogResult.Cancel })
			{
				Click(card, f => f.WriteButton);
				AppFixture.WaitFor(() => card.Progress.State == UIState.Running_Writing_Flash_User);
				// The programmer stops answering in the middle of the write.
				Signal("STOP");
				int closes;
				try
				{
					// The request in flight and the device's close each wait out the 5 s read timeout.
					m_app.WaitForMessageBox(30000);
					closes = m_app.Device.Log.Split(new[] { "CloseDevice" }, StringSplitOptions.None).Length - 1;
				}
				finally
				{
					Signal("CONT");
				}
				// Its late answers to both come in before the prompt is answered.
				Assert.True(m_app.Device.WaitForLog("CloseDevice", closes + 1));
				System.Threading.Thread.Sleep(300);
				Assert.Equal(noResponse, m_app.AnswerMessageBox(answer));
				Assert.Equal(answer == DialogResult.Retry ? UIState.Stopped_WriteOK : UIState.Stopped_WriteFailed, WaitForEnd(card));
			}
			Close(card);
		}

		/// <summary>Sends the device stand-in a signal (STOP pauses it, CONT resumes it).</summary>
		void Signal(string name)
		{
			using (var kill = System.Diagnostics.Process.Start("kill", "-" + name + " " + m_app.Device.ProcessId))
				kill.WaitForExit();
		}
	}
}
