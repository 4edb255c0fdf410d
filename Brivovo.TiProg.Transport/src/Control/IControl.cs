using System;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Interop;
using System.Security.Permissions;

namespace Brivovo.TiProg.Transport.Control
{
    /// <summary>
    /// Interface to talk with transport layer.
    /// </summary>
    public interface IControl
        : IDisposable
    {
        /// <summary>
        /// Read information about firmware (hardware).
        /// </summary>
        /// <returns></returns>
        FirmwareInfo ReadFirmwareInfo();

        /// <summary>
        /// Read firmware status.
        /// </summary>
        /// <returns>The status of firmware.</returns>
        StatusInfo ReadStatus();

        /// <summary>
        /// Select device (select internal structures)
        /// </summary>
        /// <param name="device">The device to select.</param>
        void SelectDevice(ProgramDevice device);

        /// <summary>
        /// Create specified device with options.
        /// </summary>
        /// <param name="createOptions">The create options.</param>
        void CreateDevice(Int32 createOptions);

        /// <summary>
        /// Read device.
        /// </summary>
        /// <param name="memoryType">The type memory to read from.</param>
        /// <param name="address">Address to read from.</param>
        /// <param name="buffer">Buffer to read into.</param>
        /// <param name="offset">Offset of buffer to write from.</param>
        /// <param name="count">Items to read.</param>
        /// <param name="continuousRead">Continuous reading?</param>
        /// <returns>Bytes has been read.</returns>
        UInt32 ReadDevice(
            MemoryType memoryType,
            UInt32 address,
            Byte[] buffer,
            UInt32 offset,
            UInt32 count,
            Boolean continuousRead);

        /// <summary>
        /// Write device.
        /// </summary>
        /// <param name="memoryType">The type memory to write from.</param>
        /// <param name="address">Address to write to.</param>
        /// <param name="buffer">Buffer to read from.</param>
        /// <param name="offset">Offset of buffer to read from.</param>
        /// <param name="count">Items to write.</param>
        /// <param name="continuousWrite">Continuous writing?</param>
        /// <returns>Bytes has been written.</returns>
        UInt32 WriteDevice(
            MemoryType memoryType,
            UInt32 address,
            Byte[] buffer,
            UInt32 offset,
            UInt32 count,
            Boolean continuousWrite);

        /// <summary>
        /// Erase device.
        /// </summary>
        void EraseDevice();

        /// <summary>
        /// Close device.
        /// </summary>
        void CloseDevice();

        /// <summary>
        /// Set device clock.
        /// </summary>
        /// <param name="clock">The device clock to set.</param>
        void SetClock(Interop.AVRStatus.Clock clock);

        /// <summary>
        /// Set device mode.
        /// </summary>
        /// <param name="mode">The mode to set.</param>
        void SetMode(Interop.AVRStatus.Mode mode);

        /// <summary>
        /// Set transparent mode (mode and clock used only for PIC device driver).
        /// </summary>
        /// <param name="mode">The mode of transparency (turn on/turn off).</param>
        /// <param name="clock">The clock of transparent device (PIC driver only).</param>
        void SetTransparentMode(Interop.AVRStatus.Mode mode, Interop.AVRStatus.Clock clock);

        //--//

        /// <summary>
        /// Check transport with test message.
        /// </summary>
        Boolean TestTransport { get; set; }

        /// <summary>
        /// Cancel event. This event occur if operation request cancel action.
        /// </summary>
        event EventHandler<CancelEventArgs> CancelEvent;

        /// <summary>
        /// Progress event. This event occur on progress status update.
        /// </summary>
        event EventHandler<ProgressEventArgs> ProgressEvent;
    }
}
