/*
 * Carries one page of device memory: its memory type, a 32-bit address, option flags, a data size
 * and a fixed 64-byte data buffer. SetData or the caller fills the buffer, and Serialize writes an
 * 8-byte header optionally followed by the whole buffer. Deserialize reads the same layout back
 * into this object, so both methods must keep the field order in step.
 */
#region Using Directives

using System;
using System.IO;
using System.Globalization;

#endregion

namespace Brivovo.TiProg.Transport.Interop
{
	public sealed class ProgramMemoryPage
	{
		#region Public Types

		[FlagsAttribute]
		public enum PageOptions
		{
			None					= 0x00,	// Isn't used.

			AddressContinue			= 0x01,	// Request continuing memory page address for erase operation.
		}

		#endregion
		#region Public Constants

		public static uint MaxDataSize {
			get {
				return 64;
			}
		}

		/// <summary>
		/// The header is 4 address bytes, 1 type byte, 1 options byte and 2 size bytes, which makes
		/// 8; adding the 64-byte buffer gives 72, the length Serialize writes when serializeBuffer
		/// is true.
		/// </summary>
		public static uint SizeOf {
			get {
				return 8 + MaxDataSize;
			}
		}

		#endregion
		#region Public Properties

		public MemoryType Type {
			get {
				return m_memoryType;
			}
		}

		public uint Address {
			get {
				return m_address;
			}
		}

		public uint DataSize {
			get {
				return m_dataSize;
			}

			set {
				if (value > MaxDataSize)
					throw new ArgumentException("Out of range.", "value");

				m_dataSize = value;
			}
		}

		public PageOptions Options {
			get {
				return m_options;
			}

			set {
				m_options = value;
			}
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// Returns the internal array itself, so a caller's writes change this page's data.
		/// </summary>
		public byte[] GetBuffer()
		{
			return m_buffer;
		}

		#endregion
		#region Public Constructor

		public ProgramMemoryPage(MemoryType memoryType, uint address, PageOptions pageOptions)
		{
			m_memoryType = memoryType;
			m_address = address;
			m_options = pageOptions;

			// Allocated once at full size; SetData and Deserialize reuse this array.
			m_buffer = new byte[MaxDataSize];
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// Only count is range-checked. Bytes past count keep their old values: after a 64-byte
		/// fill, SetData with count 10 leaves indexes 10 to 63 unchanged.
		/// </summary>
		public void SetData(byte[] buffer, uint offset, uint count)
		{
			if (count > MaxDataSize)
				throw new ArgumentException("Incorrect value.", "count");
			if (buffer == null)
				throw new ArgumentException("Null reference.", "buffer");

			Array.Copy(buffer, offset, m_buffer, 0, count);
			m_dataSize = count;
		}

		#endregion
		#region Public Methods (Overrides)

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, 
				"Type={0}, Addr=0x{1:X}, Size={2}, Options={3}",
				Type, Address, DataSize, Options);
		}

		#endregion
		#region Public Methods (I/O)

		public void Serialize(BinaryWriter binaryWriter, bool serializeBuffer)
		{
			if (binaryWriter == null)
				throw new ArgumentException("Null reference.", "binaryWriter");

			binaryWriter.Write(Address);
			binaryWriter.Write((byte)Type);
			binaryWriter.Write((byte)Options);
			binaryWriter.Write((ushort)DataSize);
			// All 64 buffer bytes go out whatever DataSize is, so every full record has the same
			// length.
			if (serializeBuffer)
				binaryWriter.Write(GetBuffer(), 0, (int)MaxDataSize);
		}

		public void Deserialize(BinaryReader binaryReader)
		{
			if (binaryReader == null)
				throw new ArgumentException("Null reference.", "binaryReader");

			m_address = binaryReader.ReadUInt32();
			m_memoryType = (MemoryType)binaryReader.ReadByte();
			m_options = (PageOptions)binaryReader.ReadByte();
			m_dataSize = binaryReader.ReadUInt16();
			// A port's stream hands over what has come so far, so reading goes on until the buffer is
			// full; a header alone (a read request) ends the stream with the buffer as it was.
			int countRead = 0, count;
			while (countRead < MaxDataSize && (count = binaryReader.Read(m_buffer, countRead, (int)MaxDataSize - countRead)) > 0)
				countRead += count;
		}

		#endregion
		#region Private Fields

		private MemoryType		m_memoryType;
		private uint			m_address;
		private uint			m_dataSize;

		private PageOptions		m_options;

		private byte[]			m_buffer;

		#endregion
	}
}
