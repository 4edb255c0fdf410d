using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Brivovo.HW.BootLoader.Engine;
using Brivovo.HW.BootLoader.Engine.Protocol;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Control;
using Brivovo.TiProg.Transport.Devices;
using Brivovo.TiProg.Transport.Interop;
using Xunit;
using Record = Brivovo.HW.BootLoader.Engine.Protocol.Record;

namespace TiProg.Tests
{
	// 004 through ControlUSART and 001 through Factory, against the programmer stand-in on a pty.
	public sealed class TransportTests : IDisposable
	{
		const long FrameSignature = 0x54695067;
		readonly string m_linkPath = "/tmp/tiprog-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "/ttyUSB0";
		readonly DeviceStandIn m_device;
		ControlUSART m_control;

		public TransportTests()
		{
			m_device = new DeviceStandIn(m_linkPath);
			m_control = new ControlUSART(m_linkPath, 115200);
		}

		public void Dispose()
		{
			if (m_control != null)
				m_control.Dispose();
			m_device.Dispose();
			Directory.Delete(Path.GetDirectoryName(m_linkPath), true);
		}

		static byte[] Pattern(int length, int seed) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();

		static ListOfMemoryBlocks Blocks(uint begin, uint words, byte[] data = null)
		{
			var block = new MemoryBlock(begin, words);
			block.AttachBuffer(data);
			return new ListOfMemoryBlocks { block };
		}

		byte[] Read(DeviceAlgorithms algorithms, MemoryType type, uint begin, uint words)
		{
			ListOfMemoryBlocks blocks = Blocks(begin, words);
			algorithms.Read(m_control, type, blocks);
			return blocks[0].GetBuffer();
		}

		byte[] WriteThenRead(DeviceAlgorithms algorithms, MemoryType type, uint begin, byte[] data)
		{
			uint words = (uint)data.Length / algorithms.Device.GetNativeWordSize(type);
			algorithms.Write(m_control, type, Blocks(begin, words, data));
			return Read(algorithms, type, begin, words);
		}

		[Fact]
		public void ReadFirmwareInfoGivesSerialVersionAndDateText()
		{
			FirmwareInfo info = m_control.ReadFirmwareInfo();
			Assert.Equal("0.9.4", info.Version.ToString());
			Assert.Equal(1, info.SerialNumber);
			Assert.Equal("20080601", info.Signature);
		}

		[Fact]
		public void AvrFlashAndEepromWriteThenReadBackOverSeveralPages()
		{
			DeviceAlgorithms avr = DeviceAlgorithms.Create(new DeviceAT90S8515());
			byte[] flash = Pattern(300, 1), eeprom = Pattern(100, 2);
			Assert.Equal(flash, WriteThenRead(avr, MemoryType.Flash, 0x40, flash));
			Assert.Equal(eeprom, WriteThenRead(avr, MemoryType.Eeprom, 5, eeprom));
			// Another device code has memories of its own, still erased.
			Assert.All(Read(DeviceAlgorithms.Create(new DeviceAT90S8535()), MemoryType.Flash, 0x40, 150), b => Assert.Equal(0xFF, b));
		}

		[Fact]
		public void PicWritesAndReadsBackAllFourMemories()
		{
			DeviceAlgorithms pic = DeviceAlgorithms.Create(new DevicePIC16F628());
			foreach (MemoryType type in new[] { MemoryType.Flash, MemoryType.Eeprom, MemoryType.Signature, MemoryType.FuseBits })
			{
				AddressRange range = pic.Device.GetAddressRange(type);
				uint wordSize = pic.Device.GetNativeWordSize(type);
				// Program, ID and configuration words are 14 bits wide: their high bytes hold 6 bits.
				byte[] data = Pattern((int)Math.Min(range.Count * wordSize, 200), (int)type).Select((b, i) => wordSize == 2 && i % 2 == 1 ? (byte)(b & 0x3F) : b).ToArray();
				Assert.Equal(data, WriteThenRead(pic, type, 0, data));
			}
		}

		[Fact]
		public void AvrSignatureReadPassesCheckSignature()
		{
			var device = new DeviceATmega163();
			byte[] signature = Read(DeviceAlgorithms.Create(device), MemoryType.Signature, 0, device.GetAddressRange(MemoryType.Signature).Count);
			Assert.Equal(device.GetSignature(), signature);
			Assert.True(device.CheckSignature(signature));
		}

		[Fact]
		public void AvrFullLockSendsTheCardsLockCommand()
		{
			DeviceAlgorithms.Create(new DeviceAT90S2343()).FullLock(m_control);
			Assert.True(m_device.WaitForLog("Lock AT90S2343: command 0x0000F9AC"), m_device.Log);
		}

		[Fact]
		public void FullEraseSetsFlashAndEepromBackTo0xFF()
		{
			DeviceAlgorithms avr = DeviceAlgorithms.Create(new DeviceAT90S2323());
			avr.Write(m_control, MemoryType.Flash, Blocks(0, 32, Pattern(64, 3)));
			avr.Write(m_control, MemoryType.Eeprom, Blocks(0, 16, Pattern(16, 4)));
			avr.FullErase(m_control);
			Assert.All(Read(avr, MemoryType.Flash, 0, 32).Concat(Read(avr, MemoryType.Eeprom, 0, 16)), b => Assert.Equal(0xFF, b));
		}

		[Fact]
		public void ExtEepromSignatureSetsThePageSizeAndWritesWholePages()
		{
			var device = new DeviceCardsExtEE_24C64();
			DeviceAlgorithms algorithms = DeviceAlgorithms.Create(device);
			Assert.True(device.CheckSignature(Read(algorithms, MemoryType.Signature, 0, 10)));
			Assert.Equal(32u, device.GetPageSizeInWords(MemoryType.Eeprom));

			// 40 bytes at 64 are sent as two whole 32-byte pages, the tail padded with zeros.
			algorithms.Write(m_control, MemoryType.Eeprom, Blocks(64, 40, Pattern(40, 5)));
			Assert.Equal(Pattern(40, 5).Concat(new byte[24]), Read(algorithms, MemoryType.Eeprom, 64, 64));
		}

		[Fact]
		public void TransparentModeClockAndModeAreKeptByTheDevice()
		{
			m_control.SetClock(AVRStatus.Clock.Frequency3579KHz);
			m_control.SetMode(AVRStatus.Mode.PIC);
			StatusInfo status = m_control.ReadStatus();
			Assert.Equal(new object[] { AVRStatus.Clock.Frequency3579KHz, AVRStatus.Mode.PIC }, new object[] { status.Clock, status.Mode });

			m_control.SetTransparentMode(AVRStatus.Mode.HighReset, AVRStatus.Clock.Frequency7159KHz);
			status = m_control.ReadStatus();
			Assert.Equal(new object[] { AVRStatus.Clock.Frequency7159KHz, AVRStatus.Mode.HighReset }, new object[] { status.Clock, status.Mode });
			Assert.True(m_device.WaitForLog("SetTransparentMode HighReset, clock Frequency7159KHz"), m_device.Log);
		}

		[Fact]
		public void UploadThenDownloadRoundTripsThroughTheBootloader()
		{
			var serializer = new Serializer(null, FrameSignature);
			byte[] image = Pattern(128, 6);
			BitConverter.GetBytes((1 << 24) | (2 << 16) | 5).CopyTo(image, 0);
			var firmware = new MemoryStream();
			for (int address = 0; address < image.Length; address += 64)
				serializer.Serialize(firmware, new Frame(FrameSignature, new Record[]
				{
					new FlashPageEraseRecord(address, 64), new FlashPageDataRecord(address, 64, image.Skip(address).Take(64).ToArray()),
					new FlashPageProgramRecord(address, 64), new EndOfFrameRecord(),
				}));
			m_control.Dispose();	// the port is freed first, as the update wizard goes offline
			m_control = null;

			using (IUploaderControl uploader = Factory.CreateUploader(m_linkPath, 115200))
				uploader.Upload(new MemoryStream(firmware.ToArray()));
			var storage = new MemoryStream();
			using (IDownloaderControl downloader = Factory.CreateDownloader(serializer, m_linkPath, 115200))
				downloader.Download(storage, 0, 0, image.Length, true);

			Assert.Equal(image, storage.ToArray());
			m_control = new ControlUSART(m_linkPath, 115200);
			Assert.Equal("1.2.5", m_control.ReadFirmwareInfo().Version.ToString());
		}

		[Fact]
		public void CorruptedFrameIsSentFourTimesThenFailsWithBadCRC()
		{
			var frame = new MemoryStream();
			new Serializer(null, FrameSignature).Serialize(frame, new Frame(FrameSignature, new Record[] { new EndOfFrameRecord() }));
			byte[] wire = frame.ToArray();
			wire[wire.Length - 1] ^= 0xFF;

			using (IUploaderControl uploader = Factory.CreateUploader(m_linkPath, 115200))
				Assert.Equal(LoaderException.ExceptionReason.BadCRC, Assert.Throws<LoaderException>(() => uploader.Upload(new MemoryStream(wire))).Reason);
			m_control.ReadFirmwareInfo();	// its log line comes after every frame's
			Assert.True(m_device.WaitForLog("GetHeader"), m_device.Log);
			Assert.Equal(4, m_device.Log.Split('\n').Count(line => line.Contains("refused (BadCRC)")));
		}

		[Fact]
		public void UnknownDeviceCodeIsRefusedWithBadDevice()
		{
			var error = Assert.Throws<ControlErrorException>(() => m_control.SelectDevice(new ProgramDevice(ProgramDevice.DeviceIdPIC.PIC16F84)));
			Assert.Equal(ControlErrorException.ErrorCode.BadDevice, error.Error);
		}

		[Fact]
		public void CancelEventStopsAWriteAtThePageBoundary()
		{
			int pages = 0;
			m_control.CancelEvent += (sender, e) => e.Cancel = ++pages > 1;
			var error = Assert.Throws<ControlException>(() =>
				DeviceAlgorithms.Create(new DeviceAT90S8515()).Write(m_control, MemoryType.Flash, Blocks(0, 64, Pattern(128, 7))));
			Assert.Equal(ControlException.ReasonType.Canceled, error.Reason);
			Assert.True(m_device.WaitForLog("CloseDevice"), m_device.Log);
			Assert.Single(m_device.Log.Split('\n').Where(line => line.StartsWith("WriteDevice")));
		}

		[Fact]
		public void StoppedDeviceGivesNoResponse()
		{
			m_control.BaseInStream.ReadTimeout = 500;
			Process.Start("kill", "-STOP " + m_device.ProcessId).WaitForExit();
			try
			{
				Assert.Equal(ControlException.ReasonType.NoResponse, Assert.Throws<ControlException>(() => m_control.ReadFirmwareInfo()).Reason);
			}
			finally
			{
				Process.Start("kill", "-CONT " + m_device.ProcessId).WaitForExit();
			}
		}
	}
}
