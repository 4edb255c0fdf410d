/*
 * Describes the AT90S8515 AVR chip: its three-byte signature, which AVRDeviceBase.CheckSignature
 * compares against bytes read from the chip, and the address range of each memory type.
 */
namespace Brivovo.TiProg.Transport.Devices {
	using System;
	using System.Globalization;

	using Brivovo.TiProg.Transport.Algorithms;

	public class DeviceAT90S8515 : AVRDeviceBase	{
		#region Constructors
		public DeviceAT90S8515() : base(Interop.ProgramDevice.DeviceIdAVR.AT90S8515)
		{
		}
		#endregion
		#region Implementation of IDeviceAVR
		public override byte[] GetSignature() {
			return new byte[3] {0x1E, 0x93, 0x01};
		}
		/// <summary>
		/// Ranges are counted in native words, so Flash is 4096 two-byte words (8192 bytes), and
		/// the Signature count of 3 matches the GetSignature length; other memory types throw.
		/// </summary>
		public override AddressRange GetAddressRange(Interop.MemoryType memoryType) {
			switch (memoryType) {
			case Interop.MemoryType.Flash:
				return new AddressRange(0, 4 * 1024);
			case Interop.MemoryType.Eeprom:
				return new AddressRange(0, 512);
			case Interop.MemoryType.Signature:
				return new AddressRange(0, 3);
			default:
				throw new NotSupportedException(
					string.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType)
					);
			}
		}
		#endregion
	}
}
