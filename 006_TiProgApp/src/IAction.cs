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

    /// <summary>
    /// Describes a programmer port, either a D2XX device (identified by serial number) or a COM
    /// port.
    /// </summary>
    public interface IPortDescription
    {
        bool IsD2xxPort { get; }
        string SerialNumber { get; }
        string ComPortName { get; }
        int ComPortNumber { get; }
        string NameForUI { get; }
    }
}
