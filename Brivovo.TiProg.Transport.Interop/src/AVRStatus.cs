#region Using Directives

using System;

#endregion

namespace Brivovo.TiProg.Transport.Interop
{
	/// <summary>
	/// Holds only the enums for programmer modes, clock choices and state flags.
	/// </summary>
	public sealed class AVRStatus
	{
		#region Public Types

		public enum Mode
		{
			/// <summary>
			/// Zero means the plain transparent path, not an unset mode.
			/// </summary>
			None = 0x00,		// Transparent path.
			HighReset = 0x01,	// ICSP high-voltage programming.
			LowReset = 0x02,	// ICSP low-voltage programming.
			PIC = 0x03,			// PIC-specific programming.
			AVR = 0x04,			// AVR-specific programming.
			FBUS = 0x05,		// FBUS software emulation.
			MBUS = 0x06,		// MBUS software emulation.
		}

		#endregion
		#region Public Types

		public enum Clock
		{
			/// <summary>
			/// Zero selects low-speed programming rather than no clock.
			/// </summary>
			None = 0x00,		// Use low-speed programming.
			Frequency3579KHz = 0x01,	// 3579 KHz CLKOUT.
			Frequency6000KHz = 0x02,	// 6000 KHz CLKOUT.
			Frequency7159KHz = 0x03,	// 7159 KHz CLKOUT.
			Frequency12000KHz = 0x04,	// 12000 KHz CLKOUT.
			Frequency14318KHz = 0x05,	// 14318 KHz CLKOUT.
			Custom = 0x06,		// User defined frequency.
		}

		#endregion
		#region Public Types

		/// <summary>
		/// State values are bits and may be combined, such as Debug with DeviceCreated.
		/// </summary>
		[Flags]
		public enum StateBits
		{
			None = 0x00,		// All bits cleared.

			Debug = 0x01,		// Debug at hardware port.

			DeviceCreated = 0x02,		// Program device created (and initialized).

			RemoteControlDisabled = 0x04,		// Remote control disabled.
		}

		#endregion
		#region Public Constructor

		public AVRStatus()
		{
		}

		#endregion
	}
}
