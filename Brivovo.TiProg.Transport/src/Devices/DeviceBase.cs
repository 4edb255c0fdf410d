using System;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Provides common device system interface.
    /// </summary>
    /// <remarks>
    ///   Any device system provides the instructions like
    ///   sending command, accessing device memory, etc.
    /// </remarks>
    public abstract class DeviceBase
    {
        /// <summary>
        /// Holds the device type this object describes; it is set once in the constructor and never
        /// changed afterwards.
        /// </summary>
        private ProgramDevice m_deviceType;

        /// <summary>
        ///   Constructor.
        /// </summary>
        /// <param name="deviceType"> Device type. </param>
        protected DeviceBase(ProgramDevice deviceType)
        {
            // Derived classes build the ProgramDevice from their own device identifier, so the
            // type is fixed for the lifetime of the object.
            m_deviceType = deviceType;
        }

        /// <summary>
        ///   Is specified memory type supported.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <param name="writeAccess"> Is writable memory type required? </param>
        /// <returns> True if memory type is supported, false - otherwise. </returns>
        public abstract bool IsMemoryTypeSupported(MemoryType memoryType, bool writeAccess);

        /// <summary>
        ///   Returns native size in bytes of word defined
        ///   by specific device system.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <returns> Amount of bytes. </returns>
        /// <exception cref="NotSupportedException"> Specified memory type is not supported. </exception>
        public abstract uint GetNativeWordSize(MemoryType memoryType);

        /// <summary>
        ///   Return amount of words in page for specific memory.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <returns> Amount of words. </returns>
        public abstract uint GetPageSizeInWords(MemoryType memoryType);

        /// <summary>
        ///   Gets address range for specified memory type.
        /// </summary>
        /// <param name="memoryType"> Memory type. </param>
        /// <returns> Address range. </returns>
        /// <exception cref="NotSupportedException"> Specified memory type is not supported. </exception>
        public abstract AddressRange GetAddressRange(MemoryType memoryType);

        /// <summary>
        ///   Gets device type.
        /// </summary>
        public ProgramDevice DeviceType { get { return m_deviceType; } }
    }
}
