using System;
using System.IO;
using System.Linq;
using Brivovo.HW.BootLoader.Engine;
using Brivovo.HW.BootLoader.Engine.Protocol;
using Brivovo.TiProg.Transport.Control;
using Brivovo.TiProg.Transport.Interop;
using Xunit;
using Record = Brivovo.HW.BootLoader.Engine.Protocol.Record;

namespace TiProg.Tests
{
	// The transport through ControlUSART and the bootloader engine through Factory, against the programmer stand-in on a pty.
	public sealed class TransportTests : IDisposable
	{
		const long FrameSignature = 0x54695067;
		/// <summary>
		/// A random folder keeps the pty links of parallel or leftover runs apart.
		/// </summary>
		readonly string m_linkPath = "/tmp/tiprog-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "/ttyUSB0";
		readonly DeviceStandIn m_device;
		ControlUSART m_control;

		public TransportTests()
		{
			// The device is started first, because its constructor waits until the link exists,
			// and only then does ControlUSART open the link.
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

		[Fact]
		public void UploadThenDownloadRoundTripsThroughTheBootloader()
		{
			var serializer = new Serializer(null, FrameSignature);
			byte[] image = AppFixture.Pattern(128, 6);
			var firmware = new MemoryStream();
			// Two 64-byte pages, at addresses 0 and 64, each become one frame: erase, data,
			// program, end.
			for (int address = 0; address < image.Length; address += 64)
				serializer.Serialize(firmware, new Frame(FrameSignature, new Record[]
				{
					new FlashPageEraseRecord(address, 64), new FlashPageDataRecord(address, 64, image.Skip(address).Take(64).ToArray()),
					new FlashPageProgramRecord(address, 64), new EndOfFrameRecord(),
				}));
			// The control port is released so the uploader can open the same link; setting it to
			// null stops Dispose from disposing it twice.
			m_control.Dispose();	// the port is freed first, as the update wizard goes offline
			m_control = null;

			using (IUploaderControl uploader = Factory.CreateUploader(m_linkPath, 115200))
				uploader.Upload(new MemoryStream(firmware.ToArray()));
			var storage = new MemoryStream();
			using (IDownloaderControl downloader = Factory.CreateDownloader(serializer, m_linkPath, 115200))
				downloader.Download(storage, 0, 0, image.Length, true);

			Assert.Equal(image, storage.ToArray());
		}

		[Fact]
		public void UnknownDeviceCodeIsRefusedWithBadDevice()
		{
			var error = Assert.Throws<ControlErrorException>(() => m_control.SelectDevice(new ProgramDevice(ProgramDevice.DeviceIdPIC.PIC16F84)));
			Assert.Equal(ControlErrorException.ErrorCode.BadDevice, error.Error);
		}
	}
}
