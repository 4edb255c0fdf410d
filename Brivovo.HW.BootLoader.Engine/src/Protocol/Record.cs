using System;
using System.Globalization;

namespace Brivovo.HW.BootLoader.Engine.Protocol
{
	/// <summary>
	/// Represents an loader protocol command/data that is packed into frames, executed
	/// by target devices.
	/// </summary>
	public abstract class Record
	{
		/// <summary>
		/// Defines record types.
		/// </summary>
		public enum RecordType
		{
			/// <summary>
			/// Controls that frame does not contain any records. It may contain garbage or
			/// it can be just a ping event.
			/// </summary>
			EndOfFrame,

			/// <summary>
			/// This record erases page of a target device.
			/// </summary>
			FlashPageErase,

			/// <summary>
			/// Some devices require erase operation before a page is programmed. Also a special
			/// data can be prepared and written directly to flash-like memory.
			/// </summary>
			FlashPagePrepare,

			/// <summary>
			/// This record brings memory page data from host to target device.
			/// </summary>
			FlashPageData,

			/// <summary>
			/// This record performs programming of prepared data in memory page.
			/// This record must follow FlashPageData or FlashPageGarbage or FlashPageErase.
			/// </summary>
			FlashPageProgram,

			/// <summary>
			/// This is a data section that should be filled with data.
			/// </summary>
			EepromSectionData,
			

			/// <summary>
			/// Sets fuses of a device.
			/// </summary>
			LockBits,

			/// <summary>
			/// Begin the loaded software execution.
			/// </summary>
			Reset,

         /// <summary>
         /// Values 0..8 are sent as the record's single type byte, so reordering or inserting
         /// members changes the wire format.
         /// </summary>
         ReadStorage,

			/// <summary>
			/// Nonsense records begin with this ID
			/// </summary>
			NonsenseBegin = 0x10,

			/// <summary>
			/// Nonsense records end with this ID
			/// </summary>
			NonsenseEnd = 0xFF
		}

		/// <summary>
		/// Gets the record type of the record.
		/// </summary>
		public RecordType TypeOf { get { return _type; } }
		private RecordType _type = RecordType.EndOfFrame;

		protected Record(RecordType type)
		{
			_type = type;
		}
	}


   /// <summary>
   /// Represents a record that has a data field.
   /// </summary>
   public abstract class AddressLengthRecord : Record
   {
		/// <summary>
		/// Gets start address for the record.
		/// The goal of this field is implementation dependent.
		/// </summary>
      public int Address
      {
         get { return _address; }
      }
      private int _address;
		
		/// <summary>
		/// Gets length of the data for record. The goal of this field
		/// is implementation dependent.
		/// </summary>
      public int Length
      {
         get { return _length; }
      }
      private int _length;

      /// <summary>
      /// Values are stored unchecked. Serializer sends only the low 24 bits of the address and the
      /// low 16 bits of the length, so a length of 65536 goes out as 0.
      /// </summary>
      protected AddressLengthRecord(RecordType type, int address, int length)
         : base(type)
      {
         _address = address;
         _length = length;
      }
   }

   /// <summary>
   /// Represents a record that has a data portion.
   /// This base class provides copying of data during instantiating.
   /// </summary>
   public abstract class AddressLengthDataRecord : AddressLengthRecord
   {
		/// <summary>
		/// Returns contents of the record.
		/// </summary>
		public byte[] GetData()
		{
			// Returns the internal copy, not a fresh one. Changes made through it alter what
			// Serializer writes.
			return _data;
		}
		private byte[] _data;

      protected AddressLengthDataRecord(RecordType type, int address, int length, byte[] data)
         : base(type, address, length)
      {
         if(null == data)
            throw new ArgumentNullException("data");
         // Length is not checked against data.Length. Serializer writes Length in the header and
         // all of data after it, while Deserializer reads back only Length bytes.
         _data = new byte[data.Length];
         Array.Copy(data, _data, data.Length);
      }
   }

	/// <summary>
	/// This is mandatory at the end of every frame.
	/// A frame may have no data at all.
	/// </summary>
	public class EndOfFrameRecord : Record
	{
		/// <summary>
		/// Serialized as the single type byte 0x00 with no fields.
		/// </summary>
		public EndOfFrameRecord()
			: base(RecordType.EndOfFrame)
		{
		}

		public override String ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,
				"EndOfFrame");
		}
	}

	/// <summary>
	/// This record performs page erase.
	/// </summary>
	public class FlashPageEraseRecord : AddressLengthRecord
	{
		public FlashPageEraseRecord(int address, int length)
			: base(RecordType.FlashPageErase, address, length)
		{
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,
				"FlashPageErase({0},{1})", this.Address, this.Length);
		}
	}

	/// <summary>
	/// Some devices require a page to be erased before a page is programmed.
	/// The devices also may require a special data to be written directly to the flash memory.
	/// This record has an explicit data field.
	/// </summary>
	public class FlashPagePrepareRecord : AddressLengthRecord
	{
		/// <summary>
		/// Serialized as the type byte plus five header bytes. No data bytes follow.
		/// </summary>
		public FlashPagePrepareRecord(int address, int length)
			: base(RecordType.FlashPagePrepare, address, length)
		{
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,
				"FlashPagePrepare({0},{1})", this.Address, this.Length);
		}
	}

	/// <summary>
	/// This record fills the page buffer. Normaly in pair with FlashPageProgram, but the only
	/// FlashPageData can be written to extra memory page buffer.
	/// </summary>
	public class FlashPageDataRecord : AddressLengthDataRecord
	{
      /// <summary>
      /// Serialized as six header bytes followed by the data, so a 256-byte page takes 262 bytes.
      /// </summary>
      public FlashPageDataRecord(int address, int length, byte[] data) 
			: base(RecordType.FlashPageData, address, length, data)
		{
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,
				"FlashPageData({0},{1})", this.Address, this.Length);
		}
	}

	/// <summary>
	/// This record tells the device to do memory page programming. Some devices may have
	/// immediate page buffer, so the buffer loaded by the last frame will be programmed.
	/// All fields are target device implementation dependent.
	/// </summary>
	public class FlashPageProgramRecord : AddressLengthRecord
	{
		public FlashPageProgramRecord(int address, int length)
			: base(RecordType.FlashPageProgram, address, length)
		{
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,	
				"FlashPageProgram({0},{1})", this.Address, this.Length);
		}
	}

	/// <summary>
	/// This record similar to FlashPageData but for eeprom.
	/// </summary>
	public class EepromSectionDataRecord : AddressLengthDataRecord
	{
		/// <summary>
		/// Same wire layout as FlashPageData, with type value 5.
		/// </summary>
		public EepromSectionDataRecord(int address, int length, byte[] data)
			: base(RecordType.EepromSectionData, address, length, data)
		{
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture,	
				"EepromSectionData({0},{1})", this.Address, this.Length);
		}
	}

	/// <summary>
	/// Updates fuses and lock bits of a device.
	/// </summary>
	public class LockBitsRecord : Record
	{
		/// <summary>
		/// Gets a byte that defines fuses of a device.
		/// </summary>
		public byte LockBits
		{
			get { return _lockBits; }
		}
		private byte _lockBits;

		/// <summary>
		/// Returns contents of the record.
		/// </summary>
		public byte[] GetRandomData()
		{
			// Returns the internal array, which is four bytes with either constructor.
			return this._randomData;
		}
		private byte[] _randomData;

      /// <summary>
      /// Constructor for initializing the record with a random data.
      /// </summary>
      /// <param name="lockBits">A byte that defines fuses of a device.</param>
      /// <param name="random">Random number generator.</param>
      public LockBitsRecord(byte lockBits, Random random) : base(RecordType.LockBits)
      {
         // The four random bytes follow the lock-bits byte, making six bytes on the wire with the
         // type byte.
         if(random == null)
            throw new ArgumentNullException("random");

         _lockBits = lockBits;
         _randomData = new byte[4];
         random.NextBytes(_randomData);
      }

		/// <summary>
		/// Constructor for initializing the record from the specified array of bytes.
		/// </summary>
		/// <param name="lockBits">A byte that defines fuses of a device.</param>
		/// <param name="randomData">Array of bytes.</param>
		/// <param name="randomDataOffset">Offset.</param>
		/// <param name="randomDataLength">Number of bytes.</param>
		public LockBitsRecord(byte lockBits, byte[] randomData, int randomDataOffset, int randomDataLength)
			: base(RecordType.LockBits)
		{
			_lockBits = lockBits;
			// Always four bytes. A shorter source leaves the rest zero, extra source bytes are
			// ignored, and a range past the array's end throws.
			_randomData = new byte[4];
			Array.Copy(randomData, randomDataOffset, _randomData, 0, 
				Math.Min(randomDataLength, _randomData.Length));
		}

		//	By convenience for traces
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, 
				"LockBits({0})", this.LockBits);
		}
	}
}
