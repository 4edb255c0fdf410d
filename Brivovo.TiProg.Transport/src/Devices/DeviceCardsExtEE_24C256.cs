using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Provides support for device 24C256.
    /// </summary>
    public class DeviceCardsExtEE_24C256 : DeviceCardsExtEE_Base
    {
        /// <summary>
        ///   Constructor.
        /// </summary>
        public DeviceCardsExtEE_24C256()
            : base(ProgramDevice.DeviceIdCardsExtEE_24C.ExtEE_24C256, 32768)
        {
        }
    }
}
