using System;
using System.IO;

namespace Brivovo.HW.BootLoader.Engine
{
	/// <summary>
	/// Misc utility functions.
	/// </summary>
	public sealed class MiscUtils
	{
		/// <summary>
		/// The private constructor keeps the class from being instantiated, since it holds only
		/// static helpers.
		/// </summary>
		private MiscUtils()
		{
		}

		/// <summary>
		/// Converts input Intel HEX stream into binary.
		/// </summary>
		/// <param name="streamOfHexFirmware">Input stream that contains Intel HEX in ASCII.</param>
		/// <returns>Returns Output stream that contains binary data of firmware.</returns>
		public static Stream ConvertFirmwareHexToBinary(Stream streamOfHexFirmware)
		{
			string szHexFirmware = new StreamReader(streamOfHexFirmware).ReadToEnd();
			Stream streamFirmware = new MemoryStream();
			// Each pair of characters becomes one byte, e.g. "0AFF" gives 0x0A, 0xFF. Line breaks,
			// colons or an odd length make Substring or Convert.ToByte throw.
			for(int i = 0; i < szHexFirmware.Length; i += 2)
			{
				string szNextTwoChars = szHexFirmware.Substring(i, 2);
				byte newByte = Convert.ToByte(szNextTwoChars, 16);
				streamFirmware.WriteByte(newByte);
			}

			streamFirmware.Seek(0L, System.IO.SeekOrigin.Begin);
			return streamFirmware;
		}
	}
}
