using System;
using Brivovo.TiProg.Transport.Interop;
using Brivovo.TiProg.Transport.Algorithms;
using System.Globalization;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    /// Device implements support for ATmega163.
    /// </summary>
    public class DeviceATmega163 : AVRDeviceBase
    {
        /// <summary>
        /// Create device object with specified properties.
        /// </summary>
        public DeviceATmega163()
            : base(ProgramDevice.DeviceIdAVR.ATmega163)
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
                // 1 << 13 is 8192 program words.
                case MemoryType.Flash:
                    // address is counted in words
                    return new AddressRange(0, (1 << 13));

                // 1 << 9 is 512 data bytes.
                case MemoryType.Eeprom:
                    // address is counted in bytes
                    return new AddressRange(0, (1 << 9));

                case MemoryType.Signature:
                    // (1 << 2) - 1 gives a count of 3.
                    return new AddressRange(0, (1 << 2) - 1);

                default:
                    throw new System.NotSupportedException(
                        String.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType));
            }
        }

        /// <summary>
        /// Get signature of device.
        /// </summary>
        public override Byte[] GetSignature()
        {
            // A new array on each call, so callers may change it freely.
            return new Byte[] { 0x1E, 0x94, 0x02 };
        }
    }
}
