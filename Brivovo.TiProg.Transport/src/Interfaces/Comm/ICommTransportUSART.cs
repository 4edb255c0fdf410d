using System;

namespace Brivovo.TiProg.Transport.Interfaces.Comm
{
    /// <summary>
    /// Interface to communicate with serial port.
    /// </summary>
    public interface ICommTransportUSART
        : IDisposable
    {
        /// <summary>
        /// Open transport.
        /// </summary>
        /// <param name="portName">The virtual port name.</param>
        /// <param name="baudRate">The baud rate to set.</param>
        void Open(
            String portName,
            Int32 baudRate
            );

        /// <summary>
        /// Check that communication port is opened.
        /// </summary>
        /// <returns>The communication port state.</returns>
        Boolean IsOpened();

        /// <summary>
        /// Close communication transport.
        /// </summary>
        void Close();
    }
}
