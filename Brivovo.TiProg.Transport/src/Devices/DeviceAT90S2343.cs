using System;
using Brivovo.TiProg.Transport.Interop;
using Brivovo.TiProg.Transport.Algorithms;
using System.Globalization;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    /// Device implements support for AT90S2343.
    /// </summary>
    public class DeviceAT90S2343 : AVRDeviceBase
    {
        /// <summary>
        /// Create device object with specified properties.
        /// </summary>
        public DeviceAT90S2343()
            : base(ProgramDevice.DeviceIdAVR.AT90S2343)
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

                // 1 << 7 is 128 data bytes.
                case MemoryType.Eeprom:
                    // address is counted in bytes
                    return new AddressRange(0, (1 << 7));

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
        /// <returns></returns>
        public override Byte[] GetSignature()
        {
            // A new array on each call, so callers may change it freely.
            return new Byte[] { 0x1E, 0x91, 0x03 };
        }
    }
}
