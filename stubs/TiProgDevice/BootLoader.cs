// TiProgDevice: stand-in for the programmer's bootloader. A frame is what the bootloader engine's Serializer writes:
// 2-byte big-endian size (payload + 2), payload, 2-byte CRC; the payload is not encrypted and starts
// with the frame signature 0x54695067 ("TiPg", as stubs/FirmwareSigner writes the firmware file).
// It is read with the bootloader engine's Deserializer. A frame with a bad size, CRC or signature is answered with
// BadCRC (0x22) and changes nothing. Otherwise its records are applied in order to the storage, a
// 24-bit address space whose unwritten bytes read 0xFF (storage type in bits 16..23, as Downloader
// sends it; type 0 is the firmware flash, type 1 the EEPROM):
//   FlashPageErase(address, length)       the bytes go back to 0xFF
//   FlashPageData(address, length, data)  the data is stored at address
//   EepromSectionData(address, ...)       the data is stored at 0x10000 + address
//   ReadStorage(address, length)          answered with Data (0x44) and the bytes, as
//                                         Serializer.SerializeResponseData writes them
//   FlashPagePrepare, FlashPageProgram, LockBits, Reset, nonsense records: logged only
// and the frame is answered with Ok (0x11). Storage bytes 0..3 hold the firmware's combined version
// (major<<24 | minor<<16 | build, little-endian): Program.cs reports it once they are written.
using System;
using System.Collections.Generic;
using System.IO;

using Brivovo.HW.BootLoader.Engine;
using Brivovo.HW.BootLoader.Engine.Protocol;

namespace TiProgDevice
{
	public sealed class BootLoader
	{
		public const long FrameSignature = 0x54695067;

		private readonly Deserializer m_deserializer = new Deserializer(null, FrameSignature);
		private readonly Dictionary<int, byte> m_storage = new Dictionary<int, byte>();

		/// <summary>
		/// The combined version at storage address 0, or null while those bytes are erased.
		/// </summary>
		public int? StoredFirmwareVersion
		{
			get
			{
				byte[] bytes = Read(0, 4);
				return Array.TrueForAll(bytes, b => b == 0xFF) ? (int?)null : BitConverter.ToInt32(bytes, 0);
			}
		}

		/// <summary>
		/// Reads one frame from the port, applies it and writes the answer.
		/// </summary>
		public void Answer(Stream port)
		{
			int size = port.ReadByte() << 8 | port.ReadByte();
			byte[] wire = new byte[2 + size];
			wire[0] = (byte)(size >> 8);
			wire[1] = (byte)size;
			for (int offset = 2; offset < wire.Length; )
			{
				int read = port.Read(wire, offset, wire.Length - offset);
				if (read <= 0)
				{
					return;
				}
				offset += read;
			}

			MemoryStream answer = new MemoryStream();
			Frame frame;
			try
			{
				frame = m_deserializer.DeserializeFrame(new MemoryStream(wire));
			}
			catch (Exception e) when (e is LoaderException || e is TimeoutException)
			{
				Program.Log("Bootloader: frame of {0} bytes refused ({1})", wire.Length, e is LoaderException ? ((LoaderException)e).Reason.ToString() : "short");
				port.WriteByte((byte)Formatter.ResponseCode.BadCRC);
				return;
			}
			foreach (Record record in frame.Records)
			{
				if (record.TypeOf != Record.RecordType.EndOfFrame && record.TypeOf < Record.RecordType.NonsenseBegin)
				{
					Program.Log("Bootloader: {0}", record);
				}
				switch (record.TypeOf)
				{
					case Record.RecordType.FlashPageErase:
						AddressLengthRecord erase = (AddressLengthRecord)record;
						for (int i = 0; i < erase.Length; i++)
						{
							m_storage.Remove(erase.Address + i);
						}
						break;
					case Record.RecordType.FlashPageData:
					case Record.RecordType.EepromSectionData:
						AddressLengthDataRecord data = (AddressLengthDataRecord)record;
						int start = data.Address + (record.TypeOf == Record.RecordType.EepromSectionData ? 0x10000 : 0);
						byte[] bytes = data.GetData();
						for (int i = 0; i < bytes.Length; i++)
						{
							m_storage[start + i] = bytes[i];
						}
						break;
					case Record.RecordType.ReadStorage:
						AddressLengthRecord read = (AddressLengthRecord)record;
						answer.WriteByte((byte)Formatter.ResponseCode.Data);
						Serializer.SerializeResponseData(answer, Read(read.Address, read.Length));
						break;
				}
			}
			answer.WriteByte((byte)Formatter.ResponseCode.Ok);
			port.Write(answer.GetBuffer(), 0, (int)answer.Length);
		}

		byte[] Read(int address, int length)
		{
			byte[] bytes = new byte[length];
			for (int i = 0; i < length; i++)
			{
				byte value;
				bytes[i] = m_storage.TryGetValue(address + i, out value) ? value : (byte)0xFF;
			}
			return bytes;
		}
	}
}
