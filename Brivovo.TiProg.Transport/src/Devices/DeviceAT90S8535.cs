/*
 * Describes the AT90S8535 with the same ranges as the AT90S8515; only its id and signature differ,
 * and AVRDeviceBase supplies the word sizes these ranges are counted in.
 */
namespace Brivovo.TiProg.Transport.Devices {
	using System;
	using System.Globalization;

	using Brivovo.TiProg.Transport.Algorithms;

	public class DeviceAT90S8535 : AVRDeviceBase	{
		#region Constructors
		public DeviceAT90S8535() : base(Interop.ProgramDevice.DeviceIdAVR.AT90S8535)
		{
		}
		#endregion
		#region Implementation of IDeviceAVR
		public override byte[] GetSignature() {
			// Built anew on each call, so callers may change it.
			return new byte[3] {0x1E, 0x93, 0x03};
		}
		public override AddressRange GetAddressRange(Interop.MemoryType memoryType) {
			switch (memoryType) {
			case Interop.MemoryType.Flash:
				// 4096 two-byte words, so Flash covers 8192 bytes.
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
