/*
 * Reset record carrying five data bytes, either drawn from a Random when the downloader builds a
 * frame or copied from a caller's buffer.
 */
using System.Globalization;


namespace Brivovo.HW.BootLoader.Engine.Protocol
{
    public class ResetRecord : Record
    {
        //  Fields
        //
        private byte[] _randomData;


        //  Public methods
        //
        public byte[] GetRandomData()
        {
            // Returns the record's own array, not a copy.
            return _randomData;
        }


        //  ctor
        //
        public ResetRecord(System.Random random)
            :
            base(RecordType.Reset)
        {
            if (random == null) throw new System.ArgumentNullException("random");

            //  create data
            //
            _randomData = new byte[5];
            // Fills all five bytes; the downloader passes the serializer's shared Random here.
            random.NextBytes(_randomData);
        }


        public ResetRecord(byte[] randomData, int randomDataOffset, int randomDataLength)
            :
            base(RecordType.Reset)
        {
            //  create data
            //
            _randomData = new byte[5];
            // Copies at most five bytes: a length of 3 leaves the last two bytes zero, while a
            // length of 8 copies only the first five.
            System.Array.Copy(randomData, randomDataOffset, _randomData, 0, System.Math.Min(randomDataLength, _randomData.Length));
        }


        //  Overrides
        //
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "Reset");
        }

    }
}
