namespace Brivovo.TiProg.Transport.Devices {
	using System;
	using System.Globalization;

	using Brivovo.TiProg.Transport.Interop;

	/// <summary>
	/// On AVR chips, Flash and Eeprom can be read and written, while Signature can only be
	/// read.
	/// </summary>
	public abstract class AVRDeviceBase : DeviceBase	{
		protected AVRDeviceBase(ProgramDevice.DeviceIdAVR deviceIdOfAVR) : base(new ProgramDevice(deviceIdOfAVR)) {
		}

		public override bool IsMemoryTypeSupported(Interop.MemoryType memoryType, bool writeAccess) {
			switch (memoryType) {
			case Interop.MemoryType.Flash:
			case Interop.MemoryType.Eeprom:
				return true;
			case Interop.MemoryType.Signature:
				return !writeAccess;
			default:
				return false;
			}
		}

		public override uint GetNativeWordSize(Interop.MemoryType memoryType) {
			switch (memoryType) {
			case Interop.MemoryType.Flash:
				// Flash memory is addressed in 2-byte words, while Eeprom and Signature use
				// single bytes.
				return 2;
			case Interop.MemoryType.Eeprom:
			case Interop.MemoryType.Signature:
				return 1;
			default:
				throw new NotSupportedException(
					string.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType)
				);
			}
		}

		public override uint GetPageSizeInWords(Interop.MemoryType memoryType) {
			uint nativeWordSize = GetNativeWordSize(memoryType);
			// A page fills exactly one packet payload, so Read and Write transfer MaxDataSize
			// bytes per call.
			return Interop.ProgramMemoryPage.MaxDataSize / nativeWordSize;
		}

		public abstract byte[] GetSignature();

		/// <summary>
		/// Compares only the first signature-length bytes, so extra bytes in buffer are ignored. A
		/// shorter buffer never matches.
		/// </summary>
		public bool CheckSignature(byte[] buffer) {
			byte[] deviceSignature = GetSignature();
			if (buffer.Length < deviceSignature.Length) {
				return false;
			}
			for (int index = 0; index < deviceSignature.Length; index++) {
				if (deviceSignature[index] != buffer[index]) {
					return false;
				}
			}
			return true;
		}
	}
}
