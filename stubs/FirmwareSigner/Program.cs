// FirmwareSigner: a stand-in for the vendor's signing tool and its data. The real keys, EE loaders
// and programmer firmware are not here. One run makes two fresh RSA key pairs (kept in memory only,
// never written), writes their public CSP blobs into the app's resources (TiProgPublicKey.bin,
// TiProgLogoPublicKey.bin) and writes signed XML files as FirmwareUpdate.CreateFromXmlFile reads them:
// placeholder EE loaders (Intel HEX bodies) and a placeholder programmer firmware (hex text of
// bootloader frames). Usage: FirmwareSigner.exe [repo root, default: current directory]
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

using Brivovo.HW.BootLoader.Engine.Protocol;
using Brivovo.HW.Shared.CommonLib;

namespace FirmwareSigner
{
	public static class Program
	{
		//! Frame signature of the placeholder firmware's bootloader frames ("TiPg"); frames are not encrypted.
		public const long FrameSignature = 0x54695067;

		//! Bytes of storage per firmware page; 64 keeps every frame under 256 bytes (first byte 0x00).
		public const int PageSize = 64;

		//! Number of placeholder firmware pages written at storage address 0.
		public const int PageCount = 4;

		//! Version of the placeholder programmer firmware (the app needs at least 0.9.3).
		static readonly int[] FirmwareVersion = { 0, 9, 4 };

		//! Version written into the loader files (the app does not check it).
		static readonly int[] LoaderVersion = { 1, 0, 0 };

		//! Loader file names as CardsSpecificationData.FilePathOfLoaderOfExtEE asks for them, with
		//! the card's CPU family (true = PIC) and the cards that use them.
		static readonly object[][] Loaders =
		{
			new object[] { "eeloader_jupitercard.xml", false, "AT90S2323 / AT90S2343 Jupiter Card" },
			new object[] { "eeloader_jupitercard2.xml", false, "AT90S8535 Jupiter Card 2" },
			new object[] { "eeloader_funcard2.xml", false, "AT90S8515 Fun Card 2" },
			new object[] { "eeloader_funcard3.xml", false, "AT90S8515 Fun Card 3" },
			new object[] { "eeloader_funcard4.xml", false, "AT90S8515 Fun Card 4" },
			new object[] { "eeloader_funcard5.xml", false, "AT90S8515 Fun Card 5" },
			new object[] { "eeloader_funcard6.xml", false, "AT90S8515 Fun Card 6" },
			new object[] { "eeloader_atmegacard.xml", false, "ATmega163 ATMega Card" },
			new object[] { "eeloader_wafercard.xml", true, "PIC16F84 Wafer Card" },
			new object[] { "eeloader_gold.xml", true, "PIC16F84A Gold Card" },
			new object[] { "eeloader_blue.xml", true, "PIC16F84A Blue Card" },
			new object[] { "eeloader_piccard2.xml", true, "PIC16F628 Pic Card 2" },
			new object[] { "eeloader_silver.xml", true, "PIC16F877 Silver Card" },
			new object[] { "eeloader_green.xml", true, "PIC16F877 Green Card" },
			new object[] { "eeloader_green2.xml", true, "PIC16F877 Green Card 2" },
		};

		public static int Main(string[] args)
		{
			string root = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
			string app = Path.Combine(root, "TiProgApp");
			string resources = Path.Combine(app, "src", "Resources");
			string loaders = Path.Combine(app, "Firmware", "24CX_Loaders");
			Directory.CreateDirectory(resources);
			Directory.CreateDirectory(loaders);

			using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(2048))
			using (RSACryptoServiceProvider logoKey = new RSACryptoServiceProvider(2048))
			{
				// Nothing of either key pair outlives this process.
				key.PersistKeyInCsp = false;
				logoKey.PersistKeyInCsp = false;
				WriteFile(Path.Combine(resources, "TiProgPublicKey.bin"), key.ExportCspBlob(false));
				WriteFile(Path.Combine(resources, "TiProgLogoPublicKey.bin"), logoKey.ExportCspBlob(false));

				foreach (object[] loader in Loaders)
				{
					string body = (bool)loader[1] ? PicLoaderHex() : AvrLoaderHex();
					WriteSigned(Path.Combine(loaders, (string)loader[0]), LoaderVersion, body, key);
				}

				string firmwareName = FirmwareFileName(app);
				WriteSigned(Path.Combine(app, "Firmware", firmwareName), FirmwareVersion, FirmwareHex(), key);
				Console.WriteLine("Wrote {0} loaders, Firmware/{1} ({2}.{3}.{4}) and both public keys under {5}",
					Loaders.Length, firmwareName, FirmwareVersion[0], FirmwareVersion[1], FirmwareVersion[2], app);
			}
			return 0;
		}

		//! Branding's text_FirmwareFileName.
		static string FirmwareFileName(string app)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(Path.Combine(app, "src", "Branding.resx"));
			return doc.SelectSingleNode("/root/data[@name='text_FirmwareFileName']/value").InnerText.Trim();
		}

		//! AVR placeholder: eight program words at flash byte address 0 (cli, six nops, rjmp .).
		static string AvrLoaderHex()
		{
			return IntelHex(Words(0x94F8, 0x0000, 0x0000, 0x0000, 0x0000, 0x0000, 0x0000, 0xCFFF));
		}

		//! PIC placeholder: eight 14-bit program words at hex address 0x0000 (seven nops, goto 7),
		//! the layout PICFlashHexMapper maps to program memory.
		static string PicLoaderHex()
		{
			return IntelHex(Words(0x0000, 0x0000, 0x0000, 0x0000, 0x0000, 0x0000, 0x0000, 0x2807));
		}

		//! Program words as little-endian bytes, as both AVR and PIC hex files hold them.
		static byte[] Words(params int[] words)
		{
			byte[] bytes = new byte[words.Length * 2];
			for (int i = 0; i < words.Length; i++)
			{
				bytes[2 * i] = (byte)(words[i] & 0xFF);
				bytes[2 * i + 1] = (byte)(words[i] >> 8);
			}
			return bytes;
		}

		//! Intel HEX text of the bytes at address 0 plus the end-of-file record; it starts with ':'.
		static string IntelHex(byte[] data)
		{
			StringBuilder text = new StringBuilder();
			for (uint offset = 0; offset < data.Length; offset += IntelHexRecord.MaxDataLength)
			{
				uint length = Math.Min((uint)data.Length - offset, IntelHexRecord.MaxDataLength);
				text.Append(new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, offset, data, offset, length)).Append('\n');
			}
			text.Append(new IntelHexRecord(IntelHexRecord.TypeOfRecord.EndOfFile, 0, null)).Append('\n');
			return text.ToString();
		}

		//! The firmware body: hex text (two digits per byte, no ':') of unencrypted bootloader frames.
		//! One frame per page: FlashPageErase, FlashPageData, FlashPageProgram, EndOfFrame; then one
		//! frame with Reset and EndOfFrame. Storage bytes 0..3 hold the combined version
		//! (major<<24)|(minor<<16)|build as a little-endian uint32; the rest is a placeholder pattern.
		static string FirmwareHex()
		{
			byte[] storage = new byte[PageSize * PageCount];
			for (int i = 0; i < storage.Length; i++)
			{
				storage[i] = (byte)i;
			}
			uint version = (uint)((FirmwareVersion[0] << 24) | (FirmwareVersion[1] << 16) | FirmwareVersion[2]);
			BitConverter.GetBytes(version).CopyTo(storage, 0);
			byte[] name = Encoding.ASCII.GetBytes("TiProg placeholder firmware");
			name.CopyTo(storage, 4);

			Serializer serializer = new Serializer(null, FrameSignature);
			MemoryStream frames = new MemoryStream();
			for (int address = 0; address < storage.Length; address += PageSize)
			{
				byte[] page = new byte[PageSize];
				Array.Copy(storage, address, page, 0, PageSize);
				serializer.Serialize(frames, new Frame(FrameSignature, new Record[]
				{
					new FlashPageEraseRecord(address, PageSize),
					new FlashPageDataRecord(address, PageSize, page),
					new FlashPageProgramRecord(address, PageSize),
					new EndOfFrameRecord(),
				}));
			}
			// A fixed seed keeps the reset record's filler bytes the same on every run.
			serializer.Serialize(frames, new Frame(FrameSignature, new Record[] { new ResetRecord(new Random(1)), new EndOfFrameRecord() }));
			return BitConverter.ToString(frames.ToArray()).Replace("-", "");
		}

		//! Writes <firmware><version/><body/></firmware> with one enveloped XML-DSig signature over the
		//! whole document; whitespace is preserved as FirmwareUpdate loads it.
		static void WriteSigned(string path, int[] version, string body, RSA key)
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			XmlElement firmware = doc.CreateElement("firmware");
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			doc.AppendChild(doc.CreateWhitespace("\n"));
			doc.AppendChild(firmware);
			firmware.AppendChild(doc.CreateTextNode("\n\t"));
			XmlElement versionNode = (XmlElement)firmware.AppendChild(doc.CreateElement("version"));
			string[] parts = { "major", "minor", "build" };
			for (int i = 0; i < parts.Length; i++)
			{
				versionNode.AppendChild(doc.CreateElement(parts[i])).InnerText = version[i].ToString();
			}
			firmware.AppendChild(doc.CreateTextNode("\n\t"));
			// The body must start with its first character: ':' selects Intel HEX in GetStream.
			firmware.AppendChild(doc.CreateElement("body")).InnerText = body;
			firmware.AppendChild(doc.CreateTextNode("\n\t"));

			SignedXml signedXml = new SignedXml(doc);
			signedXml.SigningKey = key;
			signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
			Reference reference = new Reference("");
			reference.DigestMethod = SignedXml.XmlDsigSHA256Url;
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			signedXml.AddReference(reference);
			signedXml.ComputeSignature();
			// Nothing may follow the signature inside <firmware>: it would change the signed content.
			firmware.AppendChild(doc.ImportNode(signedXml.GetXml(), true));

			WriteFile(path, new UTF8Encoding(false).GetBytes(doc.OuterXml + "\n"));
		}

		static void WriteFile(string path, byte[] bytes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
		}
	}
}
