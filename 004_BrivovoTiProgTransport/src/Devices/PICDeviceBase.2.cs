namespace Brivovo.TiProg.Transport.Devices {
	using System;
	using System.Globalization;

	using Brivovo.TiProg.Transport.Interop;

	/// <summary>
	/// On PIC chips, Code, EEProm and ID can be written, while Configuration can only be read.
	/// </summary>
	public abstract class PICDeviceBase : DeviceBase {

		protected PICDeviceBase(ProgramDevice.DeviceIdPIC deviceIdOfPICDevice) : base(new ProgramDevice(deviceIdOfPICDevice)) {
		}

		public override bool IsMemoryTypeSupported(Interop.MemoryType memoryType, bool writeAccess) {
			switch (memoryType) {
			case Interop.MemoryType.Code:
			case Interop.MemoryType.EEProm:
			case Interop.MemoryType.ID:
				return true;
			case Interop.MemoryType.Configuration:
				return !writeAccess;
			default:
				return false;
			}
		}

		public override uint GetNativeWordSize(Interop.MemoryType memoryType) {
			switch (memoryType) {
			case Interop.MemoryType.Code:
			case Interop.MemoryType.Configuration:
			case Interop.MemoryType.ID:
				// Code, Configuration and ID use 2-byte words, and EEProm uses 1 byte.
				return 2;
			case Interop.MemoryType.EEProm:
				return 1;
			default:
				throw new NotSupportedException(
					string.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType)
				);
			}
		}

		/// <summary>
		/// Every type moves one word per call, so the base Read and Write issue one request per
		/// address.
		/// </summary>
		public override uint GetPageSizeInWords(Interop.MemoryType memoryType) {
			switch (memoryType) {
			case Interop.MemoryType.Code:
			case Interop.MemoryType.EEProm:
			case Interop.MemoryType.ID:
				return 1;
			case Interop.MemoryType.Configuration:
				return 1;
			default:
				throw new NotSupportedException(
					string.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType)
				);
			}
		}
	}
}
