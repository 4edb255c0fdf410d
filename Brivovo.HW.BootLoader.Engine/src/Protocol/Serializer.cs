using System;
using System.Security.Cryptography;
using System.IO;

namespace Brivovo.HW.BootLoader.Engine.Protocol
{
	/// <summary>
	/// Serilizer performs conversion of data into binary image that will be transferred
	/// either to host or target device.
	/// </summary>
	public sealed class Serializer : Formatter
	{
		/// <summary>
		/// The encryptor keeps CBC state between calls, so frames must reach the receiver in the
		/// order this instance encrypted them.
		/// </summary>
		public Serializer(ICryptoTransform cryptoTransform, long frameSignature)
			: base(cryptoTransform, frameSignature)
		{
		}
		
		/// <summary>
		/// Saves the specified encrypted frame into the stream.
		/// </summary>
		/// <param name="encryptedFrame">Encrypted frame.</param>
		/// <param name="outputStream">An output stream.</param>
		/// <returns>Number of bytes written.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when encryptedFrame is null.</exception>
		public static int Serialize(System.IO.Stream outputStream, EncryptedFrame encryptedFrame)
		{
			// Precondition
			if(null == encryptedFrame)
				throw new System.ArgumentNullException("encryptedFrame");

			// The payload is written as stored, and the CRC is taken from the frame, not
			// recomputed.
			byte[] rawFrame = encryptedFrame.GetPayload();
			
			// Frame format is:
			//
			//		SD - start-of-frame delimiter is one-bit low on the line for certain period of time.
			//		Line-level timeout should grantee at least half a bit-period low. Note that ACK is 
			//		symmetric, and SD creates an edge that can be used for bit synchronization.
			//
			//		FrameSize - a two byte field.
			//
			//		N bytes of data
			//
			//		Integrity word - a two-byte field
			int frameSize = rawFrame.Length + 2; 

			// A null stream writes nothing but still returns the count, so callers can size a
			// frame without sending it.
			if(null != outputStream)
			{
				// FrameSize
				_WriteByte(outputStream, (byte)((frameSize >> 8) & 0xFF));
				_WriteByte(outputStream, (byte)(frameSize       & 0xFF));

				// Payload
				_WriteBytes(outputStream, rawFrame);
					
				// Integrity word
				_WriteByte(outputStream, (byte)((encryptedFrame.CRC >> 8) & 0xFF));
				_WriteByte(outputStream, (byte)(encryptedFrame.CRC & 0xFF));
			}

			// The count is the size field plus the payload plus the CRC. A 16-byte payload gives
			// frameSize 18 and returns 20.
			return 2 // Size
				+ frameSize;
 		}

		/// <summary>
		/// Encrypts and saves the specified frame into the stream.
		/// </summary>
		/// <param name="frame">Frame to save.</param>
		/// <param name="outputStream">An output stream</param>
		/// <returns>Number of bytes written.</returns>
		public int Serialize(System.IO.Stream outputStream, Frame frame)
		{
			// The order is signature, then records, then padding, then encryption, and the CRC is
			// taken last over the bytes as sent. The receiver checks it before decrypting.
			System.IO.MemoryStream frameBody = new System.IO.MemoryStream();

			// Serialize the signature
			_SerializeFrameSignature(frameBody, frame.Signature);

			// Serialize raw frame body
			foreach(Record rec in frame.Records)
				Serialize(frameBody, rec);
	
			// Null the CRC
			UInt16 crc = 0;
			// Buffer that contains the signiture bytes and records
			byte[] frameBytes = frameBody.GetBuffer();
			// Length of the data with signiture bytes and with diferent 
			// records
			int frameBodySize = (int) frameBody.Length;
         
			if(null != this.CryptoTransform)
			{
				// Due to crypto device block size is larger than a byte, the frame should
				// be adjusted so that the rest of frame size divided on cryptoblock size

				// Number of garbages
				int restOfDivision = frameBodySize % this.CryptoTransform.OutputBlockSize;
				// Example: a 267-byte body with an 8-byte block leaves a remainder of 3, so 5
				// random bytes are appended to reach 272.
				if(0 != restOfDivision) 
				{
					// The adjustitng count of bytes of a frame. Padding frame data with the random
               // bytes
					for(int cgBytes = this.CryptoTransform.OutputBlockSize-restOfDivision; 0 < cgBytes; cgBytes--)
						// Here we use random to fill the frame garbage with a more random data
						_WriteByte(frameBody, (byte) this.Random.Next(256));

					// Recalculate to get the actual value
					frameBytes = frameBody.GetBuffer();
					// GetBuffer can be longer than Length, so frameBodySize, not the buffer
					// length, bounds everything that follows.
					frameBodySize = (int) frameBody.Length;
				}

				// Encrypt the frame body
				if(null != outputStream)
				{
					// Encryption runs only when there is an output stream, so the CBC state
					// advances only for frames actually written. With a null stream, the CRC and
					// count are computed over plaintext.
					frameBytes = new byte[frameBodySize];
					this.CryptoTransform.TransformBlock(
						frameBody.GetBuffer(), 0, frameBodySize, 
						frameBytes, 0);
				}
			}
			// else indifferent content of frameBody will be stored into the final stream.

			for(int cgBytes = 0; cgBytes < frameBodySize; cgBytes++)
				crc = Formatter.CRC(frameBytes[cgBytes], crc);

			// Tricky but this is the standard CRC calculation procedure
			// to affect crc by lenght field with corresponding value
			crc = Formatter.CRC(0x00, crc);
			// Must match the two zero bytes that Deserializer feeds after the payload.
			crc = Formatter.CRC(0x00, crc);

			// Only frameBodySize bytes are copied, so spare capacity in the MemoryStream buffer is
			// never sent.
			EncryptedFrame rawFrame = new EncryptedFrame(frameBytes, 0, frameBodySize, crc);

			return Serialize(outputStream, rawFrame);
		}

		/// <summary>
		/// Saves the specified record into the stream.
		/// </summary>
		/// <param name="record">Record to save.</param>
		/// <param name="outputStream">An output stream.</param>
		/// <returns>Number of bytes written.</returns>
		public static int Serialize(System.IO.Stream outputStream, Record record)
		{
			// Precondition
			if(record == null)
				throw new System.ArgumentNullException("record");

			// serialize record
			_WriteByte(outputStream, (byte)record.TypeOf);
			int written = 1;

			// Types not listed here, such as EndOfFrame, write only the type byte.
			switch(record.TypeOf)
			{
				case Record.RecordType.FlashPageErase:
				case Record.RecordType.FlashPagePrepare:
				case Record.RecordType.FlashPageProgram:
				case Record.RecordType.ReadStorage:
					written += _SerializeAddressLengthRecord(outputStream, 
                     (AddressLengthRecord)record);
					break;
               
				case Record.RecordType.FlashPageData:
               case Record.RecordType.EepromSectionData:
				{
					// The cast assumes the record's class matches its type. A mismatch throws
					// InvalidCastException.
					AddressLengthDataRecord dataRecord = (AddressLengthDataRecord)record;
					written += _SerializeAddressLengthRecord(outputStream, dataRecord);
					byte[] dataOfPage = dataRecord.GetData();
					// The whole data array is written, whatever the Length field says.
					_WriteBytes(outputStream, dataOfPage);
					written += dataOfPage.Length;
					break;
				}

				case Record.RecordType.LockBits:
				{
					LockBitsRecord lockBitsRecord = (LockBitsRecord) record;
					_WriteByte(outputStream, lockBitsRecord.LockBits);
					written += 1;

					byte[] garbageOfLockBitsRecord = lockBitsRecord.GetRandomData();
					_WriteBytes(outputStream, garbageOfLockBitsRecord);
					written += garbageOfLockBitsRecord.Length;
					break;
				}

				case Record.RecordType.Reset:
				{
					ResetRecord resetRecord = (ResetRecord) record;
					// Whatever GetRandomData returns is written, but Deserializer reads exactly
					// five bytes back for Reset.
					byte[] garbageOfResetRecord = resetRecord.GetRandomData();
					_WriteBytes(outputStream, garbageOfResetRecord);
					written += garbageOfResetRecord.Length;
					break;
				}
			}

			return written;
		}		

		/// <summary>
		/// Saves the specified response data into the stream.
		/// </summary>
		/// <param name="responseData">Response data to save.</param>
		/// <param name="outputStream">An output stream.</param>
		/// <returns>Number of bytes written.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when responseData is null.</exception>
		public static int SerializeResponseData(System.IO.Stream outputStream, byte[] responseData)
		{
			// Responses are never encrypted and carry no signature.
			if(null == responseData)
				throw new System.ArgumentNullException("responseData");

			// frame size, local data, crc

			// response size is sizeof(next_fields)
			int responseSize = responseData.Length + 2;

			// With a null stream only the count is returned, and no CRC is computed.
			if(outputStream != null)
			{
				// Serialize local data

				// size is sizeof(next_fields)
				_WriteByte(outputStream, (byte)((responseSize >> 8) & 0xFF));
				_WriteByte(outputStream, (byte)(responseSize      & 0xFF));

				// Null out crc
				UInt16 crc = 0;
				// The CRC is accumulated while writing and then completed with the two zero bytes
				// that Deserializer also feeds.
				crc = _WriteBytes(outputStream, responseData, crc);
				crc=Formatter.CRC(0x00, crc);
				crc=Formatter.CRC(0x00, crc);

				_WriteByte(outputStream, (byte)((crc >> 8) & 0xFF));
				_WriteByte(outputStream, (byte)(crc & 0xFF));
			}

			// Example: 3 data bytes give a responseSize of 5 and 7 bytes in all.
			return 2 + responseSize;
		}

		private static int _SerializeAddressLengthRecord(System.IO.Stream outputStream, 
			AddressLengthRecord addrLenRecord)
		{
			// Big-endian, keeping only the low 24 bits of the address and the low 16 bits of the
			// length.
			_WriteByte(outputStream, (byte)((addrLenRecord.Address >> 16) & 0xFF));
			_WriteByte(outputStream, (byte)((addrLenRecord.Address >> 8) & 0xFF));
			_WriteByte(outputStream, (byte)((addrLenRecord.Address >> 0) & 0xFF));
			_WriteByte(outputStream, (byte)((addrLenRecord.Length >> 8) & 0xFF));
			_WriteByte(outputStream, (byte)((addrLenRecord.Length >> 0) & 0xFF));
			return 5;
		}

		private static int _SerializeFrameSignature(System.IO.Stream outputStream, System.Int64 signature)
		{
			// Only the low 32 bits are sent, big-endian. A signature above 0xFFFFFFFF can never
			// match the 32-bit value the receiver reads.
			_WriteByte(outputStream, (byte)((signature >> 24) & 0xFFL));
			_WriteByte(outputStream, (byte)((signature >> 16) & 0xFFL));
			_WriteByte(outputStream, (byte)((signature >> 8) & 0xFFL));
			_WriteByte(outputStream, (byte)((signature >> 0) & 0xFFL));
			return 4;
		}

		/// <summary>
		/// A null stream means count-only mode, and every write helper skips silently.
		/// </summary>
		private static void _WriteByte(System.IO.Stream outputStream, byte data)
		{
			if(outputStream != null)
				outputStream.WriteByte(data);
		}

		private static void _WriteBytes(System.IO.Stream outputStream, byte[] data)
		{
			if(outputStream != null)
				outputStream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// The CRC covers the data only. Size bytes written before this call are not included.
		/// </summary>
		private static UInt16 _WriteBytes(System.IO.Stream outputStream, 
			byte[] data, UInt16 crc)
		{
			for (int i = 0; i < data.Length; i++)
				crc = Formatter.CRC(data[i], crc);

			if(outputStream != null)
				outputStream.Write(data, 0, data.Length);

			return crc;
		}
	}
}
