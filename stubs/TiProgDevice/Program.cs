// TiProgDevice: a stand-in for the TiProg programmer device (its firmware and its bootloader), which
// is not here. It opens a pseudo-terminal, links its slave end at the path given on the command line
// and at the same path upper-cased (CommPortDescription upper-cases port names as Windows does), and
// answers there until it is killed:
//   mono TiProgDevice.exe <link path> [--firmware <major.minor.build>] [--card <DeviceIdAVR name>]
// Every request and what it changed is printed on
// stdout, one line each; the line "Listening on <link path> ..." says the device is ready.
//
// A message whose first byte is 0x01 is a control request, version 1 of the transport's AVRCommandFormatter
// (ControlDevice.cs). A message whose first byte is 0x00 is a bootloader frame as the bootloader engine's Serializer
// writes it (BootLoader.cs); so a frame must stay under 256 bytes. Other bytes are dropped.
//
// Firmware version rule: GetHeader answers the combined version (major<<24 | minor<<16 | build). It
// is the --firmware option's version until the bootloader's storage bytes 0..3 hold a value (not all
// 0xFF): from then on it is that little-endian uint32, i.e. an uploaded firmware puts its own combined
// version at storage address 0. The default, 0.9.4, is the version of the firmware file the app ships
// (stubs/FirmwareSigner), so the app finds the programmer Ready; an older one (e.g. --firmware 0.9.0)
// shows the upgrade path.
//
// Card in the slot: --card names the AVR chip that is really in the card slot (a DeviceIdAVR name,
// e.g. AT90S8515). AVR signature reads then answer that chip's signature whichever AVR device the
// app selected, as a card of the wrong type put in the slot does; without it, the selected device's
// own signature (the right card is in the slot).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Brivovo.TiProg.Transport.Control;
using Brivovo.TiProg.Transport.Interop;

namespace TiProgDevice
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1 || args.Length % 2 != 1)
			{
				Console.Error.WriteLine("usage: mono TiProgDevice.exe <link path> [--firmware <major.minor.build>] [--card <DeviceIdAVR name>]");
				return 2;
			}
			int version = (0 << 24) | (9 << 16) | 4;
			string card = null;
			for (int i = 1; i < args.Length; i += 2)
			{
				if (args[i] == "--card")
				{
					card = args[i + 1];
					continue;
				}
				if (args[i] != "--firmware")
				{
					Console.Error.WriteLine("unknown option {0}", args[i]);
					return 2;
				}
				string[] parts = args[i + 1].Split('.');
				version = (int.Parse(parts[0], CultureInfo.InvariantCulture) << 24)
					| (int.Parse(parts[1], CultureInfo.InvariantCulture) << 16)
					| int.Parse(parts[2], CultureInfo.InvariantCulture);
			}

			PtyStream port = PtyStream.Open();
			string link = args[0];
			Link(port.SlavePath, link);
			if (link.ToUpperInvariant() != link)
			{
				Link(port.SlavePath, link.ToUpperInvariant());
			}

			BootLoader bootLoader = new BootLoader();
			ControlDevice control = new ControlDevice(version, bootLoader, card);
			AVRCommandFormatter formatter = new AVRCommandFormatter(port, port);
			Log("Listening on {0} ({1}), firmware {2}{3}", link, port.SlavePath, new FirmwareVersion(version), card == null ? "" : ", card " + card);

			for (;;)
			{
				int first = port.PeekByte();
				if (first < 0)
				{
					return 0;
				}
				if (first == 0x00)
				{
					bootLoader.Answer(port);
				}
				else if (first == (int)AVRCommand.VersionOfFormat.Version1)
				{
					AVRCommand answer;
					try
					{
						answer = control.Answer(formatter.Deserialize());
					}
					catch (FormatException e)
					{
						Log("Bad request: {0}", e.Message);
						answer = ControlDevice.Error(AVRCommand.CmdId.None, ControlErrorException.ErrorCode.BadFormat);
					}
					formatter.Serialize(answer);
				}
				else
				{
					Log("Dropped byte 0x{0:X2}", port.ReadByte());
				}
			}
		}

		public static void Log(string format, params object[] args)
		{
			Console.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args));
			Console.Out.Flush();
		}

		/// <summary>
		/// Points a symbolic link at target, replacing an old link and making its folder.
		/// </summary>
		static void Link(string target, string link)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(link));
			Libc.unlink(link);
			if (Libc.symlink(target, link) != 0)
			{
				throw new IOException("symlink " + link + " failed, errno " + Marshal.GetLastWin32Error());
			}
		}
	}

	/// <summary>
	/// The master end of a pseudo-terminal as a blocking stream, with one byte of look-ahead. The
	/// slave end is kept open in raw mode, so reads block while no program has the port open.
	/// </summary>
	public sealed class PtyStream : Stream
	{
		private readonly int m_master;
		private int m_peeked = -1;

		public string SlavePath { get; private set; }

		private PtyStream(int master, string slavePath)
		{
			m_master = master;
			SlavePath = slavePath;
		}

		public static PtyStream Open()
		{
			const int O_RDWR = 0x2, O_NOCTTY = 0x100;
			int master = Libc.posix_openpt(O_RDWR | O_NOCTTY);
			if (master < 0 || Libc.grantpt(master) != 0 || Libc.unlockpt(master) != 0)
			{
				throw new IOException("posix_openpt failed, errno " + Marshal.GetLastWin32Error());
			}
			string slavePath = Marshal.PtrToStringAnsi(Libc.ptsname(master));
			int slave = Libc.open(slavePath, O_RDWR | O_NOCTTY);
			byte[] termios = new byte[256];
			if (slave < 0 || Libc.tcgetattr(slave, termios) != 0)
			{
				throw new IOException("open " + slavePath + " failed, errno " + Marshal.GetLastWin32Error());
			}
			Libc.cfmakeraw(termios);
			Libc.tcsetattr(slave, 0, termios);
			return new PtyStream(master, slavePath);
		}

		/// <summary>
		/// Waits for the next byte and returns it without taking it; -1 when the terminal is gone.
		/// </summary>
		public int PeekByte()
		{
			if (m_peeked < 0)
			{
				m_peeked = ReadByte();
			}
			return m_peeked;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			if (m_peeked >= 0)
			{
				buffer[offset] = (byte)m_peeked;
				m_peeked = -1;
				return 1;
			}
			byte[] bytes = new byte[count];
			int read;
			do
			{
				read = Libc.read(m_master, bytes, (IntPtr)count).ToInt32();
			}
			while (read < 0 && Marshal.GetLastWin32Error() == Libc.EINTR);
			if (read <= 0)
			{
				return 0;
			}
			Array.Copy(bytes, 0, buffer, offset, read);
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			byte[] rest = new byte[count];
			Array.Copy(buffer, offset, rest, 0, count);
			while (rest.Length > 0)
			{
				int written = Libc.write(m_master, rest, (IntPtr)rest.Length).ToInt32();
				if (written < 0 && Marshal.GetLastWin32Error() != Libc.EINTR)
				{
					throw new IOException("write failed, errno " + Marshal.GetLastWin32Error());
				}
				rest = rest.Skip(Math.Max(written, 0)).ToArray();
			}
		}

		public override void Flush()
		{
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}

	static class Libc
	{
		public const int EINTR = 4;

		[DllImport("libc", SetLastError = true)]
		public static extern int posix_openpt(int flags);

		[DllImport("libc", SetLastError = true)]
		public static extern int grantpt(int fd);

		[DllImport("libc", SetLastError = true)]
		public static extern int unlockpt(int fd);

		[DllImport("libc", SetLastError = true)]
		public static extern IntPtr ptsname(int fd);

		[DllImport("libc", SetLastError = true)]
		public static extern int open(string path, int flags);

		[DllImport("libc", SetLastError = true)]
		public static extern int tcgetattr(int fd, byte[] termios);

		[DllImport("libc")]
		public static extern void cfmakeraw(byte[] termios);

		[DllImport("libc", SetLastError = true)]
		public static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

		[DllImport("libc", SetLastError = true)]
		public static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

		[DllImport("libc", SetLastError = true)]
		public static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

		[DllImport("libc", SetLastError = true)]
		public static extern int symlink(string target, string link);

		[DllImport("libc", SetLastError = true)]
		public static extern int unlink(string path);
	}
}
