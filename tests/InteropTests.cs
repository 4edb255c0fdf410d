/*
 * Checks how memory pages and command payloads turn into the bytes the transport sends and back
 * again. A page is filled, serialized and read into a blank page, including from a stream that
 * gives at most 8 bytes per read. Commands are checked for the width their typed data gets, and
 * for being left unchanged when data is refused.
 */
using System;
using System.IO;
using System.Linq;
using Brivovo.TiProg.Transport.Interop;
using Xunit;

namespace TiProg.Tests
{
	// Transport interop: memory pages and command payloads as the transport carries them.
	public class InteropTests
	{
		static ProgramMemoryPage FilledPage()
		{
			var page = new ProgramMemoryPage(MemoryType.Eeprom, 0x12345678, ProgramMemoryPage.PageOptions.AddressContinue);
			// This copies 64 of the 70 bytes, starting at index 2, so the buffer holds the values
			// 3 through 66.
			page.SetData(Enumerable.Range(0, 70).Select(i => (byte)(i + 1)).ToArray(), 2, 64);
			return page;
		}

		[Fact]
		public void PageSerializesToItsFixedLayoutAndReadsBack()
		{
			var stream = new MemoryStream();
			FilledPage().Serialize(new BinaryWriter(stream), true);
			byte[] wire = stream.ToArray();

			// 4-byte little-endian address, type, options, 2-byte size, then the 64-byte buffer.
			Assert.Equal(72, wire.Length);
			// The test requires Eeprom to be written as 2 and AddressContinue as 1, with size 64
			// as two little-endian bytes.
			Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12, 0x02, 0x01, 64, 0 }, wire.Take(8));
			Assert.Equal(Enumerable.Range(3, 64).Select(i => (byte)i), wire.Skip(8));

			// The page starts blank, so every field in the output must come from the bytes that
			// were read.
			var read = new ProgramMemoryPage(MemoryType.None, 0, ProgramMemoryPage.PageOptions.None);
			read.Deserialize(new BinaryReader(new MemoryStream(wire)));
			Assert.Equal("Type=Eeprom, Addr=0x12345678, Size=64, Options=AddressContinue", read.ToString());
			Assert.Equal(wire.Skip(8), read.GetBuffer());
		}

		// A serial port's stream, which hands over what has come so far: here at most 8 bytes a read.
		sealed class TrickleStream : MemoryStream
		{
			public TrickleStream(byte[] data) : base(data) { }
			/// <summary>
			/// Each read is capped at 8 bytes, so the 72-byte page arrives in at least nine reads
			/// that Deserialize must join together.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 8));
		}

		[Fact]
		public void PageReadsWholeFromAStreamThatDeliversItInPieces()
		{
			var stream = new MemoryStream();
			FilledPage().Serialize(new BinaryWriter(stream), true);
			var trickle = new TrickleStream(stream.ToArray());
			var reader = new BinaryReader(trickle);

			var read = new ProgramMemoryPage(MemoryType.None, 0, ProgramMemoryPage.PageOptions.None);
			read.Deserialize(reader);
			Assert.Equal(FilledPage().GetBuffer(), read.GetBuffer());
			// Position 72 shows that the reader consumed exactly one page and nothing beyond it.
			Assert.Equal(72L, trickle.Position);
		}

		[Fact]
		public void CommandDataIsTakenFromAStreamOverPartOfAnArray()
		{
			var command = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.SetClock);
			// The stream only exposes indexes 1 to 3 of the array, so the command must take {2, 3,
			// 4} and not the whole array.
			command.SetData(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }, 1, 3));
			Assert.Equal(AVRCommand.CmdDataType.Binary, command.DataType);
			Assert.Equal(new byte[] { 2, 3, 4 }, command.Data);
		}

		[Fact]
		public void PageHeaderAloneIsWrittenWithoutTheBuffer()
		{
			var stream = new MemoryStream();
			FilledPage().Serialize(new BinaryWriter(stream), false);
			// Passing false writes only the 8-byte header.
			Assert.Equal(8, stream.Length);
		}

		[Fact]
		public void PageDataBeyondSixtyFourBytesIsRefused()
		{
			var page = FilledPage();
			page.SetData(new byte[] { 0xAA, 0xBB }, 0, 2);
			Assert.Equal(2u, page.DataSize);
			// A shorter SetData overwrites only the first two bytes of the old 3, 4, 5, 6 values.
			Assert.Equal(new byte[] { 0xAA, 0xBB, 5, 6 }, page.GetBuffer().Take(4));	// the rest keeps what it held

			Assert.Equal("count", Assert.Throws<ArgumentException>(() => page.SetData(new byte[65], 0, 65)).ParamName);
			Assert.Equal("buffer", Assert.Throws<ArgumentException>(() => page.SetData(null, 0, 1)).ParamName);
			// The refused size leaves the earlier DataSize of 2 in place.
			Assert.Throws<ArgumentException>(() => page.DataSize = 65);
			Assert.Equal(2u, page.DataSize);
		}

		[Theory]
		[InlineData(AVRCommand.CmdDataType.Byte, 200L, typeof(byte))]
		[InlineData(AVRCommand.CmdDataType.Word, 0xBEEF, typeof(ushort))]
		[InlineData(AVRCommand.CmdDataType.DWord, "4000000000", typeof(uint))]
		public void CommandDataTakesTheWidthOfItsType(AVRCommand.CmdDataType dataType, object value, Type expected)
		{
			var command = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.SetClock);
			command.SetData(dataType, value);
			Assert.Equal(dataType, command.DataType);
			Assert.IsType(expected, command.Data);
			// Comparing as decimals checks the value regardless of the input type: long, int or
			// string.
			Assert.Equal(Convert.ToDecimal(value), Convert.ToDecimal(command.Data));
		}

		[Fact]
		public void RefusedCommandDataLeavesTheCommandAsItWas()
		{
			var command = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.SetMode);
			command.SetData(AVRCommand.CmdDataType.Byte, 4);

			// 300 is above a byte's maximum of 255.
			Assert.Throws<OverflowException>(() => command.SetData(AVRCommand.CmdDataType.Byte, 300));
			Assert.Throws<ArgumentException>(() => command.SetData(AVRCommand.CmdDataType.Word, null));
			Assert.Throws<ArgumentException>(() => command.SetData(AVRCommand.CmdDataType.None, 1));
			Assert.Throws<ArgumentException>(() => command.SetData((AVRCommand.CmdDataType)9, 1));
			// None of the four refused calls changed the type or the value set first.
			Assert.Equal(AVRCommand.CmdDataType.Byte, command.DataType);
			Assert.Equal((byte)4, command.Data);
		}
	}
}
