namespace TiProgApp
{
    using Brivovo.TiProg.Transport.Control;
    using Brivovo.HW.Shared.CommonLib;

    /// <summary>
    /// Update of firmware
    /// </summary>
    public interface IFirmware
    {
        /// <summary>
        /// Version of firmware
        /// </summary>
        FirmwareVersion Version { get; }
        /// <summary>
        /// Get stream with hex data for writing 
        /// </summary>
        System.IO.Stream GetStream();
    }
}
