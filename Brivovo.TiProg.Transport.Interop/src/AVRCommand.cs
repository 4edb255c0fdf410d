#region Using Directives

using System;
using System.IO;
using System.Globalization;

#endregion

namespace Brivovo.TiProg.Transport.Interop
{
	/// <summary>
	/// A command packet: a 16-bit code holding type and id, plus one typed payload.
	/// </summary>
	public sealed class AVRCommand
	{
		#region Public Types

		public enum VersionOfFormat
		{
			None		= 0x00,		// Isn't used.

			Version1	= 0x01,		// Version 1.

			Latest = Version1,		// The latest version of the format.

			Test		= 0xFF,		// Version 255. Isn't used. Reserved for tests.
		}

		#endregion
		#region Public Types

		public enum CmdType
		{
			None		= 0x00,		// Isn't used.

			Request		= 0x01,		// Request Word [ Cmd.ID ]
									// Request DWord [ Param ]
									// Request Byte [] ...

			Response	= 0x02,		// Original request without data.

			Status		= 0x03,		// Status Word [ Cmd.ID ]
									// Status DWord [ Param ]
									// Status Byte [] ...

			Debug		= 0x04,		// Debug Word [ Message.ID ]
									// Debug DWord [ Param.1 ]
									// Debug DWord [ Param.2 ]
		}

		public enum CmdId
		{
			None					= 0x00,		// Isn't used.

			GetStatus				= 0x01,		// Get the RS232 Transparent Translator status.

			EnableDebug				= 0x02,		// Enable/disable debug mode.

			GetHeader				= 0x03,		// Firmware header (image) request.

			SelectDevice			= 0x04,		// Select device for programming.

			EraseDevice				= 0x05,		// Erase device program memory.

			CreateDevice			= 0x06,		// Create device program memory page.

			ReadDevice				= 0x07,		// Read device program memory page.

			WriteDevice				= 0x08,		// Write device program memory page.

			CloseDevice				= 0x09,		// Close device for programming.

			SetClock				= 0x0A,		// Set clock frequency.

			SetMode					= 0x0B,		// Set device programming mode.

			SetTransparentMode		= 0x0C,		// Set RS232 Transparent Translator mode.
		}

		public enum CmdDataType
		{
			None		= 0x00,		// No data.

			Byte		= 0x01,		// Data as byte.

			Word		= 0x02,		// Data as word.

			DWord		= 0x03,		// Data as double word.

			Binary		= 0x04,		// Data as array.

			Error		= 0x05,		// Error.
		}

		#endregion
		#region Public Properties

		public CmdType Type {
			get {
				// The high byte of the code holds the type.
				return (CmdType)((m_commandCode >> 8) & 0xFF);
			}
		}

		public CmdId Id {
			get {
				// The low byte of the code holds the id.
				return (CmdId)(m_commandCode & 0xFF);
			}
		}

		public CmdDataType DataType {
			get {
				return m_dataType;
			}
		}

		public object Data {
			get {
				return m_data;
			}
		}

		#endregion
		#region Public Methods (Overrides)

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", Type, Id, DataType, Data);
		}

		#endregion
		#region Public Constructor

		public AVRCommand(CmdType type, CmdId id)
		{
			// Packs type into bits 8-15 and id into bits 0-7; Request with SetClock gives 0x010A.
			m_commandCode = (int)type << 8 | (int)id;

			// A new command carries no payload until SetData is called.
			m_data = null;
			m_dataType = CmdDataType.None;
		}

		#endregion
		#region Public Methods

		public void SetData(CmdDataType dataType, object data)
		{
			// Each data type converts the value to its fixed width, so later readers can cast Data
			// directly.
			switch (dataType) {
				case CmdDataType.None:
					if (data != null)
						throw new ArgumentException("Should be null.", "data");
					m_data = null;
					break;
				case CmdDataType.Byte:
					if (data == null)
						throw new ArgumentException("Shouldn't be null.", "data");
					// Convert throws on values that don't fit, such as 300 for a byte.
					m_data = Convert.ToByte(data, CultureInfo.InvariantCulture);
					break;
				case CmdDataType.Word:
					if (data == null)
						throw new ArgumentException("Shouldn't be null.", "data");
					m_data = Convert.ToUInt16(data, CultureInfo.InvariantCulture);
					break;
				case CmdDataType.DWord:
				// Error payloads share the 32-bit form with DWord.
				case CmdDataType.Error:
					if (data == null)
						throw new ArgumentException("Shouldn't be null.", "data");
					m_data = Convert.ToUInt32(data, CultureInfo.InvariantCulture);
					break;
				case CmdDataType.Binary:
					// A byte array is kept as given, not copied; null becomes an empty array.
					if (data != null)
						m_data = (byte[])data;
					else
						m_data = new byte[0];
					break;
				default:
					// An unknown type leaves the earlier data and type unchanged.
					throw new ArgumentException("Unknown type.", "dataType");
			}

			// Set only after the payload is accepted, so a failed call leaves the type as it was.
			m_dataType = dataType;
		}

		public void SetData(MemoryStream dataStream)
		{
			if (dataStream != null) {
				// ToArray copies the Length bytes from the stream's origin. This copy is what later
				// reads see, so further writes to the stream don't change the command.
				SetData(CmdDataType.Binary, dataStream.ToArray());
			}
			else {
				SetData(CmdDataType.Binary, null);
			}
		}

		#endregion
		#region Private Fields

		private int				m_commandCode;
		private CmdDataType		m_dataType;
		private object			m_data;

		#endregion
	}
}
