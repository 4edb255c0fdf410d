/*
 * Record asking for Length bytes of storage starting at Address; the downloader packs the storage
 * type above bit 16, so type 1 with offset 0x20 gives 0x10020.
 */
using System.Globalization;


namespace Brivovo.HW.BootLoader.Engine.Protocol
{

    public class ReadStorageRecord : AddressLengthRecord
    {
        //  ctor
        //
        public ReadStorageRecord(int address, int length)
            : 
            base(RecordType.ReadStorage, address, length)
        {
        }


        //  Overrides
        //
        public override string ToString()
        {
            // Text form only, for example ReadStorage(65568,64).
            return string.Format(CultureInfo.InvariantCulture,
                                 "ReadStorage({0},{1})",
                                 this.Address,
                                 this.Length);
        }


    }
}
