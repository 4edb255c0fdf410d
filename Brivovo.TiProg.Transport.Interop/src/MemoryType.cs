#region Using Directives


#endregion

namespace Brivovo.TiProg.Transport.Interop
{
	/// <summary>
	/// Memory kinds, stored in one byte of each page header.
	/// </summary>
	public enum MemoryType
	{
		None					= 0x00,		// Isn't used.

		Flash					= 0x01,		// Program memory.

		Eeprom					= 0x02,		// EEPROM memory.

		LockBits				= 0x03,		// Special memory for protecting device.

		FuseBits				= 0x04,		// Fuse bits (Special memory for protecting device.)

		Signature				= 0x05,		// Signature bits (Vendor Identification).
	}
}
