using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Provides support for device 24C512.
    /// </summary>
    public class DeviceCardsExtEE_24C512 : DeviceCardsExtEE_Base
    {
        /// <summary>
        ///   Constructor.
        /// </summary>
        public DeviceCardsExtEE_24C512()
            : base(ProgramDevice.DeviceIdCardsExtEE_24C.ExtEE_24C512, 65536)
        {
        }
    }
}
