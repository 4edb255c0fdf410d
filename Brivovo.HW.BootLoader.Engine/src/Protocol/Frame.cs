using System;
using System.Collections;
using System.Collections.Generic;

namespace Brivovo.HW.BootLoader.Engine.Protocol
{
	/// <summary>
	/// Represents a single frame that is transferred in a single bus transaction between a host
	/// and a target device. Frame has an embedded signature, a header, a records collection
	/// and an embedded end-of-frame record and a control bytes.
	/// </summary>
	
	public class Frame
	{
		/// <summary>
		/// Initializes new instance of the class.
		/// </summary>
		/// <param name="records">Collection to initialle the frame with.</param>
      /// <param name="signature">Signature of a device on a bus.</param>
		public Frame(long signature, IEnumerable<Record> records = null)
		{
			// Records are copied into an internal list, and a null sequence leaves the frame
			// empty. No end-of-frame record is added. Without one, a receiver parses any padding
			// bytes after the last record as records.
			_signature = signature;
         if(null != records)
            _listOfRecords.AddRange(records);
		}

		/// <summary>
		/// Gets a signature of a device of a bus in this frame.
		/// </summary>
		/// <remarks>A signature is composed from bus language id and a bus address of a device.</remarks>
		public Int64 Signature
		{
			get { return _signature; }
		}

		/// <summary>
		/// Gets the records collection of the frame.
		/// </summary>
		public IList<Record> Records
		{
			// The live list is returned, so callers can add, remove or reorder records directly.
			get { return _listOfRecords; }
		}

		/// <summary>
		/// Adds a specified record to the end of a collection.
		/// </summary>
		/// <param name="record">Record to add.</param>
		public void AddRecord(Record record)
		{
			_listOfRecords.Add(record);
		}

		/// <summary>
		/// Adds the elements of a specified collection to the end of the current frame.
		/// </summary>
		/// <param name="records">Collection to add.</param>
		public void AddRecords(IEnumerable<Record> records)
		{
			// A null collection throws ArgumentNullException from List.AddRange.
			_listOfRecords.AddRange(records);
		}

		private Int64 _signature;		
		private List<Record> _listOfRecords = new List<Record>();
	}
}
