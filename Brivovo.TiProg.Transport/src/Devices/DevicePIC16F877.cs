/*
 * Gives the address range of each memory type for the PIC16F877, all starting at 0; memory types
 * not listed throw NotSupportedException.
 */
namespace Brivovo.TiProg.Transport.Devices {
	using System;
	using System.Globalization;

	using Brivovo.TiProg.Transport.Algorithms;

	public class DevicePIC16F877 : PICDeviceBase	{
		#region Constructors
		public DevicePIC16F877() : base(Interop.ProgramDevice.DeviceIdPIC.PIC16F877)
		{
		}
		#endregion
		#region Implementation of IPICDevice
		public override AddressRange GetAddressRange(Interop.MemoryType memoryType) {
			switch (memoryType) {
			case Interop.MemoryType.Flash:
				return new AddressRange(0, 8 * 1024);
			case Interop.MemoryType.Eeprom:
				return new AddressRange(0, 256);
			case Interop.MemoryType.Signature:
				return new AddressRange(0, 7);
			// DeviceAlgorithmsForPIC.FullLock reads and rewrites exactly this one-word range.
			case Interop.MemoryType.FuseBits:
				return new AddressRange(0, 1);
			default:
				throw new NotSupportedException(
					string.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType)
					);
			}
		}
		#endregion
	}
}
