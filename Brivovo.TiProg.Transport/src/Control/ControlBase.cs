using System;
using System.Globalization;
using System.IO;
using System.Text;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Control
{
    /// <summary>
    ///   Implementation of AVR control using serial port communication.    
    /// </summary>
    /// <remarks>
    ///   The serial port communication expects the byte stream format that
    ///   contains command bytes, command data size and command data bytes.
    /// </remarks>
    public class ControlBase: IControl, IDisposable
    {
        /// <summary>
        /// Frames every request and response that passes over the two streams. It is null until
        /// Init is called.
        /// </summary>
        private AVRCommandFormatter m_commandFormatter;

        private Stream m_streamInPort;

        private Stream m_streamOutPort;

        /// <summary>
        ///   Gets the base input stream.
        /// </summary>
        public Stream BaseInStream
        {
            get { return m_streamInPort; }
        }

        /// <summary>
        ///   Gets the base output stream.
        /// </summary>
        public Stream BaseOutStream
        {
            get { return m_streamOutPort; }
        }

        /// <summary>
        ///   Init control.
        /// </summary>
        /// <param name="outStream">Output stream.</param>
        /// <param name="inStream">Input stream.</param>
        protected void Init(Stream outStream, Stream inStream)
        {
            m_streamInPort = inStream;
            m_streamOutPort = outStream;

            // The formatter writes to outStream and reads from inStream; a single duplex stream
            // may be passed for both.
            m_commandFormatter = new AVRCommandFormatter(outStream, inStream);
        }

        #region IDisposable Members

        /// <summary>
        ///   Dispose all managed and unmanaged resources. 
        /// </summary>
        /// <remarks>
        ///   You can specify your own protection code by overriding
        ///   the Dispose(Boolean disposing) method.
        /// </remarks>     
        public void Dispose()
        {
            // There is no finalizer, so Dispose(false) is never called from this class.
            Dispose(true);
        }

        /// <summary>
        ///   Dispose specific resources. 
        /// </summary>
        /// <remarks>
        ///   When implementing this method you should pay attention to the parameter.
        ///   When the disposing parameter is true,
        ///       (a) unmanaged resources should be released 
        ///       (b) managed resources should be released. 
        ///   When disposing parameter is false, only (a) should execute.
        /// </remarks>
        /// <param name="disposing">
        ///   True, release all managed and unmanaged resources.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Throws NullReferenceException if Init was never called, because the formatter is
                // only created there.
                m_commandFormatter.Dispose();
            }
        }

        #endregion

        #region IControl Members

        /// <summary>
        /// Reads the firmware info.
        /// </summary>
        /// <returns> Firmware info. </returns>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual FirmwareInfo ReadFirmwareInfo()
        {
            try
            {
                // Every operation follows the same pattern: send one request, then expect exactly
                // one response with a matching id, type and data type.
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.GetHeader);
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.GetHeader
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Binary)
                {
                    try
                    {
                        BinaryReader reader = new BinaryReader(new MemoryStream((byte[])response.Data));
                        // The serial number and the version are unsigned 32-bit fields on the wire
                        // and are cast to int.
                        int serialNumber = (int)reader.ReadUInt32();
                        int version = (int)reader.ReadUInt32();

                        // The firmware date is a fixed 8-byte field. Any text after the first NUL
                        // byte is dropped.
                        byte[] dateTimeBytes = reader.ReadBytes(8);
                        UTF8Encoding encoder = new UTF8Encoding();
                        string dateTimeStr = encoder.GetString(dateTimeBytes);
                        int indexOfEndOfCString = dateTimeStr.IndexOf('\0');
                        if (indexOfEndOfCString != -1)
                        {
                            dateTimeStr = dateTimeStr.Substring(0, indexOfEndOfCString);
                        }

                        // The version is passed before the serial number, which is the order the
                        // FirmwareInfo constructor takes.
                        return new FirmwareInfo(version, serialNumber, dateTimeStr);
                    }
                    catch (Exception e)
                    {
                        // A decode failure means the response was too short or malformed, so it is
                        // reported as corrupted.
                        throw new ControlException(ControlException.ReasonType.CorruptedResponse, e);
                    }
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                // ControlException and its subclasses pass through unchanged so their reason is
                // kept; any other exception is wrapped with reason None.
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        /// Reads the status.
        /// </summary>
        /// <returns> Status info. </returns>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual StatusInfo ReadStatus()
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.GetStatus);
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.GetStatus
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Binary)
                {
                    try
                    {
                        BinaryReader reader = new BinaryReader(new MemoryStream((byte[])response.Data));
                        // Status layout: 4-byte state bits, 1-byte clock, 1-byte mode, then a
                        // 2-byte device code, 8 bytes in all.
                        AVRStatus.StateBits state = (AVRStatus.StateBits)reader.ReadUInt32();
                        AVRStatus.Clock clock = (AVRStatus.Clock)reader.ReadByte();
                        AVRStatus.Mode mode = (AVRStatus.Mode)reader.ReadByte();
                        ProgramDevice device = new ProgramDevice(reader.ReadUInt16());
                        return new StatusInfo(state, clock, mode, device);
                    }
                    catch (Exception e)
                    {
                        throw new ControlException(ControlException.ReasonType.CorruptedResponse, e);
                    }
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        /// Selects the device.
        /// </summary>
        /// <param name="device"> Device. </param>
        /// <exception cref="ArgumentException"><paramref name="device"/> has null reference.</exception>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual void SelectDevice(ProgramDevice device)
        {
            try
            {
                // The null check sits inside the try, so the ArgumentException reaches the caller
                // wrapped in a ControlException.
                if (device == null)
                    throw new ArgumentException("Null reference.", "device");

                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.SelectDevice);
                // Only the device code is sent, as a 16-bit value.
                request.SetData(AVRCommand.CmdDataType.Word, device.Code);
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.SelectDevice
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Error)
                {
                    // ReceiveResponse has already thrown on a non-zero error code, so reaching
                    // this point means success.
                    return;
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        /// Creates the device.
        /// </summary>
        /// <param name="createOptions">Create options defined by specific firmware.</param>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual void CreateDevice(int createOptions)
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.CreateDevice);
                // createOptions is sent as 16 bits, so its meaning comes entirely from the
                // firmware.
                request.SetData(AVRCommand.CmdDataType.Word, createOptions);
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.CreateDevice
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Error)
                {
                    return;
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        ///   Read device memory.
        /// </summary>
        /// <param name="memoryType">Memory type to read.</param>
        /// <param name="address">Start address.</param>
        /// <param name="buffer">Buffer for storing read data.</param>
        /// <param name="offset">Offset in the buffer.</param>
        /// <param name="count">Amount of data to read, in bytes.</param>
        /// <param name="continuousRead">Is continuous read operation.</param>
        /// <remarks>
        /// The 'address' units depends on specific memory type. Usually
        /// this is the device logical address. For the 'base' implementation
        /// the memory type has no importance.
        /// </remarks>
        /// <returns>Bytes read operation.</returns>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual uint ReadDevice(MemoryType memoryType, uint address, byte[] buffer, uint offset, uint count, bool continuousRead)
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.ReadDevice);
                // Only the first page uses the caller's continuousRead choice; every later page is
                // sent as continuous.
                ProgramMemoryPage page = new ProgramMemoryPage(memoryType, address, continuousRead ?
                    ProgramMemoryPage.PageOptions.AddressContinue : ProgramMemoryPage.PageOptions.None);
                // Initial capacity is one serialized page, and the stream is reused for every
                // request.
                MemoryStream dataStream = new MemoryStream((int)ProgramMemoryPage.SizeOf);
                BinaryWriter writer = new BinaryWriter(dataStream);

                uint bytesProcessed = 0;
                // A count of zero sends no request and returns 0.
                while (count > 0)
                {
                    // do we need to break operation?
                    CheckForCancel();

                    // get data size, which depends on transport characteristics.
                    uint dataSize = Math.Min(count, ProgramMemoryPage.MaxDataSize);
                    // Each request asks for at most one transport page. For example, a count of
                    // 300 with a page limit of 128 becomes requests of 128, 128 and 44 bytes.
                    page.DataSize = dataSize;

                    // set command
                    dataStream.SetLength(0);
                    // false serializes the header without the data payload, because this is a
                    // read.
                    page.Serialize(writer, false);
                    request.SetData(dataStream);
                    SendRequest(request);

                    // read data from device.
                    AVRCommand response = ReceiveResponse(true);
                    if (response.Id != AVRCommand.CmdId.ReadDevice
                        || response.Type != AVRCommand.CmdType.Response
                        || response.DataType != AVRCommand.CmdDataType.Binary)
                    {
                        // unexpected response;
                        throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                    }

                    // copy received data
                    BinaryReader reader = new BinaryReader(new MemoryStream((byte[])response.Data));
                    // The size is taken from the response page, so the device may return fewer
                    // bytes than requested.
                    page.Deserialize(reader);
                    // A zero-length reply ends the read early, and the return value is less than
                    // the requested count.
                    if (page.DataSize == 0)
                        break;  // for some device type that not support flexible read operations

                    // copy data
                    Array.Copy(page.GetBuffer(), 0, buffer, offset, page.DataSize);

                    // prepare for next data read
                    count -= page.DataSize;
                    // Advancing by the returned size keeps the buffer offset in step with what was
                    // actually received.
                    offset += page.DataSize;
                    // The request address is never advanced here, so later pages depend on the
                    // AddressContinue option to move on.
                    bytesProcessed += page.DataSize;

                    // this is 'continuous read', so we add option
                    page.Options |= ProgramMemoryPage.PageOptions.AddressContinue;

                    // send event
                    PostProgressEvent(memoryType, page.DataSize);
                }

                return bytesProcessed;
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        ///   Write data to device memory.
        /// </summary>
        /// <param name="memoryType">Memory type to write.</param>
        /// <param name="address">Start address.</param>
        /// <param name="buffer">Buffer with written data.</param>
        /// <param name="offset">Buffer offset.</param>
        /// <param name="count">Amount of data to write, in bytes.</param>
        /// <param name="continuousWrite">Is continuous write operation.</param>
        /// <remarks>
        /// The 'address' units depends on specific memory type. Usually
        /// this is the device logical address. For the 'base' implementation
        /// the memory type has no importance.
        /// </remarks>
        /// <returns>Bytes written operation.</returns>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual uint WriteDevice(MemoryType memoryType, uint address, byte[] buffer, uint offset, uint count, bool continuousWrite)
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.WriteDevice);
                // As with reads, only the first page honours continuousWrite; later pages always
                // carry AddressContinue.
                ProgramMemoryPage page = new ProgramMemoryPage(memoryType, address, continuousWrite ?
                    ProgramMemoryPage.PageOptions.AddressContinue : ProgramMemoryPage.PageOptions.None);
                MemoryStream dataStream = new MemoryStream((int)ProgramMemoryPage.SizeOf);
                BinaryWriter writer = new BinaryWriter(dataStream);

                // The do-while sends at least one request, so a count of zero still sends one
                // empty write page.
                uint bytesProcessed = 0;
                do
                {
                    // do we need to break operation?
                    CheckForCancel();

                    // get data size, which depends on transport characteristics.
                    uint dataSize = Math.Min(count, ProgramMemoryPage.MaxDataSize);
                    // When dataSize is zero the page keeps whatever data it last held.
                    if (dataSize > 0)
                    {
                        page.SetData(buffer, offset, dataSize);
                    }

                    // set command
                    dataStream.SetLength(0);
                    // true includes the data payload in the serialized page.
                    page.Serialize(writer, true);
                    request.SetData(dataStream);
                    SendRequest(request);

                    // read data from device.
                    AVRCommand response = ReceiveResponse(true);
                    if (response.Id != AVRCommand.CmdId.WriteDevice
                        || response.Type != AVRCommand.CmdType.Response
                        || response.DataType != AVRCommand.CmdDataType.Error)
                    {
                        // unexpected response;
                        throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                    }

                    // operation has succeeded.

                    // prepare for next data write
                    count -= dataSize;
                    // The address is not changed between pages; the AddressContinue option is what
                    // carries the write forward.
                    offset += dataSize;
                    // Progress counts the bytes that were sent, since an Error response
                    // carries no length.
                    bytesProcessed += dataSize;

                    // this is 'continuous write', so we add option
                    page.Options |= ProgramMemoryPage.PageOptions.AddressContinue;

                    // send event
                    PostProgressEvent(memoryType, dataSize);
                }
                while (count > 0);

                return bytesProcessed;
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        
        }

        /// <summary>
        /// Erases the device.
        /// </summary>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual void EraseDevice()
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.EraseDevice);
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.EraseDevice
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Error)
                {
                    return;
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        /// Closes to device.
        /// </summary>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        /// <remarks>
        /// This method post command to device with requests to close last device.
        /// After that, device can be working without device selection.
        /// </remarks>
        public virtual void CloseDevice()
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.CloseDevice);
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.CloseDevice
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Error)
                {
                    return;
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        /// Sets the clock.
        /// </summary>
        /// <param name="clock"> Clock. </param>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual void SetClock(AVRStatus.Clock clock)
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.SetClock);
                request.SetData(AVRCommand.CmdDataType.Word, clock);
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.SetClock
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Error)
                {
                    return;
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        /// Sets the mode.
        /// </summary>
        /// <param name="mode">Mode.</param>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual void SetMode(AVRStatus.Mode mode)
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.SetMode);
                request.SetData(AVRCommand.CmdDataType.Word, mode);
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.SetMode
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Error)
                {
                    return;
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        }

        /// <summary>
        /// Sets the transparent mode.
        /// </summary>
        /// <param name="mode">Transport mode.</param>
        /// <param name="clock">Transport clock.</param>
        /// <exception cref="IOException">I/O error occurs.</exception>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        public virtual void SetTransparentMode(AVRStatus.Mode mode, AVRStatus.Clock clock)
        {
            try
            {
                AVRCommand request = new AVRCommand(AVRCommand.CmdType.Request, AVRCommand.CmdId.SetTransparentMode);
                // The mode goes in the high byte and the clock in the low byte. For example, mode
                // 2 and clock 1 give 0x0201.
                request.SetData(AVRCommand.CmdDataType.Word, (((byte)mode) << 8 | (byte)clock));
                SendRequest(request);

                // read data from device.
                AVRCommand response = ReceiveResponse(true);
                if (response.Id == AVRCommand.CmdId.SetTransparentMode
                     && response.Type == AVRCommand.CmdType.Response
                     && response.DataType == AVRCommand.CmdDataType.Error)
                {
                    return;
                }
                else
                {
                    // unexpected response;
                    throw new ControlException(ControlException.ReasonType.UnexpectedResponse);
                }
            }
            catch (ControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ControlException(ControlException.ReasonType.None, e);
            }
        
        }

        /// <summary>
        /// Gets or sets the test transport flag.
        /// </summary>
        /// <value>Test transport flag.</value>
        /// <remarks>
        /// If test transport flag is true, any subsequent data received are discarded.
        /// </remarks>
        public bool TestTransport
        {
            // Version 255 marks the test transport state; any other value means normal operation.
            get { return m_commandFormatter.CurrentVersion == (int)AVRCommand.VersionOfFormat.Test; }
            set
            {
                if (value)
                    m_commandFormatter.CurrentVersion = (int)AVRCommand.VersionOfFormat.Test;
                else
                    m_commandFormatter.CurrentVersion = AVRCommandFormatter.LatestVersion;
            }
        }

        #endregion


        #region Event Support

        /// <summary>
        /// Backing delegate for CancelEvent. The Synchronized accessors lock on the instance while
        /// handlers are added or removed.
        /// </summary>
        private EventHandler<CancelEventArgs> m_cancelEvent;

        private EventHandler<ProgressEventArgs> m_progressEvent;


        /// <summary>
        /// Occurs when some operation is executing
        /// </summary>
        public event EventHandler<CancelEventArgs> CancelEvent
        {
            // Synchronized locks this instance so that concurrent add and remove calls do not lose
            // handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_cancelEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_cancelEvent -= value; }
        }

        
        /// <summary>
        ///   Notifies about data progress created when data uploading or downloading.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { m_progressEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { m_progressEvent -= value; }
        }

        #endregion

        #region Protected Methods
          

        /// <summary>
        ///   Send request.
        /// </summary>
        /// <param name="request">Request to send.</param>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        /// <exception cref="ControlException">General communication error.</exception>
        protected virtual void SendRequest(AVRCommand request)
        {
            // 1. Skip any data received.
            //
            SkipAnyDataReceived(1);

            // 2. Serialize request.
            //
            m_commandFormatter.Serialize(request);
        }


        /// <summary>
        ///   Receive response.
        /// </summary>
        /// <param name="allowErrorException">If specified a ControlErrorException will be thrown if response has error.</param>
        /// <returns>Received response.</returns>
        /// <exception cref="TimeoutException">Operation timeout.</exception>
        /// <exception cref="ControlException">General communication error.</exception>
        protected virtual AVRCommand ReceiveResponse(bool allowErrorException)
        {
            // A stream that ends before a full response is read is reported as NoResponse.
            try
            {
                // 1. Deserialize response.
                //
                AVRCommand response = m_commandFormatter.Deserialize();

                // 2. Check if error posted back.
                //
                if (response.DataType == AVRCommand.CmdDataType.Error)
                {
                    // 2.1 On error, we generate exception. This result leads to error procedures.
                    //
                    ControlErrorException.ErrorCode code = (ControlErrorException.ErrorCode)Convert.ToInt32(response.Data, CultureInfo.InvariantCulture);
                    // Error code 0 means success. When allowErrorException is false the caller
                    // gets the error response back and must check the code itself.
                    if (allowErrorException && code != ControlErrorException.ErrorCode.None)
                        throw new ControlErrorException(code);
                }

                // 3. Return received response
                // 
                return response;
            }
            catch (EndOfStreamException)
            {
                throw new ControlException(ControlException.ReasonType.NoResponse);
            }
        }


        /// <summary>
        ///   Skip any data received.
        /// </summary>
        /// <param name="timeoutForSkipping">Reading timeout for operation.</param>
        protected void SkipAnyDataReceived(int timeoutForSkipping)
        {
            // -1 is only a placeholder; the previous timeout is restored only when timeoutChanged
            // is set.
            int timeoutPreviously = -1;
            bool timeoutChanged = false;
            try
            {
                // at first, let's store current ReadTimeout, and update it to require timeout.
                if (BaseInStream.CanTimeout)
                {
                    timeoutPreviously = BaseInStream.ReadTimeout;
                    // A 1 ms timeout lets the drain loop end quickly once no more input is
                    // waiting.
                    if (timeoutPreviously != timeoutForSkipping)
                    {
                        BaseInStream.ReadTimeout = timeoutForSkipping;
                        timeoutChanged = true;
                    }
                }

                // Stale bytes left over from an earlier exchange are drained so they cannot be
                // read as the next response.
                int countOfBytes = 0;
                byte[] buffer = new byte[16];
                do
                {
                    // The loop ends when Read returns 0 at end of stream or throws on timeout;
                    // both are treated as drained.
                    countOfBytes = BaseInStream.Read(buffer, 0, buffer.Length);
                }
                while (countOfBytes > 0);
            }
            catch (Exception)
            {
            }
            finally
            {
                // at the end, let's restore original timeout - it doesn't depend whether exception thrown.
                if (timeoutChanged)
                {
                    // Restoring the timeout keeps the following response read on its normal
                    // timeout instead of the short skipping one.
                    BaseInStream.ReadTimeout = timeoutPreviously;
                }
            }
        }


        /// <summary>
        /// Check, if operation was canceled by user.
        /// </summary>
        /// <exception cref="ControlException">Operation was canceled by user.</exception>
        protected void CheckForCancel()
        {
            // if any handler is attached, let's try this handler
            if (m_cancelEvent != null)
            {
                // A new args object is used for each check, so a cancel request from one check
                // does not carry over to the next.
                CancelEventArgs args = new CancelEventArgs();
                // Handlers run on the calling thread between pages, so cancellation only takes
                // effect at a page boundary.
                m_cancelEvent(this, args);

                // if user request operation canceling, let's raise cancel error.
                if (args.Cancel)
                    throw new ControlException(ControlException.ReasonType.Canceled);
            }
        }


        /// <summary>
        /// Post Progress Event.
        /// </summary>
        /// <param name="memoryType">Memory type.</param>
        /// <param name="bytesProcessed">Bytes that has been processed.</param>
        /// <remarks>
        /// Firmware control derived-classes have to call this method from their
        /// data uploading or downloading operations to process event handlers,
        /// if any specified.
        /// </remarks>
        protected void PostProgressEvent(MemoryType memoryType, uint bytesProcessed)
        {
            // if any handler is attached, let's post the handler-event
            if (m_progressEvent != null)
            {
                // The count passed is the size of this page only, not a running total, so
                // listeners must add the values up themselves.
                ProgressEventArgs args = new ProgressEventArgs(memoryType, bytesProcessed);
                m_progressEvent(this, args);
            }
        }

        #endregion

    }
}
