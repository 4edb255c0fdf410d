using System;
using System.Security.Cryptography;

namespace Brivovo.HW.BootLoader.Engine.Protocol
{
	/// <summary>
	/// Formatter is a base class for specific serializers that make or parse
	/// sequences of protocol records.
	/// </summary>
	public abstract class Formatter
	{
		/// <summary>
		/// Random number generator, used to generate random garbage to pad records at the end of
		/// each frame, so that the frame crypto blocks always have fixed length
		/// </summary>
		private Random _random = new Random();

		/// <summary>
		/// Represents a response statuses.
		/// </summary>		
		public enum ResponseCode
		{
			/// <summary>
			/// No response was received.
			/// </summary>
			Unknown,
			
			/// <summary>
			/// A timeout was occured while reading a response.
			/// </summary>
			Timeout = -1,

			/// <summary>
			/// A request was executed successfully.
			/// </summary>
			Ok = 0x11,

			/// <summary>
			/// A request completed with bad integrity word.
			/// </summary>
			BadCRC = 0x22,

			/// <summary>
			/// A response contains additional data.
			/// </summary>
			Data = 0x44,
		}

		/// <summary>
		/// Gets the random number generator.
		/// </summary>
		public Random Random
		{
			get { return _random; }
			// A seeded generator can be set to make padding and random record bytes reproducible.
			// A null value fails on first use.
			set { _random = value; }
		}

		/// <summary> 
		/// Minimal size of <see cref="Brivovo.HW.BootLoader.Engine.Protocol.EncryptedFrame"/> payload
		/// in bytes. Payload of every frame should be at least this big.
		/// </summary>
		public static int MinSizeOfFramePayload { get { return 5; } }
		
		/// <summary>
		/// With the default of 256, the maximum payload is 10+256+1 = 267 bytes without a
		/// transform. With an 8-byte block it rounds up to 272.
		/// </summary>
		private int _maxDataPageSize = 256;
		
		/// <summary>
		/// Gets or sets the maximum data page size, that should fit into
		/// <see cref="Brivovo.HW.BootLoader.Engine.Protocol.EncryptedFrame"/> payload.
		/// </summary>
      public int MaxDataPageSize
		{
			get { return _maxDataPageSize; }
			set 
			{
				// The limit is recomputed at once, so it stays consistent with the current
				// transform.
				_maxDataPageSize = value;
				_maxSizeOfFramePayload = _CalculateMaxSizeOfFramePayload();
			}
		}

		/// <summary>
		/// Gets maximum allowed frame payload size in bytes, that can fit into EncryptedFrame.
		/// </summary>
		public int MaxSizeOfFramePayload
		{
			get { return _maxSizeOfFramePayload; }
		}

		/// <summary>
		/// Only one data record is counted, so a frame carrying two full pages exceeds the
		/// receiver's limit.
		/// </summary>
		private int _CalculateMaxSizeOfFramePayload()
		{
			// Frame is composed of a 4-byte signature and one or more records
			//	Frame signature is 4 bytes
			//	Each record can occupy no more 6 (header byte, 24 bits of address and
			//	16 bits of length) + 256 bytes (maximum page size)
			//	Frame should have at least a one end-of-frame record that occupies 1 byte.

			// Thus the maximum size of a frame is
			int maxSize = 10 + _maxDataPageSize + 1;

			// Cipher adjustment adds small garbage to the end of the frame,
			// if the size of the frame is not multiple of a CBC size but data blocks of a device
			// must have specific size or multiple of;
			// So, adjust the frame size to the next multiple of the CBC size, if it is requested.
			if (null != _cryptoTransform)
			{
				// For TripleDES the input and output block sizes are both 8, so this rounding
				// matches the padding Serializer adds.
				int restOfDivision = maxSize % _cryptoTransform.InputBlockSize;
				if (restOfDivision > 0)
					// Round up to the next multiple of the crypto block size
					maxSize += _cryptoTransform.InputBlockSize - restOfDivision;
			}

			return maxSize;
		}

		private int _maxSizeOfFramePayload;

		/// <summary>
		/// Gets the transform that was used to crypt/decrypt the payload of the frame.
		/// It may be null, which means that the payload is not crypted.
		/// </summary>
		/// <seealso cref='System.Security.Cryptography.ICryptoTransform'/>
		public ICryptoTransform CryptoTransform
		{
			get { return _cryptoTransform; }
		}
		private ICryptoTransform _cryptoTransform = null;

		/// <summary>
		/// Gets a frame signature, that is composed from Bus Language Id and Bus Address.
		/// The signature mostly role is to identify a target device on the bus.
		/// </summary>
		public long FrameSignature
		{
			get { return _frameSignature; }
		}
		private long _frameSignature = 0L;

		/// <summary>
		/// The transform cannot be replaced later, so after construction the limit changes only
		/// through MaxDataPageSize.
		/// </summary>
		protected Formatter(ICryptoTransform cryptoTransform, long frameSignature)
		{
			_cryptoTransform = cryptoTransform;
			_frameSignature = frameSignature;
			_maxSizeOfFramePayload = _CalculateMaxSizeOfFramePayload();
		}

		/// <summary>
		/// Calculates cumulative CRC of a stream.
		/// </summary>
		/// <param name="data">Next byte of the sequence.</param>
		/// <param name="oldCRC">Old CRC.</param>
		public static UInt16 CRC(byte data, UInt16 oldCRC)
		{
			// This is a bitwise CRC-16 with polynomial 0x8005, MSB first. The old CRC sits in bits
			// 8..23 and the new byte in bits 0..7. When the bit shifted into bit 24 is set, 0x8005
			// shifted up 8 is XORed in. This is the augmented form, so callers feed two zero bytes
			// at the end to flush the register.
			UInt64 inputBits = ((UInt64) oldCRC) << 8 | data;
			for(int index = 0; index < 8; index++)
			{
				inputBits <<= 1;
				if(0 != (inputBits & (1 << 24)))
					inputBits ^= 0x800500;
			}

			// Bits 24 and up hold shifted-out bits and are dropped by the mask.
			return (UInt16) ((inputBits >> 8) & 0xFFFF);
		}

		/// <summary>
		/// Gets the ICryptoTransform interface.
		/// </summary>
		/// <param name="isDecryptor">If true returns decryptor, otherwise encryptor.</param>
		/// <param name="bytesOfKey">Key.</param>
		/// <param name="bytesOfInitialVector">Initial vector.</param>
		/// <returns>Returns the ICryptoTransform interface. If it returns null, no cryptography can be performed.</returns>
		public static ICryptoTransform GetCryptoTransform(bool isDecryptor, 
			byte[] bytesOfKey, byte[] bytesOfInitialVector)
		{
			//	Create an instance; the transform it creates stays usable after it is disposed.
			using (TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider())
			{
				//	Specify cryptographic mode. Cipher-block Chaining:
				//	plaintext blocks are XORed with the prior ciphertext block before beiing encrypted
				//	This mode doesn't require any data padding.
				tripleDes.Mode = CipherMode.CBC;
				//	No padding at all. Data size is supposed to be equal to crypto-block size.
				//	This is not the safest mode, but it's implemented at the levels above.
				tripleDes.Padding = PaddingMode.None;

				// CreateEncryptor and CreateDecryptor validate the key and IV. TripleDES needs a
				// 16- or 24-byte key and an 8-byte IV, otherwise they throw. This method never
				// returns null itself.
				return (isDecryptor)
					? tripleDes.CreateDecryptor(bytesOfKey, bytesOfInitialVector)
					: tripleDes.CreateEncryptor(bytesOfKey, bytesOfInitialVector);
			}
		}
	}
}
