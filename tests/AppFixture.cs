using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Brivovo.HW.Shared.CommonLib;
using TiProgApp;
using TiProgApp.ModeForms;
using Xunit;

// The program's state is static: all tests run one after another, on one running program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TiProg.Tests
{
	/// <summary>
	/// Starts the program once, as its users do: Program.Main on a UI thread of its own, with the
	/// device stand-in on a /dev/ttyUSB port; tests drive it through its own menus and classes.
	/// </summary>
	public sealed class AppFixture : IDisposable
	{
		/// <summary>A port of this run's own, so that runs side by side don't meet.</summary>
		public static readonly string PortPath = "/dev/ttyUSB" + (100 + Process.GetCurrentProcess().Id % 9000);
		public static readonly Type ProgramType = typeof(MainFormInterface).Assembly.GetType("TiProgApp.Program");
		public readonly DeviceStandIn Device = new DeviceStandIn(PortPath);
		private readonly Thread m_uiThread;

		public AppFixture()
		{
			m_uiThread = new Thread(() => Call("Main", new object[] { new string[0] }));
			m_uiThread.SetApartmentState(ApartmentState.STA);
			m_uiThread.Start();
			WaitFor(() => Main != null && Main.Form.IsHandleCreated && Main.Form.Visible, 30000);
		}

		public MainFormInterface Main
		{
			get { return (MainFormInterface)Get("MainFormControl"); }
		}

		public MainFormUI Form
		{
			get { return (MainFormUI)Main.Form; }
		}

		public static object Get(string property)
		{
			return ProgramType.GetProperty(property, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
		}

		public static object Call(string method, params object[] args)
		{
			return ProgramType.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
		}

		public static AppConfigSection Config
		{
			get { return (AppConfigSection)Get("Config"); }
		}

		public TransportState.TypeOfConnectionState State
		{
			get { return Transport.GetCachedConnectionState(); }
		}

		public static TransportContainer Transport
		{
			get { return (TransportContainer)Get("TransportContainer"); }
		}

		/// <summary>Runs an action on the program's UI thread and returns its result.</summary>
		public T OnUI<T>(Func<T> func)
		{
			return (T)Form.Invoke(func);
		}

		public void OnUI(Action action)
		{
			Form.Invoke(action);
		}

		public static void WaitFor(Func<bool> condition, int milliseconds = 15000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
				Thread.Sleep(50);
			}
		}

		/// <summary>A top menu's item: File 0, View 1, Settings 2, Help 3; its drop-downs are opened
		/// on the way as the user opens them.</summary>
		public ToolStripMenuItem Menu(int top, params int[] path)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)Form.MenuControl.Items[top];
			foreach (int index in path)
			{
				item.ShowDropDown();
				item = (ToolStripMenuItem)item.DropDownItems[index];
			}
			return item;
		}

		/// <summary>Clicks a menu item (see Menu), then closes the menus.</summary>
		public void ClickMenu(int top, params int[] path)
		{
			OnUI(() =>
			{
				Menu(top, path).PerformClick();
				CloseMenus();
			});
		}

		public void CloseMenus()
		{
			foreach (ToolStripMenuItem top in Form.MenuControl.Items)
				foreach (ToolStripItem item in top.DropDownItems)
					(item as ToolStripMenuItem)?.HideDropDown();
			foreach (ToolStripMenuItem top in Form.MenuControl.Items)
				top.HideDropDown();
		}

		/// <summary>Settings > COM Port > the port's item, clicked as the user does.</summary>
		public void PickPort(string portPath)
		{
			OnUI(() =>
			{
				ToolStripMenuItem comPorts = Menu(2, 0);
				comPorts.ShowDropDown();
				ToolStripItem item = comPorts.DropDownItems.Cast<ToolStripItem>().First(i => i.Text.StartsWith(portPath.ToUpper() + ":"));
				item.PerformClick();
				CloseMenus();
			});
		}

		/// <summary>Online and Ready on the fixture's stand-in.</summary>
		public void GoReady()
		{
			if (State != TransportState.TypeOfConnectionState.Ready || Transport.GetCachedCOMPortName() != PortPath.ToUpper())
				PickPort(PortPath);
			WaitFor(() => State == TransportState.TypeOfConnectionState.Ready);
		}

		/// <summary>The first visible window that matches (a dialog or message box), once it is up.</summary>
		public Form WaitForForm(Func<Form, bool> match, int milliseconds = 15000)
		{
			Form found = null;
			WaitFor(() => (found = OnUI(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f)))) != null, milliseconds);
			return found;
		}

		/// <summary>Closes a mode's tab as its close button does.</summary>
		public void CloseTab(ModeTabPage page)
		{
			OnUI(() =>
			{
				page.Selected = true;
				typeof(MainFormUI).GetMethod("TabControl_ClosePressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, new object[] { null, EventArgs.Empty });
			});
		}

		static readonly Type MessageBoxForm = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm");

		/// <summary>The program's message box (Mono's MessageBoxForm), once it is on the screen.</summary>
		public Form WaitForMessageBox(int milliseconds = 15000)
		{
			return WaitForForm(f => f.GetType() == MessageBoxForm, milliseconds);
		}

		/// <summary>
		/// Waits for the program's message box, answers it as the user would, waits until it has
		/// closed and returns its text.
		/// </summary>
		public string AnswerMessageBox(DialogResult answer, int milliseconds = 15000)
		{
			Form box = WaitForMessageBox(milliseconds);
			string text = OnUI(() =>
			{
				box.DialogResult = answer;
				return (string)MessageBoxForm.GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
			});
			WaitFor(() => OnUI(() => !box.Visible));
			return text;
		}

		public string StatusText
		{
			get { return OnUI(() => StatusPanel("m_connectionState").Text); }
		}

		public Control StatusPanel(string field)
		{
			StatusBarUI statusBar = Main.StatusBarInterface.StatusBarControl;
			return (Control)typeof(StatusBarUI).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(statusBar);
		}

		public static byte[] Pattern(int length, int seed) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();

		/// <summary>The bytes of an Intel HEX file by address, read with the common library's reader.</summary>
		public static SortedDictionary<uint, byte> ReadHex(string path)
		{
			SortedDictionary<uint, byte> content = new SortedDictionary<uint, byte>();
			using (IntelHexReader reader = new IntelHexReader(File.OpenRead(path)))
			{
				uint extended = 0;
				for (IntelHexRecord record = reader.ReadRecord(); record.RecordType != IntelHexRecord.TypeOfRecord.EndOfFile; record = reader.ReadRecord())
				{
					if (record.RecordType == IntelHexRecord.TypeOfRecord.ExtendedLinearAddress)
					{
						extended = record.ExtendedAddress << 16;
					}
					else if (record.RecordType == IntelHexRecord.TypeOfRecord.DataRecord)
					{
						byte[] data = record.GetData();
						for (uint i = 0; i < data.Length; i++)
						{
							content.Add(extended + record.Address + i, data[i]);
						}
					}
				}
			}
			return content;
		}

		public void Dispose()
		{
			// Offline first: a state change posted to a closed window would fail on the ping thread.
			OnUI(() => Call("SwitchOnOffLine", false, ""));
			WaitFor(() => State == TransportState.TypeOfConnectionState.Offline);
			Thread.Sleep(500);
			OnUI(() => Main.Close());
			m_uiThread.Join(20000);
			Device.Dispose();
		}
	}

	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<AppFixture>
	{
	}
}
