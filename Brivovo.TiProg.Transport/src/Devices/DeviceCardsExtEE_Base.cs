using System;
using System.IO;
using System.Globalization;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Base for all CARDS Ext EEPROM devices, such as 24C16, 24C64, etc.
    /// </summary>
    /// <remarks>
    ///   To determine all necessary parameters of specific device,
    ///   the firmware sends signature.
    /// </remarks>
    public class DeviceCardsExtEE_Base: DeviceBase
    {
        /// <summary>
        /// Holds the minimum capacity this device class expects; a signature that reports less is
        /// rejected. It stays zero for the parameterless Unknown device.
        /// </summary>
        private uint m_sizeOfEepromInBytes;
        /// <summary>
        /// Starts at 32 bytes and is replaced by the page size reported in the last accepted
        /// signature.
        /// </summary>
        private uint m_maxSizeOfPage = 32;

        /// <summary>
        ///   Constructor.
        /// </summary>
        public DeviceCardsExtEE_Base():
            base(new ProgramDevice(ProgramDevice.DeviceIdCardsExtEE_24C.None))
        {
        }

        /// <summary>
        ///   Specified constructor.
        /// </summary>
        /// <param name="deviceIdOf24C"> Serial EEPROM device identifier.</param>
        /// <param name="sizeOfEepromInBytes">Size of device EEPROM in bytes.</param>
        protected DeviceCardsExtEE_Base(ProgramDevice.DeviceIdCardsExtEE_24C deviceIdOf24C, uint sizeOfEepromInBytes):
            base(new ProgramDevice(deviceIdOf24C))
        {
            m_sizeOfEepromInBytes = sizeOfEepromInBytes;
        }

        /// <summary>
        ///   Is specified memory type supported.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <param name="writeAccess"> Is writable memory type required? </param>
        /// <returns> True if memory type is supported, false - otherwise. </returns>
        public override bool IsMemoryTypeSupported(MemoryType memoryType, bool writeAccess)
        {
            switch (memoryType)
            {
                case MemoryType.Eeprom:
                    // Data memory is only usable once a concrete chip is known, so the Unknown
                    // device refuses it.
                    return (DeviceType.Id != (int)ProgramDevice.DeviceIdCardsExtEE_24C.None);
                case MemoryType.Signature:
                    // The control area can only be read, never written.
                    return !writeAccess;
                default:
                    return false;
            }
        }

        /// <summary>
        ///   Gets address range for specified memory type.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <returns> Address range. </returns>
        /// <exception cref="NotSupportedException"> Specified memory type is not supported. </exception>
        public override AddressRange GetAddressRange(MemoryType memoryType)
        {
            switch (memoryType)
            {
                case MemoryType.Eeprom:
                    return new AddressRange(0, m_sizeOfEepromInBytes);
                case MemoryType.Signature:
                    // These ten bytes match the signature block read by CheckSignature.
                    return new AddressRange(0, 10);
                default:
                    throw new NotSupportedException(
                        String.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType));
            }
        }

        /// <summary>
        ///   Returns native size in bytes of word defined
        ///   by specific device system.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <returns> Amount of bytes. </returns>
        /// <exception cref="NotSupportedException"> Specified memory type is not supported. </exception>
        public override uint GetNativeWordSize(MemoryType memoryType)
        {
            switch (memoryType)
            {
                case MemoryType.Eeprom:
                case MemoryType.Signature:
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
            // Word size is always 1 here, so the page size in words equals the page size in bytes.
            return m_maxSizeOfPage / GetNativeWordSize(memoryType);
        }

        /// <summary>
        ///   Check if current object provides valid signature.
        /// </summary>
        /// <param name="buffer">Buffer with signature content.</param>
        /// <returns>True if buffer contains valid signature.</returns>
        public bool CheckSignature(byte[] buffer)
        {
            // The signature needs ten bytes: three marker characters, one padding byte, a 4-byte
            // size and a 2-byte page size.
            if (buffer.Length < 10)
                return false;

            // Each marker character is one byte, whatever its value.
            System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.MemoryStream(buffer));

            char ch1 = (char)reader.ReadByte();
            char ch2 = (char)reader.ReadByte();
            char ch3 = (char)reader.ReadByte();
            // Skips the padding byte that comes before the size field.
            reader.ReadByte();

            // BinaryReader reads these fields little-endian.
            uint sizeOfEepromInBytes = reader.ReadUInt32();
            ushort maxSizeOfPage = reader.ReadUInt16();

            // Fields are read before the marker check so the reader position stays fixed; a bad
            // marker still rejects the whole signature.
            if ((ch1 != 'S') || (ch2 != '&') || (ch3 != 'D'))
                return false;

            // A chip that reports more memory than this class expects is accepted, but one that
            // reports less is not.
            if (sizeOfEepromInBytes < m_sizeOfEepromInBytes)
                return false;

            // update max page size from loader signature
            m_maxSizeOfPage = maxSizeOfPage;

            // State changes only on success, so a rejected signature leaves the old page size in
            // place.
            return true;
        }
    }
}
