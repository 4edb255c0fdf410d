/*
 * Sends a firmware image to the device one length-prefixed record at a time over the port handled
 * by the Loader base, reading a one-byte response after each record. Upload is the entry point and
 * turns every failure into a LoaderException, while UploadFirmwarePart runs the send, retry and
 * progress loop.
 */
using System;
using System.IO;

using Brivovo.HW.BootLoader.Engine.Protocol;
using static Brivovo.HW.BootLoader.Engine.Protocol.Formatter;

namespace Brivovo.HW.BootLoader.Engine
{
    internal class Uploader : Loader, IUploaderControl, ILoaderControl, IDisposable
    {
        #region Constructor

        internal Uploader(string portName, int baudrate)
            : base(portName, baudrate) { }

        internal Uploader(Stream streamOfPort)
            : base(streamOfPort) { }

        #endregion

        #region Public methods

        /// <summary>
        /// A LoaderException passes through unchanged; any other exception, such as an overflow
        /// from the length conversion, is wrapped with reason UnexpectedException.
        /// </summary>
        public void Upload(Stream streamFirmware)
        {
            try
            {
                UploadFirmwarePart(streamFirmware);
            }
            catch (LoaderException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new LoaderException(LoaderException.ExceptionReason.UnexpectedException, exception);
            }
        }

        #endregion

        #region Private methods

        private void UploadFirmwarePart(Stream streamFirmware)
        {
            ForwardProgressEvent(new LoaderProgressEventArgs(0));
            CheckForLoadAbort();

            MemoryStream streamFirmwarePart = CopyToMemStream(streamFirmware);
            byte[] firmwareBytes = streamFirmwarePart.GetBuffer();

            int retryCount = 0;
            int firmwareOffset = 0;
            while (firmwareOffset < streamFirmwarePart.Length)
            {
                CheckForLoadAbort();
                SkipAnyReceivedBytes();

                // Each record starts with a big-endian two-byte payload length, and the two prefix
                // bytes are counted too: bytes 0x00 0x05 give 7, so 7 bytes are sent. A payload
                // length above 32765 overflows Int16.
                short commandLen = Convert.ToInt16(1 + 1 + (firmwareBytes[firmwareOffset] << 8) + firmwareBytes[firmwareOffset + 1]);
                Write(firmwareBytes, firmwareOffset, commandLen);

                ResponseCode responseCode = (ResponseCode)ReadByte();
                switch (responseCode)
                {
                    case ResponseCode.Ok:
                        retryCount = 0;
                        firmwareOffset += commandLen;
                        // For example, offset 700 of a 1000-byte stream reports 70.
                        ForwardProgressEvent(new LoaderProgressEventArgs((int)((firmwareOffset * 100) / streamFirmwarePart.Length)));
                        break;

                    case ResponseCode.Timeout:
                        throw new LoaderException(LoaderException.ExceptionReason.NoResponse);

                    // The offset is not advanced, so the same record is resent. Four failures in a
                    // row raise BadCRC, and any Ok resets the count.
                    case ResponseCode.BadCRC:
                    default:
                        retryCount++;
                        if (retryCount >= 4)
                        {
                            throw new LoaderException(LoaderException.ExceptionReason.BadCRC);
                        }
                        break;
                }
            }

            // This tests the buffer length, not the stream length; a non-empty upload reports 100
            // from the last Ok when the final record ends at the stream's end.
            if (firmwareBytes.Length == 0)
            {
                ForwardProgressEvent(new LoaderProgressEventArgs(100));
            }
        }

        #endregion
    }
}
