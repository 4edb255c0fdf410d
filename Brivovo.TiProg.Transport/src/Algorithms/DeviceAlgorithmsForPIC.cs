namespace Brivovo.TiProg.Transport.Algorithms {
	using Brivovo.TiProg.Transport.Devices;
	using Brivovo.TiProg.Transport.Control;

	class DeviceAlgorithmsForPIC : Algorithms.DeviceAlgorithms {
		public DeviceAlgorithmsForPIC(DeviceBase device) : base(device) {
		}

		/// <summary>
		/// A read-modify-write of FuseBits memory: only the listed bits are cleared and every other bit
		/// is written back unchanged.
		/// </summary>
		public override void FullLock(IControl control) {
			AddressRange memoryRange = Device.GetAddressRange(Interop.MemoryType.FuseBits);
			ListOfMemoryBlocks memoryBlocks = new ListOfMemoryBlocks();
			memoryBlocks.Add(new MemoryBlock(memoryRange));

			Read(control, Interop.MemoryType.FuseBits, memoryBlocks);

			// The single block covers the whole FuseBits range, so the buffer has at least 2 bytes.
			byte[] buffer = memoryBlocks[0].GetBuffer();
			switch ((Interop.ProgramDevice.DeviceIdPIC)Device.DeviceType.Id) {
			case Interop.ProgramDevice.DeviceIdPIC.PIC16F628:
				buffer[0] &= unchecked((byte)~0xF0);
				buffer[1] &= unchecked((byte)~0x3F);
				break;
			case Interop.ProgramDevice.DeviceIdPIC.PIC16F84:
			case Interop.ProgramDevice.DeviceIdPIC.PIC16F84A:
				buffer[1] &= unchecked((byte)~0x21);
				break;
			case Interop.ProgramDevice.DeviceIdPIC.PIC16F877:
				buffer[0] &= unchecked((byte)~0x30);
				buffer[1] &= unchecked((byte)~0x31);
				break;
			}
			// Write normalizes and checks the block again before sending it.
			Write(control, Interop.MemoryType.FuseBits, memoryBlocks);
		}
	}
}
