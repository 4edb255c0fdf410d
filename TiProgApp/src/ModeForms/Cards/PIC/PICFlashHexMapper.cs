/*
 * Converts between Intel HEX files and per-area lists of memory blocks for PIC16 devices.
 * ReadHexFile checks that the device is a PIC, opens the file either directly or through a signed
 * firmware XML, and passes the stream to the PIC16 reader for the four supported ids. In the HEX
 * image each memory area sits at a fixed byte offset and holds 16-bit words. Two private helpers
 * map between addresses and areas, and both the reader and the writer use them to turn byte
 * addresses into word-based block addresses and back. WriteHexDataOfPIC16xxx works in the other
 * direction, one memory type at a time, emitting extended linear address records and data records.
 */
namespace TiProgApp.ModeForms.Cards.PIC
{
    using System;
    using System.IO;
    using Brivovo.HW.Shared.CommonLib;
    using Brivovo.TiProg.Transport.Algorithms;
    using Brivovo.TiProg.Transport.Devices;
    using Brivovo.TiProg.Transport.Interop;


    public class PICFlashHexMapper
    {
        static public void ReadHexFile(
            DeviceBase device, string filePath, bool isSignedXml,
            ref ListOfMemoryBlocks flashBlocks, ref ListOfMemoryBlocks eepromBlocks, ref ListOfMemoryBlocks fuseBlocks, ref ListOfMemoryBlocks signatureBlocks)
        {
            using ( new SscContextTracer( Program.Tracer ) )
            {
                if (device.DeviceType.Family != ProgramDevice.DeviceFamily.PIC)
                {
                    throw new Exception("Device is not PIC.");
                }

                // For a signed XML file the HEX text comes from the firmware object's stream;
                // otherwise the file itself is opened. In both cases the single using below
                // disposes the stream once parsing ends or throws.
                Stream hexStream = null; 
                if ( isSignedXml )
                {
                    IFirmware firmware = FirmwareUpdate.CreateFromXmlFile(filePath); 
                    hexStream = firmware.GetStream(); 
                }
                else
                {
                    hexStream = File.OpenRead(filePath);
                }
                using ( hexStream)
                {
                    // Only these four ids are handled. Any other PIC id throws after the stream
                    // has been opened, and the using still closes it.
                    switch ((ProgramDevice.DeviceIdPIC)device.DeviceType.Id)
                    {
                        case ProgramDevice.DeviceIdPIC.PIC16F84:
                        case ProgramDevice.DeviceIdPIC.PIC16F84A:
                        case ProgramDevice.DeviceIdPIC.PIC16F628:
                        case ProgramDevice.DeviceIdPIC.PIC16F877:
                            ReadHexFileOfPIC16xxx(device, hexStream, ref flashBlocks, ref eepromBlocks, ref fuseBlocks, ref signatureBlocks);
                            break;
                        default:
                            throw new Exception(string.Format("Unknown id ({0}) if device.", device.DeviceType.Id));
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps a HEX byte address to its memory area: 0x0000–0x3FFF is flash, 0x4000–0x400D is
        /// signature, 0x400E is fuse bits, and 0x4200 and above is EEPROM. Addresses from 0x400F to
        /// 0x41FF match no area and throw, which stops the reading of the whole file.
        /// </summary>
        private static MemoryType MapPic16AddressToMemoryType(uint address)
        {
            if (address >= 0x0000 && address < 0x4000)
            {
                return MemoryType.Flash;
            }
            else if (address >= 0x4000 && address < 0x400E)
            {
                return MemoryType.Signature;
            }
            else if (address == 0x400E)
            {
                return MemoryType.FuseBits;
            }
            else if (address >= 0x4200)
            {
                return MemoryType.Eeprom;
            }
            else
            {
                throw new Exception(string.Format("Invalid HEX address ({0}).", address));
            }
        }
        
        /// <summary>
        /// Returns the byte offset where each area starts, which is the inverse of the mapping
        /// above; any type without a case gets 0.
        /// </summary>
        private static uint MapMemoryTypeToPic16Offset(MemoryType memoryType)
        {
            switch (memoryType)
            {
                case MemoryType.Flash: return 0x0000;
                case MemoryType.Eeprom: return 0x4200;
                case MemoryType.FuseBits: return 0x400E;
                case MemoryType.Signature: return 0x4000;
                default: return 0;
            }
        }

        
        private static void ReadHexFileOfPIC16xxx(
            DeviceBase device, Stream intelHexStream, 
            ref ListOfMemoryBlocks flashBlocks, ref ListOfMemoryBlocks eepromBlocks, ref ListOfMemoryBlocks fuseBlocks, ref ListOfMemoryBlocks signatureBlocks)
        {
            // The ref lists are replaced with new empty ones, so whatever the caller passed in is
            // discarded, not added to.
            flashBlocks = new ListOfMemoryBlocks();
            eepromBlocks = new ListOfMemoryBlocks();
            fuseBlocks = new ListOfMemoryBlocks();
            signatureBlocks = new ListOfMemoryBlocks();
            
            bool eof = false;
            
            IntelHexReader hexReader = new IntelHexReader(intelHexStream);
            // Reads records until an end-of-file record arrives. Record types other than data and
            // end-of-file match no case and are skipped.
            while (!eof)
            {
                IntelHexRecord rec = hexReader.ReadRecord();
                switch (rec.RecordType)
                {
                    case IntelHexRecord.TypeOfRecord.DataRecord:
                        MemoryType memType = MapPic16AddressToMemoryType(rec.Address);
                        switch (memType)
                        {
                            case MemoryType.Flash:
                            case MemoryType.Signature:
                            case MemoryType.FuseBits:
                                byte[] data = rec.GetData();
                                // Turns the byte address into a word address relative to the start
                                // of the area, and the byte count into a word count. For example,
                                // a signature record at 0x4008 with 4 bytes gives a block that
                                // begins at word 4 and covers 2 words, and the raw byte buffer is
                                // attached unchanged.
                                MemoryBlock block = new MemoryBlock((rec.Address - MapMemoryTypeToPic16Offset(memType)) / 2, (uint)data.Length / 2);
                                block.AttachBuffer(data);
                                switch (memType)
                                {
                                    case MemoryType.Flash: flashBlocks.Add(block); break;
                                    case MemoryType.Signature: signatureBlocks.Add(block); break;
                                    case MemoryType.FuseBits: fuseBlocks.Add(block); break;
                                }
                                break;

                            case MemoryType.Eeprom:
                                byte[] srcData = rec.GetData();
                                // Each EEPROM byte takes up a 16-bit word in the file, and only
                                // the first byte of each pair is kept. For example, a record at
                                // 0x4204 with bytes 11 00 22 00 becomes a block at word 2 with a
                                // count of 2 and data 11 22.
                                uint count = (uint)srcData.Length / 2;  // 2 bytes goes into 1 byte
                                byte[] dstData = new byte[count];
                                for (uint i = 0; i < count; i++)
                                {
                                    dstData[i] = srcData[i * 2];
                                }
                                MemoryBlock eepromBlock = new MemoryBlock((rec.Address - MapMemoryTypeToPic16Offset(memType)) / 2, count);
                                eepromBlock.AttachBuffer(dstData);
                                eepromBlocks.Add(eepromBlock);
                                break;
                        }
                        break;


                    case IntelHexRecord.TypeOfRecord.EndOfFile:
                        eof = true;
                        break;
                }
            }
        }
        
        public static void WriteHexDataOfPIC16xxx(DeviceBase device, IntelHexWriter hexFileWriter,
                                                  MemoryType memoryType, ListOfMemoryBlocks listOfMemoryBlocks)
        {
            // For flash, fuse bits and signature, the word size comes from the device and turns
            // block word addresses back into byte addresses.
            uint offset = MapMemoryTypeToPic16Offset(memoryType);
            uint nativeWordSize = device.GetNativeWordSize(memoryType);
            // This starts at a value that no shifted address can reach, so the first chunk always
            // emits an extended linear address record.
            uint upperAddress = 0xFFFFFFFF;

            foreach (MemoryBlock block in listOfMemoryBlocks)
            {
                byte[] data = block.GetBuffer();
                // Blocks with no words or no buffer are skipped and produce no records.
                if (block.Address.Count > 0 && data != null)
                {
                    if (memoryType == MemoryType.Eeprom)
                    {
                        // EEPROM is padded back to the file's two-byte word layout: each byte is
                        // followed by a zero byte. This is the inverse of the reader dropping
                        // every second byte.
                        nativeWordSize = 2;
                        byte[] dstData =  new byte[data.Length * 2];
                        for (int i = 0; i < data.Length; i++)
                        {
                            dstData[i * 2] = data[i];
                        }
                        data = dstData;
                    }

                    uint recordLength = 0;
                    // Turns the block's word address into a byte address. For example, with a word
                    // size of 2, EEPROM word 8 maps to 0x4200 + 16 = 0x4210.
                    uint address = offset + block.Address.Begin * nativeWordSize;
                    for (uint position = 0; position < data.Length; position += recordLength)
                    {
                        // Because + binds tighter than >>, this compares the upper 16 bits of the
                        // full byte address. A new extended linear address record, with those bits
                        // written high byte first, is emitted whenever a chunk starts in a
                        // different 64 KB page.
                        if (upperAddress != address + position >> 16)
                        {
                            upperAddress = address + position >> 16;
                            IntelHexRecord extendedAddressRecord = new IntelHexRecord(IntelHexRecord.TypeOfRecord.ExtendedLinearAddress, 0x0000, new byte[] { (byte)( upperAddress >> 8 ), (byte)( upperAddress & 0xFF ) } );
                            hexFileWriter.WriteRecord(extendedAddressRecord);
                        }
                        // Each data record holds at most IntelHexRecord.MaxDataLength bytes. The
                        // last record of a block takes whatever remains, and the loop advances by
                        // that length.
                        recordLength = Math.Min((uint)data.Length - position, IntelHexRecord.MaxDataLength);
                        // Only the low 16 bits of the address go into the record, because the
                        // upper bits travel in the extended record. For example, 0x4210 is written
                        // as 0x4210 under upper address 0.
                        IntelHexRecord dataRecord = new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord, (address + position) & 0xFFFF, data, position, recordLength);
                        hexFileWriter.WriteRecord(dataRecord);
                    }
                }
            }
        }
    }
}
