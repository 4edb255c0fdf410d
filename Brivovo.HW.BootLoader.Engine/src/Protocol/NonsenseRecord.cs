/*
 * Filler record whose type byte is NonsenseBegin plus a random offset; the downloader puts a
 * random number of these before and after each frame's real record.
 */
using System.Globalization;


namespace Brivovo.HW.BootLoader.Engine.Protocol
{
    public class NonsenseRecord : Record
    {
        //  ctor
        //
        public NonsenseRecord(byte value)
            : base((RecordType)value)
        {
          
        }


        public NonsenseRecord(System.Random random) :
            base(_GenerateRandomNonsense(random))
        {
            
        }


        //  Overrides
        //
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                 "Nonsense({0})",
                                 (byte)TypeOf);
        }


        //  Private methods
        //
        private static RecordType _GenerateRandomNonsense(System.Random random)
        {
            if (random == null) random = new System.Random();
            // Next(240) yields 0 to 239, so the type ranges from NonsenseBegin to NonsenseBegin +
            // 239.
            return RecordType.NonsenseBegin + random.Next(240);
        }


    }
}
