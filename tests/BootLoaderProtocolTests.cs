/*
 * Checks the bootloader wire format end to end using in-memory streams. Frames built by Serializer
 * are read back by Deserializer, compared with a byte layout built by hand, and corrupted,
 * truncated or given the wrong signature to see how the reader fails. A local CRC-16 routine gives
 * expected checksums that do not depend on the engine. AnsweringStream plays the programmer,
 * replying to each written frame with a queued answer, so the downloader's resend after a bad
 * answer can be checked without a serial link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brivovo.HW.BootLoader.Engine;
using Brivovo.HW.BootLoader.Engine.Protocol;
using Xunit;
using Record = Brivovo.HW.BootLoader.Engine.Protocol.Record;

namespace TiProg.Tests
{
	// Bootloader engine: bootloader frames written by Serializer and read back by Deserializer.
	public class BootLoaderProtocolTests
	{
		/// <summary>
		/// This signature goes into every frame, and the layout test shows it as the first four
		/// payload bytes, big-endian: 12 34 56 78.
		/// </summary>
		const long Signature = 0x12345678;

		// CRC-16 with polynomial 0x8005, initial value 0, MSB first, no final XOR (CRC-16/BUYPASS).
		static ushort ReferenceCrc(byte[] data)
		{
			// The loop XORs each byte into the high half of the register and shifts eight times,
			// XOR-ing in the polynomial whenever bit 15 was set; the mask keeps 16 bits. For
			// "123456789" the result is 0xFEE8.
			int crc = 0;
			foreach (byte b in data)
			{
				crc ^= b << 8;
				for (int i = 0; i < 8; i++)
					crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x8005) & 0xFFFF : (crc << 1) & 0xFFFF;
			}
			return (ushort)crc;
		}

		static byte[] Write(Serializer serializer, params Record[] records)
		{
			var stream = new MemoryStream();
			// Passing a null transform gives plain frames; only the encryption test passes a real
			// one.
			serializer.Serialize(stream, new Frame(Signature, records));
			return stream.ToArray();
		}

		static Frame Read(Deserializer deserializer, byte[] wire) => deserializer.DeserializeFrame(new MemoryStream(wire));

		[Fact]
		public void FrameOfEveryRecordKindReadsBackAsWritten()
		{
			// The 64 bytes run 0 to 63, so any shift or reordering of the page data shows up in
			// the comparison.
			byte[] page = Enumerable.Range(0, 64).Select(i => (byte)i).ToArray();
			var records = new Record[]
			{
				new FlashPageEraseRecord(0x01F000, 64), new FlashPagePrepareRecord(0x01F000, 64),
				new FlashPageDataRecord(0x01F000, 64, page), new FlashPageProgramRecord(0x01F000, 64),
				new EepromSectionDataRecord(0x10, 3, new byte[] { 7, 8, 9 }), new ReadStorageRecord(0x800000, 512),
				new LockBitsRecord(0xFC, new byte[] { 1, 2, 3, 4 }, 0, 4), new ResetRecord(new byte[] { 5, 6, 7, 8, 9 }, 0, 5),
				new NonsenseRecord(0x99), new EndOfFrameRecord(),
			};
			// Read-back records are new objects, so they are compared through ToString plus their
			// data arrays.
			Frame frame = Read(new Deserializer(null, Signature), Write(new Serializer(null, Signature), records));

			Assert.Equal(Signature, frame.Signature);
			Assert.Equal(records.Select(r => r.ToString()), frame.Records.Select(r => r.ToString()));
			Assert.Equal(page, ((FlashPageDataRecord)frame.Records[2]).GetData());
			Assert.Equal(new byte[] { 7, 8, 9 }, ((EepromSectionDataRecord)frame.Records[4]).GetData());
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, ((LockBitsRecord)frame.Records[6]).GetRandomData());
			Assert.Equal(new byte[] { 5, 6, 7, 8, 9 }, ((ResetRecord)frame.Records[7]).GetRandomData());
			// The unknown type byte 0x99 keeps that raw value as its TypeOf after the round trip.
			Assert.Equal((Record.RecordType)0x99, frame.Records[8].TypeOf);
		}

		[Fact]
		public void WireLayoutIsSizeSignatureRecordsAndBigEndianCrc()
		{
			byte[] wire = Write(new Serializer(null, Signature), new FlashPageEraseRecord(0x010203, 0x0405), new EndOfFrameRecord());

			// Expected payload: signature 12 34 56 78, erase record type 01, address 01 02 03 in
			// three bytes, page count 04 05 in two bytes, then end-of-frame 00, for 11 bytes in
			// all.
			byte[] payload = { 0x12, 0x34, 0x56, 0x78, 0x01, 0x01, 0x02, 0x03, 0x04, 0x05, 0x00 };
			ushort crc = ReferenceCrc(payload);
			// The two-byte size counts the payload plus the two CRC bytes, 11 + 2 = 13, so the
			// frame starts 00 0D; the CRC covers only the payload and follows it high byte first.
			byte[] expected = new byte[] { 0x00, (byte)(payload.Length + 2) }.Concat(payload)
				.Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
			Assert.Equal(expected, wire);
		}

		[Fact]
		public void CrcOfTheProtocolMatchesCrc16Buypass()
		{
			// Formatter.CRC is the augmented form: the message followed by two zero bytes.
			ushort crc = 0;
			// The running value starts at zero and is threaded through every call, one byte at a
			// time.
			foreach (byte b in Encoding.ASCII.GetBytes("123456789").Concat(new byte[2]))
				crc = Formatter.CRC(b, crc);
			Assert.Equal(0xFEE8, crc);	// the catalogue's check value, which the helper above also gives
			Assert.Equal(0xFEE8, ReferenceCrc(Encoding.ASCII.GetBytes("123456789")));
		}

		[Fact]
		public void CorruptedFrameIsRejectedAsBadCrc()
		{
			byte[] wire = Write(new Serializer(null, Signature), new FlashPageEraseRecord(0x100, 64), new EndOfFrameRecord());
			// Index 6 comes after two size bytes and four signature bytes, so the flipped bit
			// lands in the erase record's type byte.
			wire[6] ^= 0x01;	// a payload byte

			var e = Assert.Throws<LoaderException>(() => Read(new Deserializer(null, Signature), wire));
			Assert.Equal(LoaderException.ExceptionReason.BadCRC, e.Reason);
		}

		[Fact]
		public void FrameOfImpossibleSizeIsDroppedSoTheNextFrameStillReads()
		{
			var deserializer = new Deserializer(null, Signature);
			// One byte over the limit. The declared size adds the two CRC bytes and is written
			// big-endian, followed by that many zero bytes.
			int tooBig = deserializer.MaxSizeOfFramePayload + 1;
			byte[] bad = new byte[] { (byte)((tooBig + 2) >> 8), (byte)(tooBig + 2) }.Concat(new byte[tooBig + 2]).ToArray();
			byte[] good = Write(new Serializer(null, Signature), new ReadStorageRecord(0, 16), new EndOfFrameRecord());
			var stream = new MemoryStream(bad.Concat(good).ToArray());

			// The oversized frame is reported as BadCRC, and the next read on the same stream
			// still yields the good frame, so the bad frame's bytes were passed over.
			var e = Assert.Throws<LoaderException>(() => deserializer.DeserializeFrame(stream));
			Assert.Equal(LoaderException.ExceptionReason.BadCRC, e.Reason);
			// "ReadStorage(0,16)" is the ToString form of the record written as
			// ReadStorageRecord(0, 16).
			Assert.Equal("ReadStorage(0,16)", deserializer.DeserializeFrame(stream).Records[0].ToString());
		}

		[Fact]
		public void FrameForAnotherSignatureIsRejected()
		{
			byte[] wire = Write(new Serializer(null, Signature), new EndOfFrameRecord());
			// With Signature + 1 on the reading side, a frame that is otherwise valid fails with
			// BadSignature rather than a CRC error.
			var e = Assert.Throws<LoaderException>(() => Read(new Deserializer(null, Signature + 1), wire));
			Assert.Equal(LoaderException.ExceptionReason.BadSignature, e.Reason);
		}

		[Fact]
		public void TruncatedFrameTimesOut()
		{
			byte[] wire = Write(new Serializer(null, Signature), new FlashPageEraseRecord(0x100, 64), new EndOfFrameRecord());
			// Without its last three bytes, the frame has fewer bytes than its size field
			// promises, and the reader reports the shortfall as TimeoutException.
			Assert.Throws<TimeoutException>(() => Read(new Deserializer(null, Signature), wire.Take(wire.Length - 3).ToArray()));
		}

		[Fact]
		public void EncryptedFramePadsToCipherBlocksAndDecryptsBack()
		{
			// The first argument of GetCryptoTransform picks the direction: false for the writing
			// side, true for the reading side, both with the same key and IV.
			byte[] key = Enumerable.Range(1, 24).Select(i => (byte)(i * 7)).ToArray(), iv = new byte[8];
			var serializer = new Serializer(Formatter.GetCryptoTransform(false, key, iv), Signature);
			var deserializer = new Deserializer(Formatter.GetCryptoTransform(true, key, iv), Signature);
			byte[] data = { 0xDE, 0xAD, 0xBE, 0xEF };

			byte[] wire = Write(serializer, new EepromSectionDataRecord(0x20, 4, data), new EndOfFrameRecord());
			// 4 signature + 1+5+4 record + 1 end-of-frame = 15 bytes, padded to 16.
			Assert.Equal(2 + 16 + 2, wire.Length);
			Frame frame = Read(deserializer, wire);
			Assert.Equal(new[] { "EepromSectionData(32,4)", "EndOfFrame" }, frame.Records.Select(r => r.ToString()));
			Assert.Equal(data, ((EepromSectionDataRecord)frame.Records[0]).GetData());
		}

		// The programmer's side of the link: each frame written gets the next of the given answers.
		sealed class AnsweringStream : Stream
		{
			/// <summary>
			/// Each Write takes the next queued answer, so a test must queue exactly one answer per
			/// frame the downloader sends; one Write too many finds an empty queue, and Dequeue
			/// throws.
			/// </summary>
			private readonly Queue<byte[]> m_answers;
			private MemoryStream m_answer = new MemoryStream();

			public AnsweringStream(params byte[][] answers) { m_answers = new Queue<byte[]>(answers); }

			public override int Read(byte[] buffer, int offset, int count)
			{
				// Running out of answer bytes throws TimeoutException, which is what the reader
				// meets when the programmer stays silent.
				int read = m_answer.Read(buffer, offset, count);
				if (read == 0)
					throw new TimeoutException();
				return read;
			}
			/// <summary>
			/// The frame's bytes are ignored, and any unread rest of the previous answer is
			/// dropped.
			/// </summary>
			public override void Write(byte[] buffer, int offset, int count) { m_answer = new MemoryStream(m_answers.Dequeue()); }
			public override int ReadTimeout { get; set; }
			public override bool CanRead => true;
			public override bool CanWrite => true;
			public override bool CanSeek => false;
			public override void Flush() { }
			public override long Length => throw new NotSupportedException();
			public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
		}

		/// <summary>
		/// A ResponseCode part becomes one byte; a byte array part goes through
		/// SerializeResponseData, which adds its own framing and CRC.
		/// </summary>
		static byte[] Answer(params object[] parts)
		{
			var stream = new MemoryStream();
			foreach (object part in parts)
			{
				if (part is Formatter.ResponseCode code)
					stream.WriteByte((byte)code);
				else
					Serializer.SerializeResponseData(stream, (byte[])part);
			}
			return stream.ToArray();
		}

		[Fact]
		public void FrameResentAfterABadDataAnswerGivesItsDataOnce()
		{
			byte[] first = { 1, 2, 3, 4 }, second = { 5, 6, 7, 8 };
			byte[] corrupted = Answer(Formatter.ResponseCode.Data, first, Formatter.ResponseCode.Data, second);
			// Flipping the last byte breaks the second data block, so this answer fails only after
			// its first block has already been read.
			corrupted[corrupted.Length - 1] ^= 0x01;
			var link = new AnsweringStream(corrupted,
				Answer(Formatter.ResponseCode.Data, first, Formatter.ResponseCode.Data, second, Formatter.ResponseCode.Ok),
				Answer(Formatter.ResponseCode.Ok));	// the reset

			var output = new MemoryStream();
			// After the bad answer the downloader resends the frame. An output of first then
			// second, each once, shows that the block taken from the failed answer was thrown
			// away.
			using (IDownloaderControl downloader = Factory.CreateDownloader(new Serializer(null, Signature), link))
				downloader.Download(output, 0, 0, 8, true);
			Assert.Equal(first.Concat(second), output.ToArray());
		}

		[Fact]
		public void ResponseDataReadsBackAndRejectsACorruptedCrc()
		{
			var stream = new MemoryStream();
			Serializer.SerializeResponseData(stream, new byte[] { 0x44, 1, 2, 3 });
			byte[] wire = stream.ToArray();
			Assert.Equal(new byte[] { 0x44, 1, 2, 3 }, Deserializer.DeserializeResponseData(new MemoryStream(wire)));

			wire[wire.Length - 2] ^= 0x80;
			var e = Assert.Throws<LoaderException>(() => Deserializer.DeserializeResponseData(new MemoryStream(wire)));
			Assert.Equal(LoaderException.ExceptionReason.BadCRC, e.Reason);
		}
	}
}
