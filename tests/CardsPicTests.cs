using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Brivovo.HW.Shared.CommonLib;
using TiProgApp;
using TiProgApp.ModeForms;
using TiProgApp.ModeForms.Cards;
using TiProgApp.ModeForms.Cards.PIC;
using Xunit;
using Key = TiProgApp.ModeSelector.ModeSelectorNodeKey;
using UIState = TiProgApp.ModeForms.Cards.ProgressData.TypeOfUIState;

namespace TiProg.Tests
{
	/// <summary>
	/// The PIC card modes (job 4) and the projects (job 5), on the running program and the device
	/// stand-in: a card mode opens as the tree's double-click opens it, its settings are what its
	/// check boxes and path boxes set, and its Write, Read and Lock buttons are clicked.
	/// </summary>
	[Collection("App")]
	public class CardsPicTests : IDisposable
	{
		private readonly AppFixture m_app;
		/// <summary>The texts of the prompts that Run answered.</summary>
		private readonly List<string> m_messages = new List<string>();
		private readonly List<ModeTabPage> m_opened = new List<ModeTabPage>();
		private readonly string m_folder = Path.Combine(Path.GetTempPath(), "tiprog-pic-" + Guid.NewGuid().ToString("N"));

		public CardsPicTests(AppFixture app)
		{
			m_app = app;
			Directory.CreateDirectory(m_folder);
		}

		public void Dispose()
		{
			m_app.OnUI(() =>
			{
				// Tabs left by a test are closed as by their close button, their changes discarded.
				foreach (ModeTabPage page in m_opened)
				{
					((CardsFormInterface)page.FormInterface).Specification.DataChanged = false;
				}
			});
			foreach (ModeTabPage page in m_opened)
			{
				m_app.CloseTab(page);
			}
			// A project's tab made its folder the current one.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			Directory.Delete(m_folder, true);
		}

		private static StringCollection RecentProjects
		{
			get { return (StringCollection)AppFixture.Get("RecentProjects"); }
		}

		/// <summary>Ready, with Settings > Verify checked.</summary>
		private void GoReadyWithVerify()
		{
			m_app.GoReady();
			if (!AppFixture.Config.Programming_VerifyBlocks)
			{
				m_app.ClickMenu(2, 2);
			}
		}

		/// <summary>
		/// Opens a PIC card mode as the tree's double-click does and sets what its check boxes and
		/// path boxes set.
		/// </summary>
		private PICCardsFormInterface Open(Key key, Action<CardsSpecificationData> settings)
		{
			return m_app.OnUI(() =>
			{
				m_app.Main.ActivateModeBySelector(Key.Cards_PIC, key);
				PICCardsFormInterface cards = (PICCardsFormInterface)Selected().FormInterface;
				settings(cards.Specification);
				return cards;
			});
		}

		/// <summary>How often the device stand-in has logged a text.</summary>
		private int Count(string text)
		{
			return m_app.Device.Log.Split(new[] { text }, StringSplitOptions.None).Length - 1;
		}

		/// <summary>The selected mode tab, closed at the end of the test.</summary>
		private ModeTabPage Selected()
		{
			ModeTabPage page = (ModeTabPage)m_app.Form.TabControl.SelectedTab;
			if (!m_opened.Contains(page))
			{
				m_opened.Add(page);
			}
			return page;
		}

		/// <summary>
		/// Clicks a button of the card form, answers the prompts it shows (if any) and waits until
		/// the operation stops.
		/// </summary>
		private UIState Run(PICCardsFormInterface cards, Func<PICCardsFormUI, Button> button, params DialogResult[] answers)
		{
			m_app.OnUI(() =>
			{
				// The button's page of the form is shown first, as the user clicks its tab.
				PICCardsFormUI form = (PICCardsFormUI)cards.Form;
				Crownwood.DotNetMagic.Controls.TabControl pages = (Crownwood.DotNetMagic.Controls.TabControl)typeof(PICCardsFormUI).GetField("tabControl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
				pages.SelectedIndex = button(form) == form.ReadButton ? 1 : 0;
				button(form).PerformClick();
			});
			foreach (DialogResult answer in answers)
			{
				m_messages.Add(m_app.AnswerMessageBox(answer));
			}
			try
			{
				AppFixture.WaitFor(() => cards.Progress.State >= UIState.Stopped && m_app.State == TransportState.TypeOfConnectionState.Ready, 60000);
			}
			catch (Exception)
			{
				Assert.Fail("no end; message: " + m_app.AnswerMessageBox(DialogResult.Cancel));
			}
			return cards.Progress.State;
		}

		/// <summary>
		/// A PIC hex file of all four memories, its records as a PIC assembler writes them: flash
		/// words (14 bits) at 0x0000, four ID words at 0x4000, the configuration word at 0x400E, data
		/// EEPROM bytes (the low byte of a word each) at 0x4200. Returns its bytes by address.
		/// </summary>
		private static Dictionary<uint, byte> PicHex(string path, ushort configuration)
		{
			Random random = new Random();
			Func<int, int, byte[]> words = (count, highBytes) => Enumerable.Range(0, count * 2).Select(i => (byte)random.Next(i % 2 == 0 ? 256 : highBytes)).ToArray();
			Tuple<uint, byte[]>[] records =
			{
				Tuple.Create(0x0000u, words(8, 0x40)), Tuple.Create(0x0010u, words(8, 0x40)), Tuple.Create(0x4000u, words(4, 0x40)),
				Tuple.Create(0x400Eu, new[] { (byte)configuration, (byte)(configuration >> 8) }),
				Tuple.Create(0x4200u, words(8, 1)), Tuple.Create(0x4210u, words(8, 1)),
			};
			File.WriteAllLines(path, records.Select(r => new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, r.Item1, r.Item2).ToString()).Concat(new[] { ":00000001FF" }));
			return records.SelectMany(r => r.Item2.Select((value, i) => Tuple.Create(r.Item1 + (uint)i, value))).ToDictionary(b => b.Item1, b => b.Item2);
		}

		[Theory]
		[InlineData(Key.Cards_PIC_PIC16F84A_GoldCard)]
		[InlineData(Key.Cards_PIC_PIC16F628_PicCard2)]
		[InlineData(Key.Cards_PIC_PIC16F877_SilverCard)]
		public void HexWriteWithVerifyThenReadBackAllFourMemoriesThenLockClearsCodeProtectBits(Key key)
		{
			GoReadyWithVerify();
			string written = Path.Combine(m_folder, "card.hex"), read = Path.Combine(m_folder, "read.hex");
			Dictionary<uint, byte> content = PicHex(written, 0x3FFF);
			PICCardsFormInterface cards = Open(key, s =>
			{
				s.WriteFlash = true;
				s.WriteFilePath_Flash = written;
				s.ReadFlash = true;
				s.ReadFilePath_Flash = read;
			});
			Assert.Equal(UIState.Stopped_WriteOK, Run(cards, f => f.WriteButton));
			Assert.Equal(100u, cards.Progress.Percent);
			Assert.Equal(UIState.Stopped_ReadOK, Run(cards, f => f.ReadButton));

			SortedDictionary<uint, byte> readBack = AppFixture.ReadHex(read);
			Assert.All(content, pair => Assert.Equal(pair.Value, readBack[pair.Key]));

			Assert.Equal(UIState.Stopped_LockOK, Run(cards, f => f.LockButton));
			Assert.Equal(UIState.Stopped_ReadOK, Run(cards, f => f.ReadButton));
			readBack = AppFixture.ReadHex(read);
			int locked = readBack[0x400E] | readBack[0x400F] << 8;
			Assert.NotEqual(0x3FFF, locked);
			Assert.Equal(locked, locked & 0x3FFF);
		}

		[Theory]
		[InlineData(Key.Cards_PIC_PIC16F84A_GoldCard, "PIC16F84A", "ExtEE_24C16")]
		[InlineData(Key.Cards_PIC_PIC16F628_PicCard2, "PIC16F628", "ExtEE_24C64")]
		[InlineData(Key.Cards_PIC_PIC16F877_GreenCard, "PIC16F877", "ExtEE_24C128")]
		[InlineData(Key.Cards_PIC_PIC16F877_GreenCard2, "PIC16F877", "ExtEE_24C256")]
		public void ExternalEepromWriteAndReadThroughTheLoader(Key key, string cpu, string eeprom)
		{
			GoReadyWithVerify();
			string written = Path.Combine(m_folder, "ee.bin"), read = Path.Combine(m_folder, "read.bin");
			byte[] content = new byte[200];
			new Random().NextBytes(content);
			File.WriteAllBytes(written, content);
			PICCardsFormInterface cards = Open(key, s =>
			{
				s.WriteExtEE = true;
				s.WriteFilePath_ExtEE = written;
				s.ReadExtEE = true;
				s.ReadFilePath_ExtEE = read;
			});
			int loaders = Count("WriteDevice " + cpu + " Flash 0x0 16 bytes");
			Assert.Equal(UIState.Stopped_WriteOK, Run(cards, f => f.WriteButton));
			Assert.True(m_app.Device.WaitForLog("WriteDevice " + cpu + " Flash 0x0 16 bytes", loaders + 1));
			Assert.True(m_app.Device.WaitForLog("WriteDevice " + eeprom + " Eeprom"));

			// Reading asks first: the loader erases the card's CPU.
			Assert.Equal(UIState.Stopped_ReadOK, Run(cards, f => f.ReadButton, DialogResult.OK));
			Assert.True(m_app.Device.WaitForLog("WriteDevice " + cpu + " Flash 0x0 16 bytes", loaders + 2));
			Assert.Equal(content, File.ReadAllBytes(read).Take(content.Length));
		}

		[Fact]
		public void ProjectSaveThenLoadAndRecentProjectsOpenItInItsCardMode()
		{
			string project = Path.Combine(m_folder, "silver.xml"), flash = Path.Combine(m_folder, "card.hex");
			PicHex(flash, 0x3FFF);
			PICCardsFormInterface cards = Open(Key.Cards_PIC_PIC16F877_SilverCard, s =>
			{
				s.WriteFlash = true;
				s.WriteFilePath_Flash = flash;
				s.ReadExtEE = true;
				s.ReadFilePath_ExtEE = Path.Combine(m_folder, "ee.bin");
				// What Save's dialog sets when the user picks the file (its only path to one).
				s.ProjectFilePath = project;
				s.OnceSaved = true;
			});
			m_app.ClickMenu(0, 1);    // File > Save
			Assert.False(cards.Specification.DataChanged);
			Assert.Equal(project, RecentProjects[0]);
			XmlDocument xml = new XmlDocument();
			xml.Load(project);
			Assert.Equal(((int)Key.Cards_PIC_PIC16F877_SilverCard).ToString(), xml.SelectSingleNode("TiProgProject[@version='1']/Mode/@key").Value);

			// As Main opens a project given on the command line, then File > Recent projects > 1
			m_app.OnUI(() => m_app.Main.LoadProject(project));
			PICCardsFormInterface loaded = (PICCardsFormInterface)m_app.OnUI(Selected).FormInterface;
			m_app.ClickMenu(0, 4, 0);
			PICCardsFormInterface recent = (PICCardsFormInterface)m_app.OnUI(Selected).FormInterface;
			Assert.NotSame(loaded, recent);
			foreach (PICCardsFormInterface opened in new[] { loaded, recent })
			{
				Assert.NotSame(cards, opened);
				Assert.Equal(Key.Cards_PIC_PIC16F877_SilverCard, opened.ModeKey);
				CardsSpecificationData specification = opened.Specification;
				Assert.Equal(new object[] { true, flash, false, "", false, "", true, Path.Combine(m_folder, "ee.bin"), project, true, false },
					new object[] { specification.WriteFlash, specification.WriteFilePath_Flash, specification.WriteExtEE, specification.WriteFilePath_ExtEE,
						specification.ReadFlash, specification.ReadFilePath_Flash, specification.ReadExtEE, specification.ReadFilePath_ExtEE,
						specification.ProjectFilePath, specification.OnceSaved, specification.DataChanged });
			}
			Assert.Equal(project, RecentProjects[0]);

			// A project that cannot be written is reported, and stays unsaved and out of the list.
			string unwritable = Path.Combine(m_folder, "missing", "silver.xml");
			m_app.OnUI(() =>
			{
				recent.Specification.ProjectFilePath = unwritable;
				recent.Specification.WriteFlash = false;
			});
			bool saved = true;
			m_app.Form.BeginInvoke((Action)(() => saved = recent.Save(false)));
			Assert.Contains(unwritable, m_app.AnswerMessageBox(DialogResult.OK));
			Assert.False(m_app.OnUI(() => saved));
			Assert.True(recent.Specification.DataChanged);
			Assert.Equal(project, RecentProjects[0]);
			m_app.OnUI(() => recent.Specification.ProjectFilePath = project);	// its tab makes the project's folder the current one
		}

		[Fact]
		public void InvalidProjectFilesGiveTheCantOpenProjectMessageAndOpenNothing()
		{
			string language = AppFixture.Config.Language;
			string invalid = AppStartTests.Text("text_InvalidProjectFile", language);
			string card = "<Mode key=\"" + (int)Key.Cards_PIC_PIC16F84A_GoldCard + "\"/><Specification/>";
			string transparent = "<Mode key=\"" + (int)Key.Transparent_FBUS + "\"/><Specification/>";
			foreach (string[] file in new[]
			{
				new[] { "<Other version=\"1\">" + card + "</Other>", invalid },
				new[] { "<TiProgProject version=\"2\">" + card + "</TiProgProject>", string.Format(AppStartTests.Text("text_UnknownVersionOfProjectFile", language), 2) },
				new[] { "<TiProgProject version=\"1\"><Specification/></TiProgProject>", invalid },
				new[] { "<TiProgProject version=\"1\">" + transparent + "</TiProgProject>", invalid },
			})
			{
				string project = Path.Combine(m_folder, "project.xml");
				File.WriteAllText(project, file[0]);
				ModeTabPage selected = m_app.OnUI(() => (ModeTabPage)m_app.Form.TabControl.SelectedTab);
				string recent = RecentProjects.Count > 0 ? RecentProjects[0] : null;

				m_app.Form.BeginInvoke((Action)(() => m_app.Main.LoadProject(project)));
				Assert.Equal(string.Format(AppStartTests.Text("text_CantOpenProject", language), project, file[1]), m_app.AnswerMessageBox(DialogResult.OK));
				Assert.Same(selected, m_app.OnUI(() => (ModeTabPage)m_app.Form.TabControl.SelectedTab));
				Assert.Equal(recent, RecentProjects.Count > 0 ? RecentProjects[0] : null);
			}
		}

		[Fact]
		public void PicHexOutsideTheCardsMemoriesFailsTheWrite()
		{
			m_app.GoReady();
			string written = Path.Combine(m_folder, "card.hex");
			PICCardsFormInterface cards = Open(Key.Cards_PIC_PIC16F84A_GoldCard, s =>
			{
				s.WriteFlash = true;
				s.WriteFilePath_Flash = written;
			});
			// 0x4010..0x41FF is no PIC memory: the file is refused before the card is touched.
			File.WriteAllLines(written, new[] { ":0241000000FFBE", ":00000001FF" });
			int erases = Count("EraseDevice");
			Assert.Equal(UIState.Stopped_WriteFailed, Run(cards, f => f.WriteButton, DialogResult.Cancel));
			Assert.Contains("Invalid HEX address (16640).", m_messages[0]);
			Assert.Equal(erases, Count("EraseDevice"));

			// Flash word 0x400 is beyond the PIC16F84A's 1K words.
			File.WriteAllLines(written, new[] { ":02080000FF3FB8", ":00000001FF" });
			Assert.Equal(UIState.Stopped_WriteFailed, Run(cards, f => f.WriteButton, DialogResult.Cancel));
			Assert.Contains("out of range", m_messages[1]);
			Assert.DoesNotContain("WriteDevice PIC16F84A Flash 0x400", m_app.Device.Log);
		}

		[Fact]
		public void FlashWordWiderThan14BitsFailsTheVerifyAndStopsTheWrite()
		{
			GoReadyWithVerify();
			string written = Path.Combine(m_folder, "card.hex");
			// Flash word 1 is 0xFFFF (as a file padded with 0xFF bytes has it): the PIC's 14-bit
			// program word reads it back as 0x3FFF. The data EEPROM bytes at 0x4200 come after.
			File.WriteAllLines(written, new[] { new byte[] { 0x00, 0x30, 0xFF, 0xFF }, new byte[] { 0x12, 0x00, 0x34, 0x00 } }
				.Select((data, i) => new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, i == 0 ? 0x0000u : 0x4200u, data).ToString()).Concat(new[] { ":00000001FF" }));
			PICCardsFormInterface cards = Open(Key.Cards_PIC_PIC16F84A_BlueCard, s =>
			{
				s.WriteFlash = true;
				s.WriteFilePath_Flash = written;
			});
			int verifyReads = Count("ReadDevice PIC16F84A Flash 0x0 4 bytes"), eepromWrites = Count("WriteDevice PIC16F84A Eeprom");
			Assert.Equal(UIState.Stopped_WriteFailed, Run(cards, f => f.WriteButton, DialogResult.Cancel));
			Assert.Equal(string.Format(AppStartTests.Text("text_CardOperation_MsgFailure", AppFixture.Config.Language),
				AppStartTests.Text("text_CardOperation_VerificationFailure", AppFixture.Config.Language)), m_messages[0]);
			Assert.True(m_app.Device.WaitForLog("ReadDevice PIC16F84A Flash 0x0 4 bytes", verifyReads + 1));
			Assert.Equal(eepromWrites, Count("WriteDevice PIC16F84A Eeprom"));
		}

		[Fact]
		public void RefusingTheCpuEraseCancelsTheExternalEepromRead()
		{
			m_app.GoReady();
			PICCardsFormInterface cards = Open(Key.Cards_PIC_PIC16F628_PicCard2, s =>
			{
				s.ReadExtEE = true;
				s.ReadFilePath_ExtEE = Path.Combine(m_folder, "read.bin");
			});
			int erases = Count("EraseDevice");
			Assert.Equal(UIState.Stopped_Canceled, Run(cards, f => f.ReadButton, DialogResult.Cancel));
			Assert.Equal(AppStartTests.Text("text_CardOperation_CpuEraseWarn", AppFixture.Config.Language), m_messages[0]);
			Assert.Equal(erases, Count("EraseDevice"));
			Assert.False(File.Exists(Path.Combine(m_folder, "read.bin")));
		}

		[Fact]
		public async Task ReadWithNoFlashPathAsksForTheFileAndClosingTheDialogCancels()
		{
			m_app.GoReady();
			// The Wafer Card's CPU has no device of its own.
			PICCardsFormInterface cards = Open(Key.Cards_PIC_PIC16F84_WaferCard, s =>
			{
				s.ReadFlash = true;
				s.ReadFilePath_Flash = "";
				s.ReadExtEE = false;
			});
			Task<UIState> run = Task.Run(() => Run(cards, f => f.ReadButton));
			string title = AppStartTests.Text("text_OpenFileDialog_TitleFlash", AppFixture.Config.Language);
			Form dialog = m_app.WaitForForm(f => f.Text == title);
			m_app.OnUI(() => dialog.DialogResult = DialogResult.Cancel);
			Assert.Equal(UIState.Stopped_Canceled, await run);
		}
	}
}
