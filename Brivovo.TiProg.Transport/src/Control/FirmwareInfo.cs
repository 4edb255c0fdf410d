using System;
using System.Globalization;

namespace Brivovo.TiProg.Transport.Control
{
    /// <summary>
    /// Firmware (hardware) information data.
    /// </summary>
    public sealed class FirmwareInfo
    {
        /// <summary>
        /// Firmware version.
        /// </summary>
        private FirmwareVersion m_version;

        /// <summary>
        /// Firmware version.
        /// </summary>
        public FirmwareVersion Version
        {
            get
            {
                return m_version;
            }
        }

        /// <summary>
        /// Serial number of firmware.
        /// </summary>
        private Int32 m_serialNumber;

        /// <summary>
        /// Serial number of firmware.
        /// </summary>
        public Int32 SerialNumber
        {
            get
            {
                return m_serialNumber;
            }
        }

        /// <summary>
        /// Device signature - 3 bytes, depends on device.
        /// </summary>
        private String m_signature;

        /// <summary>
        /// Device signature - 3 bytes, depends on device.
        /// </summary>
        public String Signature
        {
            get
            {
                return m_signature;
            }
        }

        /// <summary>
        /// Create firmware information object.
        /// </summary>
        /// <param name="version">Firmware version.</param>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="signature">Device signature.</param>
        public FirmwareInfo(Int32 version, Int32 serialNumber, String signature)
        {
            // The raw value is wrapped as is; splitting into major, minor and build happens in
            // FirmwareVersion.
            m_version = new FirmwareVersion(version);
            m_serialNumber = serialNumber;
            m_signature = signature;
        }

        /// <summary>
        /// Convert firmware information object to string.
        /// </summary>
        /// <returns>The string of firmware information object.</returns>
        public override String ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "version={0}, serial={1}, signature={2}", Version.ToString(), SerialNumber, Signature);
        }
    }
}
