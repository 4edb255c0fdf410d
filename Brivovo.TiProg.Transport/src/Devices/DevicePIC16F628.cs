using System;
using System.Globalization;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Interop;


namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Provides PIC16F628 device system interface.
    /// </summary>
    public class DevicePIC16F628: PICDeviceBase
    {
        /// <summary>
        ///   Constructor.
        /// </summary>
        public DevicePIC16F628():
            base(ProgramDevice.DeviceIdPIC.PIC16F628)
        {
        }

        /// <summary>
        ///   Gets address range for specified memory type.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <returns> Address range. </returns>
        /// <exception cref="NotSupportedException"> Specified memory type is not supported. </exception>
        public override AddressRange GetAddressRange(MemoryType memoryType)
        {
            // Each range is counted in native words of that memory type, not in bytes. For
            // example, program memory is 2048 words of 2 bytes each.
            switch (memoryType)
            {
                case MemoryType.Flash:
                    return new AddressRange(0, 2048);
                case MemoryType.Eeprom:
                    return new AddressRange(0, 128);
                case MemoryType.Signature:
                    // The device id area spans seven words starting at zero.
                    return new AddressRange(0, 7);
                case MemoryType.FuseBits:
                    return new AddressRange(0, 1);
                default:
                    throw new NotSupportedException(
                        String.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType));
            }
        }
    }
}
