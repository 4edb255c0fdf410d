using System;
using System.IO;
using System.Linq;
using System.Text;
using Brivovo.HW.Shared.CommonLib;
using Xunit;

namespace TiProg.Tests
{
	// Common library: Intel HEX records, PathUtilz and SscTracer.
	public class CommonLibTests
	{
		// The sample file of the Intel HEX format description: four 16-byte data records at 0x0100 and an end-of-file record.
		static readonly string[] SampleHex =
		{
			":10010000214601360121470136007EFE09D2190140",
			":100110002146017E17C20001FF5F16002148011928",
			":10012000194E79234623965778239EDA3F01B2CAA7",
			":100130003F0156702B5E712B722B732146013421C7",
			":00000001FF",
		};

		static MemoryStream Text(params string[] lines) => new MemoryStream(Encoding.ASCII.GetBytes(string.Join("\n", lines) + "\n"));

		[Fact]
		public void HexFileReadsIntoRecordsAndWritesBackTheSameLines()
		{
			var records = new IntelHexRecord[SampleHex.Length];
			using (var reader = new IntelHexReader(Text(SampleHex)))
				for (int i = 0; i < records.Length; i++)
					records[i] = reader.ReadRecord();

			Assert.Equal(new uint[] { 0x100, 0x110, 0x120, 0x130, 0 }, records.Select(r => r.Address));
			Assert.Equal(IntelHexRecord.TypeOfRecord.EndOfFile, records[4].RecordType);
			Assert.Equal(new byte[] { 0x21, 0x46, 0x01, 0x36 }, records[0].GetData().Take(4));
			Assert.Equal(0x21, records[3].GetData()[15]);
			Assert.Empty(records[4].GetData());

			var output = new MemoryStream();
			using (var writer = new IntelHexWriter(output))
				foreach (var record in records)
					writer.WriteRecord(record);
			Assert.Equal(SampleHex, Encoding.ASCII.GetString(output.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void NewRecordsGetTheTwosComplementChecksum()
		{
			// Extended linear address 0x0800 (the format description's example) and a record whose bytes sum to 0x100 (checksum 00).
			var extended = new IntelHexRecord(IntelHexRecord.TypeOfRecord.ExtendedLinearAddress, 0, new byte[] { 0x08, 0x00 });
			Assert.Equal(":020000040800F2", extended.ToString());
			Assert.Equal(0x0800u, extended.ExtendedAddress);
			Assert.Equal(":01000000FF00", new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, 0, new byte[] { 0xFF }).ToString());
			// Only the low 16 bits of the address are written.
			Assert.Equal(":01FFFF0005FC", new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, 0x1FFFF, new byte[] { 0x10, 5 }, 1, 1).ToString());
		}

		[Theory]
		[InlineData(":0000000")]						// too short
		[InlineData("000000001FF")]					// no colon
		[InlineData(":01000000FF")]			// one data byte announced, none given
		[InlineData(":00000003FD")]			// start segment address is not read
		[InlineData(":10010000214601360121470136007EFE09D2190141")]	// bad checksum
		public void MalformedRecordIsRejected(string line)
		{
			Assert.Throws<FormatException>(() => new IntelHexRecord(line));
			using (var reader = new IntelHexReader(Text(SampleHex[0], line)))
			{
				reader.ReadRecord();
				var e = Assert.Throws<FormatException>(() => reader.ReadRecord());
				Assert.Equal("Invalid hex line # 2.", e.Message);
				Assert.NotNull(e.InnerException);
			}
		}

		[Fact]
		public void RelativePathFollowsTheBaseFolder()
		{
			string root = Path.Combine(Path.GetTempPath(), "pathutilz-" + Guid.NewGuid().ToString("N"));
			string temp = Path.Combine(root, "Temp");
			Directory.CreateDirectory(Path.Combine(temp, "Poo"));
			string cwd = Directory.GetCurrentDirectory();
			try
			{
				string baseFolder = temp + Path.DirectorySeparatorChar;
				Assert.Equal("Poo\\Somefile.tmp", PathUtilz.GetRelativeFilePath(baseFolder, Path.Combine(temp, "Poo", "Somefile.tmp")));
				Assert.Equal("..\\Somefile.tmp", PathUtilz.GetRelativeFilePath(baseFolder, Path.Combine(root, "Somefile.tmp")));
				Assert.Equal("Poo\\x.hex", PathUtilz.GetRelativeFilePath(baseFolder, "Poo/x.hex"));	// resolved against the base
				Assert.Equal("", PathUtilz.GetRelativeFilePath(Path.Combine(root, "missing"), Path.Combine(temp, "a.tmp")));
				Assert.Equal(cwd, Directory.GetCurrentDirectory());
			}
			finally { Directory.Delete(root, true); }
		}

		[Theory]
		[InlineData("/a/b.txt", 20, "/a/b.txt")]												// fits
		[InlineData("averylongname", 10, "averylo...")]										// one name, cut at its end
		[InlineData("averylongname", 6, "ave...")]											// one name, minimal stub
		[InlineData("/dir/averyveryverylongfilename.txt", 20, "/...\\averyveryver...")]		// file name too long
		[InlineData("/abcdefghijklmnop/a.txt", 9, "/...\\a.txt")]								// short file name kept
		[InlineData("/averylongdirectory/file.txt", 20, "/...\\file.txt")]						// one directory
		[InlineData("/home/averylongdirectoryname/src/file.txt", 30, "/home\\...\\src\\file.txt")]	// longest directory
		[InlineData("/home/averylongdirectoryname/src/file.txt", 20, "/...\\src\\file.txt")]		// widened
		public void ShortenedPathKeepsRootAndFileName(string path, int maxLength, string expected)
		{
			Assert.Equal(expected, PathUtilz.ShortenPathname(path, maxLength));
		}

		[Fact]
		public void TracerAppendsItsMessagesToTheLogFile()
		{
			string log = Path.GetTempFileName();
			try
			{
				var tracer = new SscTracer("TiProgTests") { LogFile = log };
				tracer.Always("first {0}", 1);
				using (new SscContextTracer(tracer, "scope {0}", 2))
					tracer.Always("inside");
				tracer.Error("not written: the switch is off");

				string[] lines = File.ReadAllLines(log);
				Assert.Equal(2, lines.Length);
				Assert.StartsWith("<T D=\"", lines[0]);
				Assert.Contains(" L=\"0\" ", lines[0]);
				Assert.Contains(" M=\"TiProgTests\" I=\"0\" C=\"CommonLibTests.TracerAppendsItsMessagesToTheLogFile\" >first 1</T>", lines[0]);
				Assert.Contains(" I=\"1\" ", lines[1]);
				Assert.EndsWith(">inside</T>", lines[1]);
				Assert.False(tracer.IsEnabled(System.Diagnostics.TraceLevel.Error));

				tracer.LogFile = Path.GetTempPath();	// a directory cannot be opened: the tracer must not throw
				tracer.Always("lost");
			}
			finally { File.Delete(log); }
		}
	}
}
