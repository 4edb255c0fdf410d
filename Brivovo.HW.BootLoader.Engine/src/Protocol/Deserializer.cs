using System;
using System.IO;

namespace Brivovo.HW.BootLoader.Engine.Protocol
{
	/// <summary>
	/// Deserializer is used to convert the binary input into records.
	/// </summary>
	public sealed class Deserializer : Formatter
	{
		/// <summary>
		/// The transform must be the decryptor matching the sender's encryptor. If the decrypted
		/// signature differs from frameSignature, DeserializeFrame throws BadSignature.
		/// </summary>
		public Deserializer(System.Security.Cryptography.ICryptoTransform cryptoTransform, long frameSignature)
			: base(cryptoTransform, frameSignature)
		{
		}

		/// <summary>
		/// Deserializes EncryptedFrame from a specified stream.
		/// </summary>
		/// <param name="inputStream">Any readable stream containing data.</param>
		/// <returns>Returns EncryptedFrame loaded from the stream.</returns>
		/// <exception cref="ArgumentNullException">Thrown when inputStream is null.</exception>
		/// <exception cref="LoaderException">
		/// Thrown when frame is incorrectly marked, has garbage or has wrong CRC.
		/// </exception>
		public EncryptedFrame DeserializeEncryptedFrame(System.IO.Stream inputStream)
		{
			if(null == inputStream)
				throw new ArgumentNullException("inputStream");

			// Reads the payload size
			int framePayloadSize = inputStream.ReadByte() << 8;
			// The size field counts the payload plus the two CRC bytes, hence the subtraction. For
			// example, 0x00 0x12 gives 18, so 16 payload bytes follow. A stream that ends here
			// yields -1 twice, giving -259, which the range check rejects.
			framePayloadSize += inputStream.ReadByte();
			framePayloadSize -= 2;

			// An out-of-range size is reported as BadCRC. The drop-off calls Read once for size+2
			// bytes, so a short read can leave part of the bad frame in the stream.
			if((framePayloadSize < MinSizeOfFramePayload)
				|| (MaxSizeOfFramePayload < framePayloadSize))
			{
				//	Not log the garbage of the frame
				byte[] frameGarbage = new byte[Math.Max(framePayloadSize + 2, 0)];

				//	Safely drop off the bad frame
				inputStream.Read(frameGarbage, 0, frameGarbage.Length);

				// Not log the garbage

				throw new LoaderException(LoaderException.ExceptionReason.BadCRC);
			}

			// The CRC covers the payload bytes only, not the size field.
			UInt16 crc = 0;

			//	Read the payload, the last record in the payload must be the EOF record
			byte[] framePayload = new byte[framePayloadSize];
			for(int i = 0; i < framePayloadSize; i++)
			{
				// _ReadByte throws TimeoutException at end of stream, so a truncated frame never
				// yields a partial payload.
				byte curChar = _ReadByte(inputStream);
				framePayload[i] = curChar;
				crc = CRC(curChar, crc);
			}

			// Tricky but this is the standard CRC calculation procedure
			// to affect crc by lenght field with corresponding value
			crc = CRC(0x00, crc);
			// Serializer feeds the same two zero bytes. Both ends must keep this step, or every
			// frame fails the comparison below.
			crc=CRC(0x00, crc);
			
			//	Read a CRC and compare it
			UInt16 expectedCRC = (UInt16) (_ReadByte(inputStream) << 8);
			// The CRC is sent high byte first.
			expectedCRC += _ReadByte(inputStream);

			if(expectedCRC != crc)
				throw new LoaderException(LoaderException.ExceptionReason.BadCRC);

			// The EncryptedFrame constructor copies framePayload, so this buffer is not shared
			// with the result.
			return new EncryptedFrame(framePayload, crc);
		}

		/// <summary>
		/// Converts the encrypted frame into simple frame.
		/// Records are converted until the end-of-frame record or the end of the payload.
		/// </summary>
		/// <param name="encryptedFrame">Encrypted frame to convert.</param>
		/// <returns>Returns deserialized frame.</returns>
		/// <exception cref="LoaderException">
		/// Thrown when the frame signature doesn't match.
		/// </exception>
		public Frame DeserializeFrame(EncryptedFrame encryptedFrame)
		{
			Stream frameBody;
			byte[] decryptedData;

			// Decrypt content of the frame
			if(null != CryptoTransform)
			{
				// Due to decryption the payload is copied, so let decrypt to another
				// array buffer. This doubles memory allocation for frame. If not decrypted,
				// the frame data is not copied.
				decryptedData = new byte[encryptedFrame.PayloadSize];
				// The whole payload is decrypted in one call, so its length must be a multiple of
				// the block size or TransformBlock throws. A CBC transform carries chaining state
				// between calls, so frames must be decrypted in the order they were encrypted.
				CryptoTransform.TransformBlock(
					encryptedFrame.GetPayload(), 0,
					decryptedData.Length,
					decryptedData,0);
				frameBody = new MemoryStream(decryptedData);
			}
			else
			{
				// Without a transform the payload array is wrapped, not copied. The body reads the
				// EncryptedFrame's own buffer.
				frameBody = new MemoryStream(encryptedFrame.GetPayload());
			}

			// The first four bytes are the big-endian device signature. A body shorter than four
			// bytes throws TimeoutException.
			long frameSignature = _DeserializeFrameSignature(frameBody);
			
			if(frameSignature != this.FrameSignature)
			{
				throw new LoaderException(LoaderException.ExceptionReason.BadSignature);
			}

			Frame frame = new Frame(frameSignature, null);
			// Parsing stops at the end-of-frame record, so anything after it, such as Serializer's
			// random padding, is ignored. A body that ends inside a record throws
			// TimeoutException.
			while(frameBody.Position < frameBody.Length)
			{
				Record rec = Deserialize(frameBody);
				frame.AddRecord(rec);
				if(Record.RecordType.EndOfFrame == rec.TypeOf)
					break;
			}
			return frame;
		}

		/// <summary>
		/// Deserializes the frame from a specified stream.
		/// If inputStream is empty or exhausted, the method doesn't block and returns, the frame is empty.
		/// </summary>
		/// <param name="inputStream">Any readable stream containing data.</param>
		/// <exception cref="InvalidOperationException">
		/// Thrown when inputStream has an unexpected data.
		/// </exception>
		public Frame DeserializeFrame(System.IO.Stream inputStream)
		{
			EncryptedFrame encryptedFrame = this.DeserializeEncryptedFrame(inputStream);
			return this.DeserializeFrame(encryptedFrame);
		}

		/// <summary>
		/// Converts binary data of specified stream into <see cref="Brivovo.HW.BootLoader.Engine.Protocol.Record"/>.
		/// </summary>
		/// <param name="inputStream">An input stream that provides record's data.</param>
		/// <returns>Returns created record.</returns>
		public static Record Deserialize(System.IO.Stream inputStream)
		{
			// Type values of 0x10 and above become a NonsenseRecord without consuming any further
			// bytes.
			byte data = _ReadByte(inputStream);
			int address, length;

			// Check for non-sense records
			if((byte) Record.RecordType.NonsenseBegin <= data)
				return new NonsenseRecord(data);

			// Type values 0x09 to 0x0F match no case and also end as a NonsenseRecord below.
			switch((Record.RecordType) data)
			{
			case Record.RecordType.EndOfFrame:
				return new EndOfFrameRecord();

            // Fall through
            case Record.RecordType.ReadStorage:
			case Record.RecordType.FlashPageErase:
			case Record.RecordType.FlashPagePrepare:
			case Record.RecordType.FlashPageProgram:
				// Reads five bytes: a 24-bit address and then a 16-bit length, both big-endian.
				_DeserializeAddressLength(inputStream, out address, out length);
				switch((Record.RecordType) data)
				{
					case Record.RecordType.FlashPageErase:
						return new FlashPageEraseRecord(address, length);
					case Record.RecordType.FlashPagePrepare:
						return new FlashPagePrepareRecord(address, length);
					case Record.RecordType.FlashPageProgram:
						return new FlashPageProgramRecord(address, length);
					case Record.RecordType.ReadStorage:	
						return new ReadStorageRecord(address, length);
				}
				break;
			
				// Fall throught
			case Record.RecordType.FlashPageData:
			case Record.RecordType.EepromSectionData:
				_DeserializeAddressLength(inputStream, out address, out length);
				
				// The buffer is sized by the wire length field, 0 to 65535 bytes, not by
				// MaxDataPageSize.
				byte[] pageOfData = new byte[length];
				// One Read must return the full length, and a short read is treated as a timeout.
				// On a MemoryStream body, a short read means the frame ended inside the record.
				int nBytesRead = inputStream.Read(pageOfData, 0, length);
				
				if(nBytesRead != length)
					throw new System.TimeoutException();				

				switch((Record.RecordType) data)
				{
					case Record.RecordType.FlashPageData:
						return new FlashPageDataRecord(address, length, pageOfData);
					case Record.RecordType.EepromSectionData:
						return new EepromSectionDataRecord(address, length, pageOfData);
				}
				break;

			case Record.RecordType.LockBits:
			{
				// The five bytes are one lock-bits byte followed by the four random bytes that
				// Serializer writes for a LockBitsRecord.
				byte[] lockBitsRecord = new byte[5];
				int cgBytes = inputStream.Read(lockBitsRecord, 0, lockBitsRecord.Length);
				if(cgBytes != lockBitsRecord.Length)
					throw new System.TimeoutException();
				return new LockBitsRecord(lockBitsRecord[0], lockBitsRecord, 1, lockBitsRecord.Length-1);
			}

			case Record.RecordType.Reset:
			{
				// Exactly five bytes are read. Serializer writes a ResetRecord's GetRandomData, so
				// that array must also be five bytes long.
				byte[] resetData = new byte[5];
				int cgBytes = inputStream.Read(resetData, 0, resetData.Length);
				if(cgBytes != resetData.Length)
					throw new System.TimeoutException();
				return new ResetRecord(resetData, 0, resetData.Length);
			}
		}

			return new NonsenseRecord(data);
		}

		/// <summary>
		/// Deserializes response data of a specified stream.
		/// </summary>
		/// <param name="inputStream">Any readable stream containing data.</param>
		/// <returns>Returns response.</returns>
		/// <exception cref="ArgumentNullException">Thrown when inputStream is null.</exception>
		/// <exception cref="LoaderException">
		/// Thrown when response is incorrectly marked, has garbage or has wrong CRC.
		/// </exception>
		public static byte[] DeserializeResponseData(System.IO.Stream inputStream)
		{
			// Same layout as a frame, but without decryption, signature or upper size bound. Only
			// a negative size is rejected.
			if(null == inputStream)
				throw new ArgumentNullException("inputStream");

			// Reads the response size, which includes crc word in the last two bytes
			int framePayloadSize = inputStream.ReadByte() << 8;
			framePayloadSize += inputStream.ReadByte();
			framePayloadSize -= 2;

			if(framePayloadSize < 0)
			{
				// Drop off the garbage, do not log it.
				byte[] frameGarbage = new byte[Math.Max(framePayloadSize + 2, 0)];
				// A negative size means the size field was 0 or 1, so at most one byte is dropped:
				// Max(-2+2,0)=0 and Max(-1+2,0)=1.
				inputStream.Read(frameGarbage, 0, frameGarbage.Length);

				throw new LoaderException(LoaderException.ExceptionReason.BadCRC);
			}

			UInt16 crc = 0;

			// Read the response body
			byte[] responseData = new byte[framePayloadSize];

			// Calculate CRC
			for(int i = 0; i < framePayloadSize; i++)
			{
				byte curChar = _ReadByte(inputStream);
				responseData[i] = curChar;
				crc = CRC(curChar, crc);
			}

			// Tricky but this is the standard CRC calculation procedure
			// to affect crc by lenght field with corresponding value (always 0)
			crc = CRC(0x00, crc);
			// Must match the two zero bytes that SerializeResponseData feeds after the data.
			crc=CRC(0x00, crc);

			// Read CRC and compare it
			UInt16 expectedCRC = (UInt16) (_ReadByte(inputStream) << 8);
			expectedCRC += _ReadByte(inputStream);

			if(expectedCRC != crc)
				throw new LoaderException(LoaderException.ExceptionReason.BadCRC);

			return responseData;
		}

		private static void _DeserializeAddressLength(System.IO.Stream inputStream, 
			out int address, out int length)
		{
			// Example: the bytes 01 20 00 00 80 give address 0x012000 and length 128. A missing
			// byte throws TimeoutException.
			address = _ReadByte(inputStream) << 16;
			address += _ReadByte(inputStream) << 8;
			address += _ReadByte(inputStream);
			length = _ReadByte(inputStream) << 8;
			length += _ReadByte(inputStream);
		}

		/// <summary>
		/// Turns end of stream into TimeoutException, so a truncated body and a serial timeout are
		/// handled alike.
		/// </summary>
		private static byte _ReadByte(System.IO.Stream inputStream)
		{
			int nextByte = inputStream.ReadByte();
			if(-1 == nextByte)
				throw new System.TimeoutException();

			return (byte) nextByte;
		}

		/// <summary>
		/// The big-endian 32-bit value is held in a long, so it always lies in 0..0xFFFFFFFF. A
		/// configured signature outside that range never matches.
		/// </summary>
		private static System.Int64 _DeserializeFrameSignature(System.IO.Stream inputStream)
		{
			System.Int64 signature = 0;
			signature += ((System.Int64) _ReadByte(inputStream)) << 24;
			signature += ((System.Int64) _ReadByte(inputStream)) << 16;
			signature += ((System.Int64) _ReadByte(inputStream)) << 8;
			signature += (System.Int64) _ReadByte(inputStream);

			return signature;
		}
	}
}
