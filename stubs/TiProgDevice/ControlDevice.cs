// TiProgDevice: stand-in for the programmer firmware's control protocol (version 1 of the transport's
// AVRCommandFormatter). Each request gets one answer with its id:
//   GetHeader     Binary: uint32 serial number, uint32 combined version, 8-byte date text.
//   GetStatus     Binary: uint32 state bits (DeviceCreated), byte clock, byte mode, uint16 device code.
//   SelectDevice  Word device code; a code without a device class in the transport gets BadDevice.
//   CreateDevice, EraseDevice (every memory of the device back to 0xFF), CloseDevice (deselects).
//   ReadDevice / WriteDevice  Binary ProgramMemoryPage; the address counts device words, and a page
//                 with AddressContinue carries on from where the last page ended. A read answers the
//                 page with its data; a write answers error code 0.
//   SetClock, SetMode (Word), SetTransparentMode (Word: mode << 8 | clock): kept, logged and shown
//                 by GetStatus.
// Memory is kept per device code and memory type, sized by the transport's device classes, erased = 0xFF.
// AVR signature reads take the byte address from the serial-programming command (0x30, 0, address,
// 0) sent as the page address and answer the signature of the transport's device class, or of the chip in
// the card slot when the --card option names one (see Program.cs). An AVR lock write is a
// zero-length LockBits page whose address is the lock command (first byte 0xAC); it is recorded. The
// 24Cxx devices answer a Signature read with the 10-byte "S&D" block: 'S', '&', 'D', 0, uint32 size
// in bytes, uint16 page size. PIC program, ID and configuration words are 14 bits wide, as on a
// real PIC16: they are kept as written but read back with their upper two bits 0 (0xFFFF reads
// back as 0x3FFF, as does an erased word). A request that fails gets an Error answer with
// ControlErrorException's code: BadFormat (bad request), BadDevice (unknown device),
// DeviceNotAvailable (none created).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Brivovo.TiProg.Transport.Control;
using Brivovo.TiProg.Transport.Devices;
using Brivovo.TiProg.Transport.Interop;

namespace TiProgDevice
{
	public sealed class ControlDevice
	{
		const int SerialNumber = 1;
		const string DateText = "20080601";

		static readonly DeviceBase[] Devices =
		{
			new DeviceAT90S2323(), new DeviceAT90S2343(), new DeviceAT90S8515(), new DeviceAT90S8535(), new DeviceATmega163(),
			new DevicePIC16F84A(), new DevicePIC16F628(), new DevicePIC16F877(),
			new DeviceCardsExtEE_24C16(), new DeviceCardsExtEE_24C64(), new DeviceCardsExtEE_24C128(),
			new DeviceCardsExtEE_24C256(), new DeviceCardsExtEE_24C512(), new DeviceCardsExtEE_24C1024(),
		};

		//! Page size in bytes of 24C16, 24C64, 24C128, 24C256, 24C512 and 24C1024 (ids 1 to 6).
		static readonly ushort[] PageSizesOf24C = { 16, 32, 64, 64, 128, 256 };

		private readonly int m_firmwareVersion;
		private readonly BootLoader m_bootLoader;
		//! The AVR chip in the card slot; null: the selected device's own chip.
		private readonly AVRDeviceBase m_card;
		private readonly Dictionary<string, byte[]> m_memories = new Dictionary<string, byte[]>();
		private DeviceBase m_device;
		private bool m_created;
		private uint m_nextAddress;
		private AVRStatus.Clock m_clock = AVRStatus.Clock.None;
		private AVRStatus.Mode m_mode = AVRStatus.Mode.None;

		public ControlDevice(int firmwareVersion, BootLoader bootLoader, string card)
		{
			m_firmwareVersion = firmwareVersion;
			m_bootLoader = bootLoader;
			if (card != null)
			{
				int id = (int)Enum.Parse(typeof(ProgramDevice.DeviceIdAVR), card);
				m_card = (AVRDeviceBase)Array.Find(Devices, d => d is AVRDeviceBase && d.DeviceType.Id == id);
			}
		}

		public static AVRCommand Error(AVRCommand.CmdId id, ControlErrorException.ErrorCode code)
		{
			AVRCommand answer = new AVRCommand(AVRCommand.CmdType.Response, id);
			answer.SetData(AVRCommand.CmdDataType.Error, (int)code);
			return answer;
		}

		public AVRCommand Answer(AVRCommand request)
		{
			try
			{
				if (request.Type != AVRCommand.CmdType.Request)
				{
					throw new RequestException(ControlErrorException.ErrorCode.BadFormat, "not a request");
				}
				AVRCommand answer = new AVRCommand(AVRCommand.CmdType.Response, request.Id);
				byte[] data = Execute(request);
				if (data != null)
				{
					answer.SetData(AVRCommand.CmdDataType.Binary, data);
				}
				else
				{
					answer.SetData(AVRCommand.CmdDataType.Error, 0);
				}
				return answer;
			}
			catch (RequestException e)
			{
				Program.Log("{0}: error {1} ({2})", request.Id, e.Code, e.Message);
				return Error(request.Id, e.Code);
			}
		}

		/// <summary>
		/// Carries out one request; returns the Binary answer, or null for error code 0.
		/// </summary>
		byte[] Execute(AVRCommand request)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			switch (request.Id)
			{
				case AVRCommand.CmdId.GetHeader:
					int version = m_bootLoader.StoredFirmwareVersion ?? m_firmwareVersion;
					Program.Log("GetHeader: serial {0}, version {1}", SerialNumber, new FirmwareVersion(version));
					writer.Write((uint)SerialNumber);
					writer.Write((uint)version);
					writer.Write(Encoding.ASCII.GetBytes(DateText));
					return stream.ToArray();

				case AVRCommand.CmdId.GetStatus:
					Program.Log("GetStatus: device 0x{0:X4}, created {1}, clock {2}, mode {3}",
						m_device == null ? 0 : m_device.DeviceType.Code, m_created, m_clock, m_mode);
					writer.Write((uint)(m_created ? AVRStatus.StateBits.DeviceCreated : AVRStatus.StateBits.None));
					writer.Write((byte)m_clock);
					writer.Write((byte)m_mode);
					writer.Write((ushort)(m_device == null ? 0 : m_device.DeviceType.Code));
					return stream.ToArray();

				case AVRCommand.CmdId.SelectDevice:
					int code = Word(request);
					m_device = Array.Find(Devices, d => d.DeviceType.Code == code);
					m_created = false;
					if (m_device == null)
					{
						throw new RequestException(ControlErrorException.ErrorCode.BadDevice, string.Format("unknown device 0x{0:X4}", code));
					}
					Program.Log("SelectDevice 0x{0:X4} {1}", code, m_device.DeviceType);
					return null;

				case AVRCommand.CmdId.CreateDevice:
					if (m_device == null)
					{
						throw new RequestException(ControlErrorException.ErrorCode.DeviceNotAvailable, "no device selected");
					}
					m_created = true;
					m_nextAddress = 0;
					Program.Log("CreateDevice {0}, options {1}", m_device.DeviceType, Word(request));
					return null;

				case AVRCommand.CmdId.EraseDevice:
					CheckCreated();
					foreach (MemoryType type in Enum.GetValues(typeof(MemoryType)))
					{
						m_memories.Remove(m_device.DeviceType.Code + "/" + type);
					}
					Program.Log("EraseDevice {0}", m_device.DeviceType);
					return null;

				case AVRCommand.CmdId.ReadDevice:
				case AVRCommand.CmdId.WriteDevice:
					CheckCreated();
					if (request.DataType != AVRCommand.CmdDataType.Binary)
					{
						throw new RequestException(ControlErrorException.ErrorCode.BadFormat, "no page");
					}
					ProgramMemoryPage page = new ProgramMemoryPage(MemoryType.None, 0, ProgramMemoryPage.PageOptions.None);
					page.Deserialize(new BinaryReader(new MemoryStream((byte[])request.Data)));
					if (page.DataSize > ProgramMemoryPage.MaxDataSize)
					{
						throw new RequestException(ControlErrorException.ErrorCode.BadFormat, "page too long");
					}
					if (request.Id == AVRCommand.CmdId.WriteDevice)
					{
						Write(page);
						return null;
					}
					ProgramMemoryPage answer = Read(page);
					answer.Serialize(writer, true);
					return stream.ToArray();

				case AVRCommand.CmdId.CloseDevice:
					Program.Log("CloseDevice");
					m_device = null;
					m_created = false;
					return null;

				case AVRCommand.CmdId.SetClock:
					m_clock = Clock(Word(request));
					Program.Log("SetClock {0}", m_clock);
					return null;

				case AVRCommand.CmdId.SetMode:
					m_mode = Mode(Word(request));
					Program.Log("SetMode {0}", m_mode);
					return null;

				case AVRCommand.CmdId.SetTransparentMode:
					int modeAndClock = Word(request);
					AVRStatus.Mode mode = Mode(modeAndClock >> 8);
					m_clock = Clock(modeAndClock & 0xFF);
					m_mode = mode;
					Program.Log("SetTransparentMode {0}, clock {1}", m_mode, m_clock);
					return null;

				default:
					throw new RequestException(ControlErrorException.ErrorCode.BadFormat, "unknown command");
			}
		}

		ProgramMemoryPage Read(ProgramMemoryPage page)
		{
			byte[] data = new byte[page.DataSize];
			uint address = page.Address;
			if (m_device is AVRDeviceBase && page.Type == MemoryType.Signature)
			{
				// The command 0x30, 0x00, address, 0x00 travels as a little-endian address.
				byte[] signature = (m_card ?? (AVRDeviceBase)m_device).GetSignature();
				uint index = (address >> 16) & 0xFF;
				if ((address & 0xFF) != 0x30 || index + data.Length > signature.Length)
				{
					throw new RequestException(ControlErrorException.ErrorCode.BadFormat, string.Format("bad signature read 0x{0:X8}", address));
				}
				Array.Copy(signature, index, data, 0, data.Length);
			}
			else if (m_device is DeviceCardsExtEE_Base && page.Type == MemoryType.Signature)
			{
				byte[] block = new byte[10];
				Encoding.ASCII.GetBytes("S&D").CopyTo(block, 0);
				BitConverter.GetBytes(m_device.GetAddressRange(MemoryType.Eeprom).Count).CopyTo(block, 4);
				BitConverter.GetBytes(PageSizesOf24C[m_device.DeviceType.Id - 1]).CopyTo(block, 8);
				if (address + data.Length > block.Length)
				{
					throw new RequestException(ControlErrorException.ErrorCode.BadFormat, "beyond the S&D block");
				}
				Array.Copy(block, address, data, 0, data.Length);
			}
			else
			{
				address = Locate(page, false);
				uint wordSize = m_device.GetNativeWordSize(page.Type);
				Array.Copy(Memory(page.Type), address * wordSize, data, 0, data.Length);
				if (m_device is PICDeviceBase && wordSize == 2)
				{
					for (int i = 1; i < data.Length; i += 2)
					{
						data[i] &= 0x3F;
					}
				}
			}
			Program.Log("ReadDevice {0} {1} 0x{2:X} {3} bytes", m_device.DeviceType, page.Type, address, data.Length);
			ProgramMemoryPage answer = new ProgramMemoryPage(page.Type, address, page.Options);
			answer.SetData(data, 0, (uint)data.Length);
			return answer;
		}

		void Write(ProgramMemoryPage page)
		{
			if (m_device is AVRDeviceBase && page.Type == MemoryType.LockBits)
			{
				if (page.DataSize != 0 || (page.Address & 0xFF) != 0xAC)
				{
					throw new RequestException(ControlErrorException.ErrorCode.BadFormat, string.Format("bad lock command 0x{0:X8}", page.Address));
				}
				Program.Log("Lock {0}: command 0x{1:X8}", m_device.DeviceType, page.Address);
				return;
			}
			uint address = Locate(page, true);
			uint wordSize = m_device.GetNativeWordSize(page.Type);
			Array.Copy(page.GetBuffer(), 0, Memory(page.Type), address * wordSize, page.DataSize);
			Program.Log("WriteDevice {0} {1} 0x{2:X} {3} bytes", m_device.DeviceType, page.Type, address, page.DataSize);
		}

		/// <summary>
		/// The word address of a page, checked against the device's range for its memory type.
		/// </summary>
		uint Locate(ProgramMemoryPage page, bool write)
		{
			if (!m_device.IsMemoryTypeSupported(page.Type, write))
			{
				throw new RequestException(ControlErrorException.ErrorCode.BadFormat, string.Format("{0} of {1} not supported", page.Type, m_device.DeviceType));
			}
			uint wordSize = m_device.GetNativeWordSize(page.Type);
			uint address = (page.Options & ProgramMemoryPage.PageOptions.AddressContinue) != 0 ? m_nextAddress : page.Address;
			uint words = page.DataSize / wordSize;
			if (page.DataSize % wordSize != 0 || address + words > m_device.GetAddressRange(page.Type).End)
			{
				throw new RequestException(ControlErrorException.ErrorCode.BadFormat, string.Format("{0} bytes at 0x{1:X} out of range", page.DataSize, address));
			}
			m_nextAddress = address + words;
			return address;
		}

		byte[] Memory(MemoryType type)
		{
			string key = m_device.DeviceType.Code + "/" + type;
			byte[] memory;
			if (!m_memories.TryGetValue(key, out memory))
			{
				memory = new byte[m_device.GetAddressRange(type).End * m_device.GetNativeWordSize(type)];
				for (int i = 0; i < memory.Length; i++)
				{
					memory[i] = 0xFF;
				}
				m_memories[key] = memory;
			}
			return memory;
		}

		void CheckCreated()
		{
			if (m_device == null || !m_created)
			{
				throw new RequestException(ControlErrorException.ErrorCode.DeviceNotAvailable, "no device created");
			}
		}

		static int Word(AVRCommand request)
		{
			if (request.DataType != AVRCommand.CmdDataType.Word)
			{
				throw new RequestException(ControlErrorException.ErrorCode.BadFormat, "no word");
			}
			return Convert.ToInt32(request.Data);
		}

		static AVRStatus.Clock Clock(int value)
		{
			if (!Enum.IsDefined(typeof(AVRStatus.Clock), value))
			{
				throw new RequestException(ControlErrorException.ErrorCode.BadFormat, "unknown clock " + value);
			}
			return (AVRStatus.Clock)value;
		}

		static AVRStatus.Mode Mode(int value)
		{
			if (!Enum.IsDefined(typeof(AVRStatus.Mode), value))
			{
				throw new RequestException(ControlErrorException.ErrorCode.BadFormat, "unknown mode " + value);
			}
			return (AVRStatus.Mode)value;
		}

		sealed class RequestException : Exception
		{
			public readonly ControlErrorException.ErrorCode Code;

			public RequestException(ControlErrorException.ErrorCode code, string message) : base(message)
			{
				Code = code;
			}
		}
	}
}
