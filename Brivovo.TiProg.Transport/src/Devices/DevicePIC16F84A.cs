using System;
using Brivovo.TiProg.Transport.Interop;
using Brivovo.TiProg.Transport.Algorithms;
using System.Globalization;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    /// Device implements support for PIC16F84A.
    /// </summary>
    public class DevicePIC16F84A : PICDeviceBase
    {
        /// <summary>
        /// Create device object with specified properties.
        /// </summary>
        public DevicePIC16F84A()
            : base(Brivovo.TiProg.Transport.Interop.ProgramDevice.DeviceIdPIC.PIC16F84A)
        {
        }

        /// <summary>
        /// Get address range of FLASH or EEPROM memory.
        /// </summary>
        /// <param name="memoryType">The type of memory.</param>
        /// <returns>The address range according to value of memory type.</returns>
        public override AddressRange GetAddressRange(MemoryType memoryType)
        {
            switch (memoryType)
            {
                // 1 << 10 is 1024 program words.
                case MemoryType.Flash:
                    // address is counted in words
                    return new AddressRange(0, (1 << 10));

                // 64 data bytes.
                case MemoryType.Eeprom:
                    // address is counted in bytes
                    return new AddressRange(0, 64);

                case MemoryType.Signature:
                    // (1 << 3) - 1 gives a count of 7.
                    return new AddressRange(0, (1 << 3) - 1);

                // A single entry.
                case MemoryType.FuseBits:
                    return new AddressRange(0, 1);

                default:
                    throw new System.NotSupportedException(
                        String.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType));
            }
        }
    }
}
