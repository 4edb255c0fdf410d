using System;
using System.Globalization;
using System.IO;

namespace Brivovo.TiProg.Transport.Control
{
    /// <summary>
    /// Format serializer/deserializer for AVR command.
    /// </summary>
    public sealed class AVRCommandFormatter
        : IDisposable
    {
        /// <summary>
        /// The version of latest response.
        /// </summary>
        Interop.AVRCommand.VersionOfFormat m_versionOfLatestResponse = Interop.AVRCommand.VersionOfFormat.None;

        //--//

        /// <summary>
        /// Latest version of format.
        /// </summary>
        public static Int32 LatestVersion
        {
            get
            {
                return (Int32)Interop.AVRCommand.VersionOfFormat.Version1;
            }
        }

        /// <summary>
        /// The current version to use.
        /// </summary>
        private Interop.AVRCommand.VersionOfFormat m_currentVersion = Interop.AVRCommand.VersionOfFormat.Version1;

        public Int32 CurrentVersion
        {
            get
            {
                return (Int32)m_currentVersion;
            }
            set
            {
                Interop.AVRCommand.VersionOfFormat version = (Interop.AVRCommand.VersionOfFormat)value;

                // Only version 1, or the test version 255, is accepted; anything else throws and
                // the current version is left as it was.
                CheckVersion(version, Interop.AVRCommand.VersionOfFormat.Version1, true);

                m_currentVersion = version;
            }
        }

        /// <summary>
        /// The version of latet response received. 
        /// </summary>
        public Int32 VersionOfLatestResponse
        {
            get
            {
                return (Int32)m_versionOfLatestResponse;
            }
        }

        //--//

        /// <summary>
        /// Binary writer.
        /// </summary>
        private BinaryWriter m_binaryWriter;

        /// <summary>
        /// Binary writer.
        /// </summary>
        public BinaryWriter Writer
        {
            get
            {
                return m_binaryWriter;
            }
        }

        /// <summary>
        /// Binary reader.
        /// </summary>
        private BinaryReaderExact m_binaryReader;

        /// <summary>
        /// Binary reader.
        /// </summary>
        public BinaryReaderExact Reader
        {
            get
            {
                return m_binaryReader;
            }
        }

        //--//

        /// <summary>
        /// Create object to serialize and deserialize.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="inputStream">The input stream.</param>
        public AVRCommandFormatter(Stream outputStream, Stream inputStream)
        {
            m_binaryWriter = new BinaryWriter(outputStream);
            m_binaryReader = new BinaryReaderExact(inputStream);
        }

        //--//

        /// <summary>
        /// Check version.
        /// </summary>
        /// <param name="version">The version to check.</param>
        /// <param name="latestVersion">The latest version to check againts.</param>
        /// <param name="acceptTestVersion">The test version ok?</param>
        private static void CheckVersion(
            Interop.AVRCommand.VersionOfFormat version,
            Interop.AVRCommand.VersionOfFormat latestVersion,
            Boolean acceptTestVersion)
        {
            // test version ok
            if (acceptTestVersion && (version == Interop.AVRCommand.VersionOfFormat.Test))
            {
                // The test version 255 skips the range check, which it would otherwise fail.
                return;
            }

            // too old or too new version ?
            if (version > latestVersion)
            {
                throw new NotSupportedException(
                    String.Format(CultureInfo.InvariantCulture, "Unsupported version = {0}.", (Int32)version));
            }

            switch (version)
            {
                case Interop.AVRCommand.VersionOfFormat.Version1:
                    break;

                default:
                    throw new NotSupportedException(
                        String.Format(CultureInfo.InvariantCulture, "Unknown version = {0}.", (Int32)version));
            }
        }

        /// <summary>
        /// Serialize AVR command.
        /// </summary>
        /// <param name="command">The command to serialize.</param>
        public void Serialize(
            Interop.AVRCommand command
            )
        {
            // create stream to serialize data (not to send invalid data)
            MemoryStream memoryStream = new MemoryStream();
            
            // create memory binary writer on top of memory stream (temporary use)
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
            {
                // write version
                binaryWriter.Write((Byte)m_currentVersion);

                // serialize request
                switch (m_currentVersion)
                {
                    case Interop.AVRCommand.VersionOfFormat.Test:
                    case Interop.AVRCommand.VersionOfFormat.Version1:
                        SerializeRequestVersion1(binaryWriter, command);
                        break;

                    default:
                        throw new NotImplementedException(
                            String.Format(CultureInfo.InvariantCulture,
                            "Not implemented serializator for version = {0}.", (Int32)m_versionOfLatestResponse));
                }

                // finish use of memory binary stream
                binaryWriter.Flush();

                // write to output stream
                m_binaryWriter.Write(memoryStream.GetBuffer(), 0, (Int32)memoryStream.Length);
                m_binaryWriter.Flush();
            }
        }

        /// <summary>
        /// Deserialize AVR command.
        /// </summary>
        /// <returns>The deserialized AVR command.</returns>
        public Interop.AVRCommand Deserialize()
        {
            try
            {
                // read version
                m_versionOfLatestResponse = (Interop.AVRCommand.VersionOfFormat)m_binaryReader.ReadByte();
            }
            catch (TimeoutException)
            {
                // map timeout exception to end of stream
                throw new EndOfStreamException();
            }

            // check the version
            CheckVersion(m_versionOfLatestResponse, m_currentVersion, false);

            // deserialize response
            try
            {
                return DeserializeResponseForVersion();
            }
            catch (EndOfStreamException)
            {
                // A stream that ends inside a frame is reported as bad format, not as no reply.
                throw new FormatException("Unexpected end of stream.");
            }
            catch (TimeoutException)
            {
                throw new FormatException("Unexpected end of stream.");
            }
            catch (NotImplementedException)
            {
                // Rethrown unchanged so an unhandled version is not reported as bad data.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a value out of range, becomes a FormatException that
                // keeps the cause.
                throw new FormatException("Unexpected data or exception.", ex);
            }
        }

        private Interop.AVRCommand DeserializeResponseForVersion()
        {
            switch (m_versionOfLatestResponse)
            {
                case Interop.AVRCommand.VersionOfFormat.Version1:
                case Interop.AVRCommand.VersionOfFormat.Test:
                    return DeserializeResponseVersion1();

                default:
                    throw new NotImplementedException(
                        String.Format(CultureInfo.InvariantCulture,
                        "Not implemented deserializator for version = {0}.", (Int32)m_versionOfLatestResponse));
            }
        }

        //--//

        /// <summary>
        /// Serialize request according to version 1.
        /// </summary>
        /// <param name="binaryWriter">The target binary writer.</param>
        /// <param name="command">The command to serialie with.</param>
        private static void SerializeRequestVersion1(
            BinaryWriter binaryWriter, Interop.AVRCommand command
            )
        {
            // Version 1 frame: id, type and data type as one byte each, then a 4-byte
            // little-endian value or length.
            binaryWriter.Write((Byte)command.Id);
            binaryWriter.Write((Byte)command.Type);
            binaryWriter.Write((Byte)command.DataType);

            switch (command.DataType)
            {
                case Interop.AVRCommand.CmdDataType.None:
                    // A zero is written even with no data, so every frame has the same header
                    // size.
                    binaryWriter.Write((UInt32)0);
                    break;

                case Interop.AVRCommand.CmdDataType.Byte:
                case Interop.AVRCommand.CmdDataType.Word:
                case Interop.AVRCommand.CmdDataType.DWord:
                case Interop.AVRCommand.CmdDataType.Error:
                    // Scalar data goes in the 4-byte field itself; no payload follows.
                    binaryWriter.Write(Convert.ToUInt32(command.Data, CultureInfo.InvariantCulture));
                    break;

                case Interop.AVRCommand.CmdDataType.Binary:
                {
                    Byte[] buffer = (Byte[])command.Data;

                    // For arrays the field holds the byte length and the bytes follow it.
                    binaryWriter.Write((UInt32)buffer.Length);
                    binaryWriter.Write(buffer, 0, buffer.Length);
                }
                break;
            }
        }

        /// <summary>
        /// Deserialize response according to version 1.
        /// </summary>
        /// <returns>The command deserialized from version 1.</returns>
        private Interop.AVRCommand DeserializeResponseVersion1()
        {
            // id, type, dataType
            Interop.AVRCommand.CmdId id = (Interop.AVRCommand.CmdId)m_binaryReader.ReadByte();
            Interop.AVRCommand.CmdType type = (Interop.AVRCommand.CmdType)m_binaryReader.ReadByte();
            Interop.AVRCommand.CmdDataType dataType = (Interop.AVRCommand.CmdDataType)m_binaryReader.ReadByte();

            // create command
            Interop.AVRCommand command = new Interop.AVRCommand(type, id);

            // data
            Object data = null;
            // This field is always read; it is the value itself for scalar types and the length
            // for arrays.
            UInt32 dataSize = m_binaryReader.ReadUInt32();

            switch (dataType)
            {
                case Interop.AVRCommand.CmdDataType.None:
                    break;

                case Interop.AVRCommand.CmdDataType.Byte:
                    // Convert throws OverflowException if the value does not fit, and Deserialize
                    // turns that into a FormatException.
                    data = Convert.ToByte(dataSize);
                    break;

                case Interop.AVRCommand.CmdDataType.Word:
                    data = Convert.ToUInt16(dataSize);
                    break;

                case Interop.AVRCommand.CmdDataType.DWord:
                case Interop.AVRCommand.CmdDataType.Error:
                    data = dataSize;
                    break;

                case Interop.AVRCommand.CmdDataType.Binary:
                {
                    // Array lengths above 65535 overflow here and are treated as bad format.
                    UInt16 length = Convert.ToUInt16(dataSize);

                    data = m_binaryReader.ReadExactBytes(length);
                }
                break;

                default:
                    throw new FormatException(
                        String.Format(CultureInfo.InvariantCulture, "Unknown data type = {0}.", (Int32)dataType));
            }

            command.SetData(dataType, data);

            return command;
        }

        //--//

        public void Dispose()
        {
            if (m_binaryWriter != null)
            {
                // Closing the reader and writer also closes the streams passed to the constructor.
                m_binaryWriter.Close();
            }

            if (m_binaryReader != null)
            {
                m_binaryReader.Close();
            }
        }
    }

    //--//
    //--//
    //--//

    /// <summary>
    /// Reader with exact byte count returning.
    /// </summary>
    public class BinaryReaderExact
        : BinaryReader
    {
        /// <summary>
        /// Construct exact byte reader.
        /// </summary>
        /// <param name="stream">The stream to read from.</param>
        public BinaryReaderExact(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Read exact count of bytes from stream.
        /// </summary>
        /// <param name="count">The count of bytes to read.</param>
        /// <returns>The buffer filled with bytes read from stream.</returns>
        public Byte[] ReadExactBytes(Int32 count)
        {
            Byte[] buffer = new Byte[count];
            Int32 offset = 0;

            while (count > 0)
            {
                // Read may return fewer bytes than asked, so the loop keeps reading until the
                // count is met.
                Int32 read = Read(buffer, offset, count);
                // Zero means the stream ended before enough bytes came.
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }

                offset += read;
                count -= read;
            }

            return buffer;
        }
    }
}
