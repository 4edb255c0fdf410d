/*
 * Describes the AT90S2323: the constructor passes its id to the base, GetAddressRange supplies the
 * ranges CheckMemoryBlocks tests blocks against, and GetSignature supplies the bytes
 * CheckSignature compares with a read.
 */
namespace Brivovo.TiProg.Transport.Devices {
	using System;
	using System.Globalization;

	using Brivovo.TiProg.Transport.Algorithms;

	/// <summary>
	/// Sizes are in native words: 1 K words of code, 128 EEProm bytes and 3 signature bytes.
	/// </summary>
	public class DeviceAT90S2323 : AVRDeviceBase	{
		#region Constructors
		public DeviceAT90S2323() : base(Interop.ProgramDevice.DeviceIdAVR.AT90S2323)
		{
		}
		#endregion
		#region Implementation of IDeviceAVR
		public override byte[] GetSignature() {
			// Built anew on each call, so callers may change it.
			return new byte[3] {0x1E, 0x91, 0x02};
		}
		public override AddressRange GetAddressRange(Interop.MemoryType memoryType) {
			switch (memoryType) {
			case Interop.MemoryType.Flash:
				// Counted in 2-byte Flash words, so this spans 2048 bytes.
				return new AddressRange(0, 1 * 1024);
			case Interop.MemoryType.Eeprom:
				return new AddressRange(0, 128);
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
