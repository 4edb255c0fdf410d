using System;

namespace Brivovo.HW.BootLoader.Engine.Protocol
{
	/// <summary>
	/// Represents an protocol data unit. 
	/// The encrypted frame is seen from electrical interface the minimum portion of loader data
	/// that is subjected to line-level integrity check.
	/// </summary>	
	public class EncryptedFrame
	{
		/// <summary>
		/// Creates an encrypted frame from the specified payload.
		/// </summary>
		/// <param name="framePayload">Contents of the frame payload.</param>
		/// <param name="crc">CRC.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when framePayload is null;</exception>
		public EncryptedFrame(byte[] framePayload, UInt16 crc)
		{
			// The payload is copied, so later changes to the caller's array do not alter the
			// frame.
			if(null == framePayload)
				throw new System.ArgumentNullException("framePayload");

			_payload = new byte[framePayload.Length];
			Array.Copy(framePayload, _payload, framePayload.Length);
			_crc = crc;
		}

		/// <summary>
		/// Creates an encrypted frame from the specified array of bytes.
		/// </summary>
		/// <param name="framePayload">Array of bytes that contains contents of frame payload.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="count">Number of bytes.</param>
		/// <param name="crc">CRC.</param>
		public EncryptedFrame(byte[] framePayload, int offset, int count, UInt16 crc)
		{
			// A null array or a range past its end throws from Array.Copy.
			_payload = new byte[count];
			Array.Copy(framePayload, offset, _payload, 0, count);
			_crc = crc;
		}

		/// <summary>
		/// Gets the size of the frame payload.
		/// </summary>
		public int PayloadSize
		{
			get 
			{ 
				return _payload.Length; 
			}
		}

		
		/// <summary>
		/// Returns encrypted frame data.
		/// </summary>
		/// <returns>Encrypted frame data.</returns>
		public byte[] GetPayload()
		{
			// Returns the internal array, not a copy. Changing it changes the frame, and the
			// stored CRC is not recomputed.
			return _payload;
		}

		private byte[] _payload = new byte[0];

		/// <summary>
		/// Gets CRC of payload of the frame.
		/// </summary>
		public UInt16 CRC { get { return _crc; } }
		/// <summary>
		/// The CRC is stored as given and is never checked against the payload here.
		/// </summary>
		private UInt16 _crc = 0;
	}
}
