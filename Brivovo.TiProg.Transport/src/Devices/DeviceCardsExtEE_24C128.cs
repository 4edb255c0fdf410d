using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Provides support for device 24C128.
    /// </summary>
    public class DeviceCardsExtEE_24C128 : DeviceCardsExtEE_Base
    {
        /// <summary>
        ///   Constructor.
        /// </summary>
        public DeviceCardsExtEE_24C128()
            : base(ProgramDevice.DeviceIdCardsExtEE_24C.ExtEE_24C128, 16384)
        {
        }
    }
}
