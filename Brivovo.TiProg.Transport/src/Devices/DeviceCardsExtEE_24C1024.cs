using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Devices
{
    /// <summary>
    ///   Provides support for device 24C1024.
    /// </summary>
    public class DeviceCardsExtEE_24C1024 : DeviceCardsExtEE_Base
    {
        /// <summary>
        ///   Constructor.
        /// </summary>
        public DeviceCardsExtEE_24C1024()
            : base(ProgramDevice.DeviceIdCardsExtEE_24C.ExtEE_24C1024, 131072)
        {
        }
    }
}
