#region Using Directives

using System;
using System.Globalization;

#endregion

namespace Brivovo.TiProg.Transport.Interop
{
	/// <summary>
	/// A chip is identified by one code: family in the high byte and model in the low byte.
	/// </summary>
	public sealed class ProgramDevice
	{
		#region Public Types

		public enum DeviceFamily
		{
			None				= 0x00,		// No device.

			AVR					= 0x01,		// Programming AVR-compatible devices.
			PIC					= 0x02,		// Programming PIC-compatible devices.
			CardsExtEE_24C		= 0x03,		// Programming cards for Siemens mobile phones.
		}

		public enum DeviceIdAVR
		{
			None				= 0x00,		// No device.

			AT90S2323			= 0x01,		// 2Kb Flash (1024w), 128b E2 @ 4/8 MHz
			AT90S2343			= 0x02,		// 2Kb Flash (1024w), 128b E2 @ 4/8 MHz
			AT90S8515			= 0x03,		// 8Kb Flash (4096w), 512b E2 @ 4/8 MHz
			AT90S8535			= 0x04,		// 8Kb Flash (4096w), 512b E2 @ 4/8 MHz
			ATmega163			= 0x05,		// ATmega 161/163 (16Kb Flash, 512b E2) @ 4/8 MHz
		}

		public enum DeviceIdPIC
		{
			None				= 0x00,		// No device.

			PIC16F84			= 0x01,
			PIC16F84A			= 0x02,
			PIC16F628			= 0x03,
			PIC16F877			= 0x04,
		}

		public enum DeviceIdCardsExtEE_24C
		{
			None				= 0x00,		// No device.

			ExtEE_24C16			= 0x01,		// Siemens ExtEE_24C16 2Kb, 8 pages @ 16 bytes
			ExtEE_24C64			= 0x02,		// Siemens ExtEE_24C64 8Kb; 32 pages @ 256 bytes
			ExtEE_24C128		= 0x03,		// Siemens ExtEE_24C128 16Kb; 64 pages @ 256 bytes
			ExtEE_24C256		= 0x04,		// Siemens ExtEE_24C256 32Kb; 128 pages @ 256 bytes
			ExtEE_24C512		= 0x05,		// Siemens ExtEE_24C512 64Kb; 256 pages @ 256 bytes
			ExtEE_24C1024		= 0x06,		// Siemens ExtEE_24C1024 128Kb; 512 pages @ 256 bytes
		}

		#endregion
		#region Public Properties

		public DeviceFamily Family {
			get {
				// Bits 8-15 give the family.
				return (DeviceFamily)((m_deviceCode >> 8) & 0xFF);
			}
		}

		public int Id {
			get {
				// Bits 0-7 give the model id; its meaning depends on Family.
				return (m_deviceCode & 0xFF);
			}
		}

		public int Code {
			get {
				return m_deviceCode;
			}
		}

		#endregion
		#region Public Methods (Overrides)

		public override string ToString()
		{
			// Each family casts Id to its own enum, so the same number names different chips.
			switch (Family) {
				case DeviceFamily.None:
					return String.Format(CultureInfo.InvariantCulture, "{0}", Family);
				case DeviceFamily.AVR:
					return String.Format(CultureInfo.InvariantCulture, "{0}", (DeviceIdAVR)Id);
				case DeviceFamily.PIC:
					return String.Format(CultureInfo.InvariantCulture, "{0}", (DeviceIdPIC)Id);
				case DeviceFamily.CardsExtEE_24C:
					return String.Format(CultureInfo.InvariantCulture, "{0}", (DeviceIdCardsExtEE_24C)Id);
				default:
					// Unknown families fall back to the type name.
					return base.ToString();
			}
		}

		#endregion
		#region Public Constructor

		public ProgramDevice(int deviceCode)
		{
			// Taken as given; no check that family and id are known values.
			m_deviceCode = deviceCode;
		}

		public ProgramDevice(DeviceIdAVR deviceId)
		{
			// AVR is family 0x01, so AT90S8515 gives 0x0103.
			m_deviceCode = 0x0100 | (int)deviceId;
		}

		public ProgramDevice(DeviceIdPIC deviceId)
		{
			// PIC is family 0x02, so PIC16F628 gives 0x0203.
			m_deviceCode = 0x0200 | (int)deviceId;
		}

		public ProgramDevice(DeviceIdCardsExtEE_24C deviceId)
		{
			// Card family 0x03, so ExtEE_24C64 gives 0x0302.
			m_deviceCode = 0x0300 | (int)deviceId;
		}

		#endregion
		#region Private Fields

		private int				m_deviceCode;

		#endregion
	}
}
