/*
 * Reads and writes Intel hex text, one record per line. IntelHexRecord parses a line of the form
 * ':', length, 4-digit address, type, data bytes and checksum, all as hex pairs. It rejects any
 * line whose byte sum is not 0 modulo 256. ToString builds the same form and appends the checksum
 * that makes the sum 0. IntelHexWriter writes each record's ToString as a line. IntelHexReader
 * parses one line per call and reports failures with the line number.
 */
using System;
using System.Globalization;
using System.Text;
using System.IO;

namespace Brivovo.HW.Shared.CommonLib
{
	/// <summary>
	/// Provides methods to write Intel hex records to a stream.
	/// </summary>
	public class IntelHexWriter : StreamWriter
	{
		public IntelHexWriter(Stream destinationStream) : base(destinationStream)
		{
		}

		public void WriteRecord(IntelHexRecord hexRecord)
		{
			WriteLine(hexRecord.ToString());
		}
	}

	/// <summary>
	/// Provides methods and properties to create single Intel hex records.
	/// </summary>
	public class IntelHexRecord
	{
		public enum TypeOfRecord
		{
			DataRecord = 0,
			EndOfFile = 1,
			ExtendedSegmentAddress = 2,
			ExtendedLinearAddress = 4,
		};

		private uint m_nAddress;
		private TypeOfRecord m_nTypeOfRecord;
		/// <summary>
		/// This is a constant 16; the constructors do not check data lengths against it.
		/// </summary>
		public static uint MaxDataLength
		{
			get { return 16; }
		}
		/// <summary>
		/// The empty default keeps GetData non-null when the three-argument constructor receives
		/// null data.
		/// </summary>
		private byte[] m_arDataBuffer = new byte[0];

		public IntelHexRecord(String record)
		{
			if(record == null)
				throw new ArgumentNullException("record");
			// Eleven characters is the shortest valid record: the colon plus 2 length, 4 address,
			// 2 type and 2 checksum digits.
			if(record.Length < 11)
				throw new FormatException("String is to short.");
			if(record[0] != ':')
				throw new FormatException("':' expected.");

			uint crc = 0;
			byte dataLength = ReadByteWithCRC(record, 1, ref crc);
			// For example, a record with 16 data bytes must be 11 + 32 = 43 characters long.
			if(record.Length != 11 + dataLength*2)
				throw new FormatException("Invalid length of string.");

			m_nAddress = ReadWordWithCRC(record, 3, ref crc);

			m_nTypeOfRecord = (TypeOfRecord)ReadByteWithCRC(record, 7, ref crc);
			if(m_nTypeOfRecord != TypeOfRecord.DataRecord && m_nTypeOfRecord != TypeOfRecord.EndOfFile && m_nTypeOfRecord != TypeOfRecord.ExtendedSegmentAddress && m_nTypeOfRecord != TypeOfRecord.ExtendedLinearAddress)
				throw new FormatException("Unknown type of record.");

			m_arDataBuffer = new byte[dataLength];
			for(int i=0;i<dataLength;++i)
			{
				m_arDataBuffer[i] = ReadByteWithCRC(record, 9+2*i, ref crc);
			}
			// The checksum byte is added to the running sum, so a valid line ends at a multiple of
			// 256. For ':00000001FF', 0x01 + 0xFF = 0x100 and the low byte is 0.
			ReadByteWithCRC(record, 9+2*dataLength, ref crc);

			if((crc & 0xff) != 0)
				throw new FormatException("Invalid CRC.");
		}

		public IntelHexRecord(TypeOfRecord recordType, uint address, byte[] data)
		{
			m_nTypeOfRecord = recordType;
			m_nAddress = address;
			if(null != data)
			{
				m_arDataBuffer = new byte[data.Length];
				data.CopyTo(m_arDataBuffer, 0);
			}
		}

		public IntelHexRecord(TypeOfRecord recordType, uint address, byte[] data, uint offset, uint length)
		{
			m_nTypeOfRecord = recordType;
			m_nAddress = address;
			m_arDataBuffer = new byte[length];
			Array.Copy(data, offset, m_arDataBuffer, 0, length);
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder(":");
 
			uint crc = 0;
			byte[] data = GetData();

			// Only the low 16 bits of Address are written, because of the ushort cast.
			WriteByteWithCRC(stringBuilder, (byte)data.Length, ref crc);
			WriteWordWithCRC(stringBuilder, (ushort)Address, ref crc);
 
			WriteByteWithCRC(stringBuilder, (byte)RecordType, ref crc);

			for(int i=0;i<data.Length;++i)
			{
				WriteByteWithCRC(stringBuilder, data[i], ref crc);
			}

			// The checksum is 256 minus the sum, truncated to a byte. For an end-of-file record
			// the sum is 1, giving FF. A sum above 256 wraps in uint, and the byte cast still
			// leaves the low byte of its negation.
			WriteByteWithCRC(stringBuilder, (byte)(crc>0?256-crc:0), ref crc);

			return stringBuilder.ToString();
		}

		public uint Address
		{
			get { return m_nAddress; }
		}

		public uint ExtendedAddress
		{
			// The first two data bytes are read high byte first: 0x12, 0x34 gives 0x1234. Data
			// with fewer than two bytes throws IndexOutOfRangeException.
			get { return (uint)GetData()[0]<<8 | GetData()[1]; }
		}

		public TypeOfRecord RecordType
		{
			get { return m_nTypeOfRecord; }
		}

		/// <summary>
		/// Returns the record's own buffer, so changes to it show up in ToString and
		/// ExtendedAddress.
		/// </summary>
		public byte[] GetData()
		{
			return m_arDataBuffer;
		}

		#region Helper methods

		private static byte ReadByteWithCRC(string sourceText, int nPosition, ref uint nCRC)
		{
			// Non-hex digits make Convert.ToByte throw, which the constructor lets propagate.
			byte nValue = Convert.ToByte(sourceText.Substring(nPosition, 2), 16);
			nCRC += nValue;
			return nValue;
		} // ReadByteWithCRC

		private static ushort ReadWordWithCRC(string sourceText, int nPosition, ref uint nCRC)
		{
			// Get first byte
			byte highByte = ReadByteWithCRC(sourceText, nPosition, ref nCRC);
 
			// Second
			byte lowByte = ReadByteWithCRC(sourceText, nPosition + 2, ref nCRC);
 
			//Word
			ushort word = (ushort)(highByte << 8);
			// The high byte comes first, as in the record text, so the digits 1234 give 0x1234.
			word += lowByte;
 
			return word;
		} // ReadWordWithCRC

		private static void WriteByteWithCRC(StringBuilder stringBuilder,byte data,ref uint crc)
		{
			// Pads to two uppercase hex digits, so 0x0A becomes '0A'.
			if(data > 15) stringBuilder.AppendFormat("{0:X}",data); else stringBuilder.AppendFormat("0{0:X}",data);
			crc += data;
		}

		private static void WriteWordWithCRC(StringBuilder stringBuilder,ushort data,ref uint crc)
		{
			WriteByteWithCRC(stringBuilder,(byte)(data >> 8),ref crc);
			WriteByteWithCRC(stringBuilder,(byte)(data & 0xFF),ref crc);
		}
		#endregion
	} // class IntelHexRecord

	/// <summary>
	/// Provides methods and properties to read Intel hex records from a stream.
	/// </summary>
	public class IntelHexReader : StreamReader
	{
		private int m_nCurrentLine = 0;
		public int LineNumber
		{
			get { return m_nCurrentLine; }
		}

		public IntelHexReader(Stream sourceStream) : base(sourceStream)
		{
		}

		public IntelHexRecord ReadRecord()
		{
			try
			{
				// The counter is incremented before reading, so LineNumber is 1-based and names
				// the failing line. At end of stream ReadLine returns null; the record constructor
				// then throws ArgumentNullException, which surfaces here as a FormatException.
				m_nCurrentLine++;
				string strHexLine = ReadLine();
				return new IntelHexRecord(strHexLine);
			}
			catch(Exception exception)
			{
				throw new FormatException(String.Format(CultureInfo.InvariantCulture, "Invalid hex line # {0}.",LineNumber),exception);
			}
		}
	}
} // namespace // Brivovo.HW.Shared.CommonLib
