using System;
using System.IO;

namespace Brivovo.D2XX
{
    /// <summary>
    /// Stream over an already opened driver handle; it does not own the handle and never closes it.
    /// </summary>
    public class D2xxStream : Stream
    {
        /// <summary>
        /// Handle to the D2xx Com Port.
        /// </summary>
        private uint m_hPort;

        /// <summary>
        /// Read timeout.
        /// </summary>
        private int m_readTimeout;

        /// <summary>
        /// Write timeout.
        /// </summary>
        private int m_writeTimeout;

        /// <summary>
        /// Constructor of a D2xx Stream.
        /// </summary>
        /// <param name="hPort"></param>
        internal D2xxStream(uint hPort)
        {
            m_hPort = hPort;
        }

        /// <summary>
        /// Overload of the dispose method. Releases the resources used by the stream; the device handle stays open.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // No resources of its own are released; the handle stays open for the owning port to
            // close.
            try
            {
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region Stream overrides
        /// <summary>
        /// Returns true.
        /// </summary>
        public override bool CanRead => true;
        /// <summary>
        /// Returns false.
        /// </summary>
        public override bool CanSeek => false;
        /// <summary>
        /// Returns true.
        /// </summary>
        public override bool CanWrite => true;
        /// <summary>
        /// Returns true.
        /// </summary>
        public override bool CanTimeout => true;
        /// <summary>
        /// Read timeout accessor. Changing its value will also set the timeout of the underlying com port.
        /// </summary>
        public override int ReadTimeout
        {
            // Both timeouts start at zero until the owning port sets them.
            get { return m_readTimeout; }
            set
            {
                m_readTimeout = value;
                // Each setter sends both timeouts at once, so the other stored value is sent again
                // unchanged.
                SetTimeouts(value, WriteTimeout);
            }
        }
        /// <summary>
        /// Write timeout accessor. Changing its value will also set the timeout of the underlying com port.
        /// </summary>
        public override int WriteTimeout
        {
            get { return m_writeTimeout; }
            set
            {
                m_writeTimeout = value;
                SetTimeouts(ReadTimeout, value);
            }
        }
        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void Flush() { }
        /// <summary>
        /// Not implemented. Always throws the <see cref="NotSupportedException"/> exception when accessed.
        /// </summary>
        public override long Length { get { throw new NotSupportedException(); } }
        /// <summary>
        /// Not implemented. Always throws the <see cref="NotSupportedException"/> exception when accessed.
        /// </summary>
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        /// <summary>
        /// Reads a number of bytes from the stream and stores them in a byte array.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns>the number of bytes read.</returns>
        /// <exception cref="D2xxException">
        /// Thrown on error from D2xx Driver.<br>
        /// </exception>
        /// <exception cref="TimeoutException">Nothing came within the read timeout.</exception>
        public unsafe override int Read(byte[] buffer, int offset, int count)
        {
            // Taking the address of buffer[offset] checks that offset is in range; count is checked
            // against the space left after it.
            if (count > buffer.Length - offset)
                throw new ArgumentException("count is larger than the space left in the buffer.");
            fixed (byte* pBuffer = &buffer[offset])
            {
                uint bytesRead = 0;
                // The driver may return fewer bytes than requested when the read timeout ends, and
                // zero when nothing arrived.
                var status = D2xxInterop.FT_Read(m_hPort, pBuffer, (uint)count, ref bytesRead);
                if (status != D2xxInterop.FT_STATUS.FT_OK)
                {
                    throw new D2xxException("FT_Read", status);
                }

                // Nothing read means the read timeout ended, as on a serial port, not end of stream.
                if (bytesRead == 0 && count > 0)
                    throw new TimeoutException("The read timed out.");
                return (int)bytesRead;
            }
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }
        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes data to the stream using an array of bytes.
        /// </summary>
        /// <param name="buffer">byte[] array containing the data.</param>
        /// <param name="offset">number of bytes to skip at the beginning of the array.</param>
        /// <param name="count">number of bytes to write.<br></br>
        /// Must be smaller than the supplied buffer's length.
        /// </param>
        /// <exception cref="D2xxException">
        /// Thrown on error from D2xx Driver.
        /// </exception>
        /// <exception cref="TimeoutException">Not all bytes were sent within the write timeout.</exception>
        public override unsafe void Write(byte[] buffer, int offset, int count)
        {
            if (count > buffer.Length - offset)
                throw new ArgumentException("count is larger than the bytes left in the buffer.");
            fixed (byte* pBuffer = &buffer[offset])
            {
                uint bytesWritten = 0;
                var status = D2xxInterop.FT_Write(m_hPort, pBuffer, (uint)count, ref bytesWritten);
                if (status != D2xxInterop.FT_STATUS.FT_OK)
                {
                    throw new D2xxException("FT_Write", status);
                }
                // A short write means the write timeout ended before all bytes were sent.
                if (bytesWritten < count)
                    throw new TimeoutException("The write timed out.");
            }
        }
        #endregion

        private void SetTimeouts(int readTimeout, int writeTimeout)
        {
            // Negative values are cast to unsigned, so -1 reaches the driver as the largest 32-bit
            // value.
            D2xxInterop.FT_STATUS status = D2xxInterop.FT_SetTimeouts(m_hPort, (uint)readTimeout, (uint)writeTimeout);
            if (status != D2xxInterop.FT_STATUS.FT_OK)
            {
                throw new D2xxException("FT_SetTimeouts", status);
            }
        }
    }
}
