using System;
using System.Globalization;

namespace Brivovo.TiProg.Transport.Control
{
    /// <summary>
    /// Firmware verion.
    /// </summary>
    public sealed class FirmwareVersion
    {
        /// <summary>
        /// The version of firmware, combined from major, minor and build.
        /// </summary>
        private Int32 m_version;

        /// <summary>
        /// Firmware version, combined from Major, Minor and Build.
        /// </summary>
        public Int32 Combined
        {
            get
            {
                return m_version;
            }
        }

        /// <summary>
        /// Major version.
        /// </summary>
        public Int32 Major
        {
            get
            {
                // Arithmetic shift: a major above 127 sets the sign bit and reads back negative.
                return m_version >> 24;
            }
        }

        /// <summary>
        /// Minor version.
        /// </summary>
        public Int32 Minor
        {
            get
            {
                // Example: 0x01020003 gives major 1, minor 2, build 3.
                return (m_version >> 16) & 0xFF;
            }
        }

        /// <summary>
        /// Build.
        /// </summary>
        public Int32 Build
        {
            get
            {
                // The build fills the whole low 16 bits.
                return m_version & 0xFFFF;
            }
        }

        /// <summary>
        /// Create firmware version object.
        /// </summary>
        /// <param name="version">Combined version.</param>
        public FirmwareVersion(Int32 version)
        {
            m_version = version;
        }

        /// <summary>
        /// Create firmware version object.
        /// </summary>
        /// <param name="major">Major firmware version.</param>
        /// <param name="minor">Minor firmware version.</param>
        public FirmwareVersion(Int32 major, Int32 minor, Int32 build)
        {
            // Parts are not masked, so a build above 0xFFFF or a minor above 0xFF spills into the
            // higher fields.
            m_version = (major << 24) | (minor << 16) | build;
        }

        /// <summary>
        /// Convert firmware version to string.
        /// </summary>
        /// <returns>The string of major and minor firmware version.</returns>
        public override String ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", Major, Minor, Build);
        }
    }
}
