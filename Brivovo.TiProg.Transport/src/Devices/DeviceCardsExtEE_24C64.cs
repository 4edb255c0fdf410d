using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Provides support for device 24C64.
    /// </summary>
    public class DeviceCardsExtEE_24C64 : DeviceCardsExtEE_Base
    {
        /// <summary>
        ///   Constructor.
        /// </summary>
        public DeviceCardsExtEE_24C64()
            : base(ProgramDevice.DeviceIdCardsExtEE_24C.ExtEE_24C64, 8192)
        {
        }
    }
}
