/*
 * Event data reporting how many bytes of one memory type have been processed; both values are set
 * in the constructor and are read-only.
 */
namespace Brivovo.TiProg.Transport.Control {
	using System;

	using Brivovo.TiProg.Transport.Interop;

	public class ProgressEventArgs : EventArgs {
		#region Attributes
		private MemoryType m_memoryType;
		private uint m_bytesProcessed;
		#endregion
		#region Properties
		public MemoryType TypeOfMemory {
			get {
				return m_memoryType;
			}
		}
		public uint BytesProcessed {
			get {
				return m_bytesProcessed;
			}
		}
		#endregion
		#region Constructors
		public ProgressEventArgs(MemoryType memoryType, uint bytesProcessed) {
			m_memoryType = memoryType;
			m_bytesProcessed = bytesProcessed;
		}
		#endregion
	}
}
