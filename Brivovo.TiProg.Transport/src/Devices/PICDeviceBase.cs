using System;
using System.Globalization;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Provides common PIC device system interface.
    /// </summary>
    public abstract class PICDeviceBase: DeviceBase
    {

        /// <summary>
        ///   Constructor.
        /// </summary>
        /// <param name="deviceIdOfPIC"> Device identifier of PIC device. </param>
        protected PICDeviceBase(ProgramDevice.DeviceIdPIC deviceIdOfPIC):
            base(new ProgramDevice(deviceIdOfPIC))
        {
        }

        /// <summary>
        ///   Is specified memory type supported.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <param name="writeAccess"> Is writable memory type required? </param>
        /// <returns> True if memory type is supported, false - otherwise. </returns>
        public override bool IsMemoryTypeSupported(MemoryType memoryType, bool writeAccess)
        {
            // All four PIC memory types are reported as supported for both read and write, so
            // writeAccess has no effect here.
            switch (memoryType)
            {
                case MemoryType.Flash:
                case MemoryType.Eeprom:
                case MemoryType.FuseBits:
                case MemoryType.Signature:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        ///   Returns native size in bytes of word defined
        ///   by PIC device system.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <returns> Amount of bytes. </returns>
        /// <exception cref="NotSupportedException"> Specified memory type is not supported. </exception>
        public override uint GetNativeWordSize(MemoryType memoryType)
        {
            // Program, configuration and device id memory are addressed in 2-byte words, while
            // EEPROM is addressed in single bytes.
            switch (memoryType)
            {
                case MemoryType.Flash:
                case MemoryType.FuseBits:
                case MemoryType.Signature:
                    return 2;
                case MemoryType.Eeprom:
                    return 1;
                default:
                    throw new NotSupportedException(
                        String.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType));
            }
        }

        /// <summary>
        ///   Return amount of words in page for specific memory.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <returns> Amount of words. </returns>
        public override uint GetPageSizeInWords(MemoryType memoryType)
        {
            // The page holds as many whole words as fit in one transport page, so the page size in
            // bytes stays the same for every memory type. For example, program memory gives
            // MaxDataSize / 2 words and EEPROM gives MaxDataSize words.
            return ProgramMemoryPage.MaxDataSize / GetNativeWordSize(memoryType);
        }

    }
}
