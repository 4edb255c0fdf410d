using System.IO.Ports;

namespace Brivovo.D2XX
{
    /// <summary>
    /// Read-only snapshot of one attached adapter, taken while the device list is built.
    /// </summary>
    public class D2xxDeviceInfo
    {
        /// <summary>
        /// ft_device description
        /// </summary>
        private readonly string m_description;

        /// <summary>
        /// ft_device serial number
        /// </summary>
        private readonly string m_serial;

        

        /// <summary>
        /// ft_device com port name
        /// </summary>
        private readonly string m_comPortName;

        /// <summary>
        /// Indicates whether the device is already opened.
        /// </summary>
        private readonly bool m_isAlreadyOpened;

        /// <summary>
        /// Gets the description of the device.
        /// </summary>
        public string Description => m_description;

        /// <summary>
        /// Gets the serial number of the device.
        /// </summary>
        public string Serial => m_serial;

        /// <summary>
        /// Gets the COM port name assigned to the device.
        /// </summary>
        public string ComPortName => m_comPortName;

        /// <summary>
        /// Indicates whether the device is already opened.
        /// </summary>
        public bool IsAlreadyOpened => m_isAlreadyOpened;

        /// <summary>
        /// Initializes a new instance of the <see cref="D2xxDeviceInfo"/> class.
        /// </summary>
        /// <param name="description">The description of the device.</param>
        /// <param name="serial">The serial number of the device.</param>
        /// <param name="comPortName">The COM port name assigned to the device.</param>
        /// <param name="isAlreadyOpened">Indicates whether the device is already opened.</param>
        internal D2xxDeviceInfo(string description, string serial, string comPortName, bool isAlreadyOpened)
        {
            // The values are stored as given, so an empty com port name stays empty when no
            // registry entry was found.
            m_description = description;
            m_serial = serial;
            m_comPortName = comPortName;
            m_isAlreadyOpened = isAlreadyOpened;
        }

        /// <summary>
        /// Opens a COM port by serial number with the specified baud rate, parity, data bits, and stop bits.
        /// </summary>
        /// <param name="baudRate">The baud rate for the COM port.</param>
        /// <param name="parity">The parity setting for the COM port.</param>
        /// <param name="dataBits">The number of data bits for the COM port.</param>
        /// <param name="stopBits">The stop bits setting for the COM port.</param>
        /// <returns>A new <see cref="D2xxComPort"/> instance representing the opened COM port.</returns>
        public D2xxComPort OpenComPortBySerialNumber(int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            // Opens by serial number only, so the description and com port name of this snapshot
            // play no part in finding the device.
            D2xxComPort comPort = new D2xxComPort(Serial, baudRate, parity, dataBits, stopBits);
            // Open runs before returning, so the caller receives a configured port with empty
            // buffers, or an exception.
            comPort.Open();
            return comPort;
        }

    }
}
