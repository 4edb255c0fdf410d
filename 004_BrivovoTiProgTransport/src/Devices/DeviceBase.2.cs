namespace Brivovo.TiProg.Transport.Devices {
	using Brivovo.TiProg.Transport.Algorithms;
	using Brivovo.TiProg.Transport.Control;
	using Brivovo.TiProg.Transport.Interop;

	/// <summary>
	/// Describes one chip: per memory type, its address range in words, whether it may be accessed,
	/// the bytes per word, and the page size.
	/// </summary>
	public abstract class DeviceBase	{
		private Interop.ProgramDevice m_deviceType = null;

		public Interop.ProgramDevice DeviceType {
			get {
				return m_deviceType;
			}
		}

		protected DeviceBase(Interop.ProgramDevice deviceType) {
			m_deviceType = deviceType;
		}

		public abstract AddressRange GetAddressRange(Interop.MemoryType memoryType);
		public abstract bool IsMemoryTypeSupported(Interop.MemoryType memoryType, bool writeAccess);
		/// <summary>
		/// Every address and count in this library is in units of this size, not bytes.
		/// </summary>
		public abstract uint GetNativeWordSize(MemoryType memoryType);
		public abstract uint GetPageSizeInWords(Interop.MemoryType memoryType);
	}
}
