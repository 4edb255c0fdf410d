namespace Brivovo.D2XX
{
    /*
     @brief     D2xx Virtual Coom Port.
     
     This class was designed to provide a simple virtual serial port interface upon the FDTI Driver to use Simple FTDI devices as Serial Port devices.
     It provides a similarly looking interface as the well known and documented .NET SerialPort class.
     */
    using System.IO;
    using System.IO.Ports;

    /// <summary>
    /// Serial-port-like wrapper over a device opened by serial number. Settings are kept in fields
    /// and pushed to the driver on Open, and again on each change while the port is open.
    /// </summary>
    public class D2xxComPort
    {
        /// <summary>
        /// Handle to the D2xx Com Port.
        /// </summary>
        private uint m_hPort;

        /// <summary>
        /// .Net stream of the D2xx Com Port.
        /// </summary>
        private Stream m_stream;

        /// <summary>
        /// Name of the com port.
        /// </summary>
        private string m_portName;

        /// <summary>
        /// Baud rate of the com port.
        /// </summary>
        private int m_baudRate = 9600;

        /// <summary>
        /// Write timeout of the com port.
        /// </summary>
        private int m_writeTimeout = -1;

        /// <summary>
        /// Read timeout of the com port.
        /// </summary>
        private int m_readTimeout = -1;

        /// <summary>
        /// Handshake mode of the com port.
        /// </summary>
        private Handshake m_handshake;

        /// <summary>
        /// Data bits of the com port.
        /// </summary>
        private int m_dataBits = 8;

        /// <summary>
        /// Stop bits of the com port.
        /// </summary>
        private StopBits m_stopBits = StopBits.Two;

        /// <summary>
        /// Parity mode of the com port.
        /// </summary> 
        private Parity m_parity;

        /// <summary>
        /// Latency timer of the com port.
        /// </summary>
        private int m_latencyTimer = -1;

        /*!
        @brief      Constructor of a D2xx Com Port.
        
        @param  [in]    portName
        serial number of the targeted 
        @param  [in]    baudRate:
        targeted baud rate
        @param  [in]    parity:
        targeted parity
        @param  [in]    dataBits
        targeted data bits
        @param  [in]    stopBits:
        targeted stop bits
    
        @see        D2xx::Open
        */
        public D2xxComPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            // Each setter only stores the value here because the handle is still zero, so nothing
            // reaches the driver until Open.
            PortName = portName;
            BaudRate = baudRate;
            // Handshake.None matches the field's default value, so this setter stores nothing and
            // the field just keeps None.
            Handshake = Handshake.None;
            DataBits = dataBits;
            StopBits = stopBits;
            Parity = parity;
        }

        /*!
        @brief  Opens and configures a D2xx Com Port from its serial number.

        @exception  D2xxException.<br>
        Thrown on error from D2xx Driver.<br>

        @see        D2xx::Open
        */
        public unsafe void Open()
        {
            //open
            var bytes = D2xxUtilz.TextToBytes(PortName);
            // The driver reads the serial number as a null-terminated string, so a zero byte is
            // appended after the encoded text.
            var byteList = new System.Collections.Generic.List<byte>(bytes);
            byteList.Add(0); //adds the padding to null-terminate it.
            bytes = byteList.ToArray();

            // The buffer stays pinned only inside the fixed block, which is enough because the
            // driver reads the string during the call alone.
            D2xxInterop.FT_STATUS status = D2xxInterop.FT_STATUS.FT_OK;
            fixed (byte* pSerial = bytes)
            {
                status = D2xxInterop.FT_OpenEx(pSerial, D2xxInterop.FT_OPEN_BY_SERIAL_NUMBER, ref m_hPort);
                if (status != D2xxInterop.FT_STATUS.FT_OK)
                {
                    throw new D2xxException("FT_OpenEx", status);
                }
            }

            try
            {
                //create stream
                m_stream = new D2xxStream(m_hPort);
                // Setting either timeout on the stream pushes both values to the driver, so the stream
                // must already hold the handle.
                m_stream.ReadTimeout = ReadTimeout;
                m_stream.WriteTimeout = WriteTimeout;

                //configure
                SetBaudRate(BaudRate);
                // Configuration comes before the purge, so bytes received under earlier settings are
                // thrown away.
                SetFlowControl(Handshake);
                SetDataCharacteristics(DataBits, StopBits, Parity);
                // -1 means never set: the driver keeps its own latency timer.
                if (LatencyTimer != -1)
                    SetLatencyTimer(LatencyTimer);

                //purge buffer
                status = D2xxInterop.FT_Purge(m_hPort, D2xxInterop.FT_PURGE_RX | D2xxInterop.FT_PURGE_TX);
                if (status != D2xxInterop.FT_STATUS.FT_OK)
                {
                    throw new D2xxException("FT_Purge", status);
                }
            }
            catch
            {
                // If the purge or any setup step fails, the handle is closed again before the
                // exception goes on.
                Close();
                throw;
            }
        }

        /*!
        @brief  Closes a D2xx Com Port.
        
        @exception  D2xxException.<br>
        Thrown on error from D2xx Driver.<br>
            
        @see        D2xx::Close
        */
        public void Close()
        {
            // The stream is dropped first because it shares the handle that is closed below.
            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }

            // A zero handle means not open, so a second Close does nothing.
            if (m_hPort != 0)
            {
                D2xxInterop.FT_STATUS status = D2xxInterop.FT_Close(m_hPort);
                // The handle is cleared before the status check, so the port counts as closed even
                // when FT_Close reports an error.
                m_hPort = 0;

                if (status != D2xxInterop.FT_STATUS.FT_OK)
                {
                    throw new D2xxException("FT_Close", status);
                }
            }
        }

        //----------------------------------------------
        // private part:
        //----------------------------------------------

        void SetBaudRate(int baudRate)
        {
            D2xxInterop.FT_STATUS status = D2xxInterop.FT_SetBaudRate(m_hPort, (uint)baudRate);
            if (status != D2xxInterop.FT_STATUS.FT_OK)
            {
                throw new D2xxException("FT_SetBaudRate", status);
            }
        }

        /// <summary>
        /// Handshake values without a case, including None, map to no flow control.
        /// </summary>
        void SetFlowControl(Handshake handshake)
        {
            // The driver takes a 16-bit flow code.
            ushort flowControl = D2xxInterop.FT_FLOW_NONE;
            switch (handshake)
            {
                case Handshake.XOnXOff: flowControl = D2xxInterop.FT_FLOW_XON_XOFF; break;
                case Handshake.RequestToSend: flowControl = D2xxInterop.FT_FLOW_RTS_CTS; break;
                // The driver takes one mode at a time, so this combined mode gets the RTS/CTS lines
                // it names.
                case Handshake.RequestToSendXOnXOff: flowControl = D2xxInterop.FT_FLOW_RTS_CTS; break;
            }

            // The standard XOn (DC1) and XOff (DC3) characters; the driver reads them only in
            // XOn/XOff mode.
            D2xxInterop.FT_STATUS status = D2xxInterop.FT_SetFlowControl(m_hPort, flowControl, 0x11, 0x13);
            if (status != D2xxInterop.FT_STATUS.FT_OK)
            {
                throw new D2xxException("FT_SetFlowControl", status);
            }

        }
        void SetDataCharacteristics(int dataBits, StopBits stopBits, Parity parity)
        {
            // Any data bit count other than 5, 6 or 7 falls back to 8 bits.
            byte wordLength = D2xxInterop.FT_BITS_8;
            switch (dataBits)
            {
                case 5: wordLength = D2xxInterop.FT_BITS_5; break;
                case 6: wordLength = D2xxInterop.FT_BITS_6; break;
                case 7: wordLength = D2xxInterop.FT_BITS_7; break;
            }
            // StopBits.Two and every value without a case, including None, become two stop bits.
            byte stopBitsCode = D2xxInterop.FT_STOP_BITS_2;
            switch (stopBits)
            {
                case StopBits.One: stopBitsCode = D2xxInterop.FT_STOP_BITS_1; break;
                case StopBits.OnePointFive: stopBitsCode = D2xxInterop.FT_STOP_BITS_1_5; break;
            }

            // Parity.None and unknown values become no parity.
            byte parityCode = D2xxInterop.FT_PARITY_NONE;
            switch (parity)
            {
                case Parity.Odd: parityCode = D2xxInterop.FT_PARITY_ODD; break;
                case Parity.Even: parityCode = D2xxInterop.FT_PARITY_EVEN; break;
                case Parity.Mark: parityCode = D2xxInterop.FT_PARITY_MARK; break;
                case Parity.Space: parityCode = D2xxInterop.FT_PARITY_SPACE; break;
            }

            // All three settings are sent together, so a change to one resends the other two as
            // they are stored.
            D2xxInterop.FT_STATUS status = D2xxInterop.FT_SetDataCharacteristics(m_hPort, wordLength, stopBitsCode, parityCode);
            if (status != D2xxInterop.FT_STATUS.FT_OK)
            {
                throw new D2xxException("FT_SetDataCharacteristics", status);
            }
        }
        void SetLatencyTimer(int latencyTimer)
        {
            // Only the low byte is sent: 258 becomes 2, and the default of -1 becomes 255.
            D2xxInterop.FT_STATUS status = D2xxInterop.FT_SetLatencyTimer(m_hPort, (byte)(latencyTimer & 0xFF));

            if (status != D2xxInterop.FT_STATUS.FT_OK)
            {
                throw new D2xxException("FT_SetLatencyTimer", status);
            }
        }

        //---------------------------
        //Cbus pins related methods:
        //---------------------------
        void SetCBUSBits(byte value)
        {
            // Writing the pins while closed is silently ignored.
            if (!IsOpen)
                return;

            // The given byte is passed as the pin mask argument, with the mode fixed to the
            // auxiliary pin mode.
            D2xxInterop.FT_STATUS status = D2xxInterop.FT_SetBitMode(m_hPort, value, D2xxInterop.FT_BITMODE_CBUS);
            if (status != D2xxInterop.FT_STATUS.FT_OK)
            {
                throw new D2xxException("FT_SetBitMode", status);
            }
        }
        byte GetCBUSBits()
        {
            // Reading while closed returns 0xFF instead of throwing.
            if (!IsOpen) return 0xFF;

            byte value = 0;
            D2xxInterop.FT_STATUS status = D2xxInterop.FT_GetBitMode(m_hPort, ref value);
            if (status != D2xxInterop.FT_STATUS.FT_OK)
            {
                throw new D2xxException("FT_GetBitMode", status);
            }

            return value;
        }

        /// <summary>
        /// A handle of zero is the only sign of a closed port.
        /// </summary>
        public bool IsOpen => m_hPort != 0;
        public Stream BaseStream => m_stream;
        public string PortName
        {
            get { return m_portName; }
            set
            {
                // Setting the same name again does nothing, so no reopen takes place.
                if (value != m_portName)
                {
                    // An open port is closed and reopened under the new serial number, so its
                    // buffers are purged again.
                    bool wasOpen = IsOpen;
                    if (wasOpen)
                        Close();

                    m_portName = value;
                    if (wasOpen)
                        Open();
                }
            }
        }
        /// <summary>
        /// BaudRate and the other setters below store the value first, so a driver failure throws
        /// but leaves the new value stored.
        /// </summary>
        public int BaudRate
        {
            get { return m_baudRate; }
            set
            {
                if (value != m_baudRate)
                {
                    m_baudRate = value;
                    if (IsOpen)
                        SetBaudRate(value);
                }
            }
        }
        /// <summary>
        /// -1 is the default; the stream casts it to an unsigned value when it reaches the driver.
        /// </summary>
        public int WriteTimeout
        {
            get { return m_writeTimeout; }
            set
            {
                if (value != m_writeTimeout)
                {
                    m_writeTimeout = value;
                    if (IsOpen)
                        BaseStream.WriteTimeout = value;
                }
            }
        }
        public int ReadTimeout
        {
            get { return m_readTimeout; }
            set
            {
                if (value != m_readTimeout)
                {
                    m_readTimeout = value;
                    if (IsOpen)
                        BaseStream.ReadTimeout = value;
                }
            }
        }
        public Handshake Handshake
        {
            get { return m_handshake; }
            set
            {
                if (value != m_handshake)
                {
                    m_handshake = value;
                    if (IsOpen)
                        SetFlowControl(value);
                }
            }
        }
        public int DataBits
        {
            get { return m_dataBits; }
            set
            {
                if (value != m_dataBits)
                {
                    m_dataBits = value;
                    if (IsOpen)
                        SetDataCharacteristics(value, StopBits, Parity);
                }
            }
        }
        public StopBits StopBits
        {
            get { return m_stopBits; }
            set
            {
                if (value != m_stopBits)
                {
                    m_stopBits = value;
                    if (IsOpen)
                        SetDataCharacteristics(DataBits, value, Parity);
                }
            }
        }
        public Parity Parity
        {
            get { return m_parity; }
            set
            {
                if (value != m_parity)
                {
                    m_parity = value;
                    if (IsOpen)
                        SetDataCharacteristics(DataBits, StopBits, value);
                }
            }
        }
        /// <summary>
        /// The latency timer is sent when this property changes while open, and again on each Open
        /// once it has been set.
        /// </summary>
        public int LatencyTimer
        {
            get { return m_latencyTimer; }
            set
            {
                if (value != m_latencyTimer)
                {
                    m_latencyTimer = value;
                    if (IsOpen)
                        SetLatencyTimer(value);
                }
            }
        }

        //Cbus pins related properties:
        public byte CBUS
        {
            // Each read and each write goes straight to the device; no value is cached here.
            get { return GetCBUSBits(); }
            set { SetCBUSBits(value); }
        }
    }
}
