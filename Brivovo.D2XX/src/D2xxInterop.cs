using System;
using System.Runtime.InteropServices;

namespace Brivovo.D2XX
{
    /// <summary>
    /// Native entry points and constants of FTD2XX.dll; the handles are passed as 32-bit unsigned
    /// integers throughout.
    /// </summary>
    internal class D2xxInterop
    {

        /// <summary>
        /// Open flags for FT_OpenEx; only the serial number flag is used by this library.
        /// </summary>
        internal const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        internal const uint FT_OPEN_BY_DESCRIPTION = 2;
        internal const uint FT_OPEN_BY_LOCATION = 4;

        /// <summary>
        /// Purge masks; they can be combined with a bitwise OR to clear both buffers in one call.
        /// </summary>
        internal const byte FT_PURGE_RX = 1;
        internal const byte FT_PURGE_TX = 2;

        /// <summary>
        /// Bit of the FT_GetDeviceInfoDetail flags that is set while the device is opened.
        /// </summary>
        internal const uint FT_FLAGS_OPENED = 1;

        /// <summary>
        /// Flow control codes passed to FT_SetFlowControl.
        /// </summary>
        public const ushort FT_FLOW_NONE = 0x0000;

        public const ushort FT_FLOW_RTS_CTS = 0x0100;

        public const ushort FT_FLOW_DTR_DSR = 0x0200;

        public const ushort FT_FLOW_XON_XOFF = 0x0400;
        

        /// <summary>
        /// Word lengths are passed as the plain number of data bits.
        /// </summary>
        public const byte FT_BITS_8 = 8;
        public const byte FT_BITS_7 = 7;
        public const byte FT_BITS_6 = 6;
        public const byte FT_BITS_5 = 5;

        /// <summary>
        /// Stop bit codes are indices, not counts: 0 means one stop bit and 2 means two.
        /// </summary>
        public const byte FT_STOP_BITS_1 = 0;
        public const byte FT_STOP_BITS_1_5 = 1;
        public const byte FT_STOP_BITS_2 = 2;

        /// <summary>
        /// Parity codes in the order the driver expects them.
        /// </summary>
        public const byte FT_PARITY_NONE = 0;
        public const byte FT_PARITY_ODD = 1;
        public const byte FT_PARITY_EVEN = 2;
        public const byte FT_PARITY_MARK = 3;
        public const byte FT_PARITY_SPACE = 4;

        /// <summary>
        /// Mode value handed to FT_SetBitMode to drive the auxiliary pins.
        /// </summary>
        public const byte FT_BITMODE_CBUS = 0x20;

        /// <summary>
        /// Status codes are numbered in declaration order from zero, so the order must match the
        /// driver and no member may be moved or inserted.
        /// </summary>
        internal enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_NOT_SUPPORTED,
            FT_OTHER_ERROR
        };


        /*
        @fn FT_STATUS FT_CreateDeviceInfoList(LPDWORD lpdwBytesReturned)
        @brief Builds a list of pointers to ft_device data.  Also builds the FT_DEVICE_INFO block for each device already in use by a call to FT_Open().

        Use this function prior to calling FT_GetDeviceInfoDetail() to determine how many devices are connected.

        @param lpdwBytesReturned pointer to a variable of type DWORD which receives the byte count for the array of FT_DEVICE_INFO structures
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_PARAMETER lpdwBytesReturned parameter is null
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_OTHER_ERROR unexpected error - device list unavailable

        Example: to find out how many devices are currently connected:

        FT_STATUS status;
        DWORD devCount;
        status = FT_CreateDeviceInfoList(&devCount);
        //check return value for errors
        for (DWORD i = 0; i < DevCount; i++)
        {
            //get information for each device
            FT_GetDeviceInfoDetail(i,&node.Flags,&node.Type,&node.ID,&node.LocID,node.SerialNumber,node.Description,&node.ftHandle);
            //check return value for errors
        }
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_CreateDeviceInfoList(ref uint lpdwBytesReturned);

        /*
        @fn FT_STATUS FT_GetDeviceInfoDetail(DWORD dwIndex, LPDWORD lpdwFlags, LPDWORD lpdwType, LPDWORD lpdwID, LPDWORD lpdwLocId, LPVOID pcSerialNumber, LPVOID pcDescription, FT_HANDLE *ftHandle)
        @brief Retrieve device description.

        Returns the information for a ft_device as retrieved from the list created by FT_CreateDeviceInfoList().

        @param dwIndex - index of the device for which you want information.
        @param lpdwFlags - pointer to a variable of type DWORD which receives a set of bit flags that give information about the device's status (see D2XX Programmers Guide).
        @param lpdwType - pointer to a variable of type DWORD that receives the ft_device's type
        @param lpdwID - pointer to a variable of type DWORD that receives the ft_device's vendor and product ID
        @param lpdwLocId - pointer to a variable of type LPDWORD that receives the ft_device's location ID
        @param pcSerialNumber - pointer to a buffer that contains the device's serial number as an ASCII string
        @param pcDescription - pointer to a buffer that contains the device's device description as an ASCII string
        @param ftHandle - pointer to a variable of type FT_HANDLE that holds the device's handle (NULL if device is not open).
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_FOUND requested device does not exist
        */

        [DllImport("FTD2XX.dll")]
        internal static extern unsafe FT_STATUS FT_GetDeviceInfoDetail(uint dwIndex, ref uint lpdwFlags, ref uint lpdwType, ref uint lpdwID, ref uint lpdwLocId, void* pcSerialNumber, void* pcDescription, ref uint ftHandle);


        /*
        @fn FT_STATUS FT_OpenEx(PVOID pArg1, DWORD Flags, FT_HANDLE* ftHandle)
        @brief Opens a ft_device for use.

        This function must be called before trying to read or write
        data to the ft_device.     For USB devices, Windows must detect the ft_device and load the
        appropriate VCP or D2XX drivers beforehand.

        @param pvArg1 - pointer to an argument which depends on Flags. e.g. serial number or description string
        @param dwFlags can be one of the following values (or a combination of one of the following values together with FT_OPEN_BY_URL or FT_OPEN_BY_MRU):
                        FT_OPEN_BY_SERIAL_NUMBER – device to be opened has a unique serial number. pvArg1 points to a null terminated string containing the device serial number.
                        FT_OPEN_BY_DESCRIPTION – device to be opened has a unique description. pvArg1 points to a null terminated string containing the device description.
                        FT_OPEN_BY_LOCATION – device to be opened is connected to a specific location. pvArg1 is a pointer to void containing the device location. This is the value pointed to by lpdwLocationID in the FT_GetDeviceInfoDetailfunction.
                        FT_OPEN_BY_URL - device to be opened lies on an external interface. pvArg1 points to a null terminated string containing the device URL in the format FTDI://NIC-ADDRESS/VENDOR-ID:PRODUCT-ID:EEPROM-SERIAL-NUMBER
                        FT_OPEN_BY_MRU - device to be opened is a recently-used device, picked from a lookup table. pvArg1 actually holds the index for the lookup table. If there is more than one device in a most-recently-used list then call FT_OpenEx multiple times as the index is incremented in contiguous numerical order from zero to the number of devices.                         
        @param ftHandle pointer to a variable of type FT_HANDLE where the handle will be stored. This handle must be used to access the device.
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_FOUND requested device does not exist
        @retval FT_DEVICE_NOT_OPENED could not open a device with that handle
        @retval FT_INVALID_PARAMETER pArg1 is invalid
        @retval FT_INSUFFICIENT_RESOURCES not enough memory

        Example: to open the device with serial # FT000001:

        FT_HANDLE handle;
        FT_STATUS status;
        status = FT_OpenEx("FT000001",FT_OPEN_BY_SERIAL_NUMBER, &handle);
        //check return value for errors and use the handle to access the device
        */
        [DllImport("FTD2XX.dll")]
        internal static extern unsafe FT_STATUS FT_OpenEx(void* pcSerialOrDescription, uint dwFlags, ref uint ftHandle);


        /// <summary>
        /// Overload for the location flag, where the first argument is the location value itself
        /// rather than a pointer to a string.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_OpenEx(uint dwLocation, uint dwFlags, ref uint ftHandle);


        /*
        @fn FT_STATUS FT_Close(FT_HANDLE ftHandle)
        @brief Close an open ft_device

        @param ftHandle - handle of the ft_device to close.  This handle is provided by a call to FT_Open().
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed

        Example: to close a device:

        FT_HANDLE handle;
        FT_STATUS status;
        status = FT_Close(handle);
        //do error checking
        */

        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_Close(uint ftHandle);

        /*
        @fn FT_STATUS FT_Read(FT_HANDLE ftHandle, LPVOID pcBufRead, DWORD dwBufSize, LPDWORD lpdwBytesReturned)
        @brief Read data from the ft_device stream.

        The FT_SetTimeouts() function allows you to specify a timeout period for the read call.

        @param ftHandle - handle of the ft_device to read data from
        @param pcBufRead pointer to an array of bytes to receive the data from the ft_device
        @param dwBufSize size, in bytes, of the buffer pointed to by pcBufRead.
        @param lpdwBytesReturned pointer to a variable of type DWORD which receives the number of bytes read from the USB receive buffer. Always set this value to zero before the read. Can also be queried from the receive buffer using FT_GetQueueStatus().
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        @retval FT_OTHER_ERROR unexpected error – failed to read from device
        */
        [DllImport("FTD2XX.dll")]
        internal static extern unsafe FT_STATUS FT_Read(uint ftHandle, void* lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned);


        /*
        @fn FT_STATUS FT_Write(FT_HANDLE ftHandle, LPVOID pcBufWrite, DWORD dwBufSize, LPDWORD lpdwBytesWritten)
        @brief Write data to the ft_device stream.

        The FT_SetTimeouts() function allows you to specify a timeout period for the write call.

        @param ftHandle - handle of the ft_device to write data to
        @param pcBufWrite pointer to a buffer containing the data to be written to the ft_device
        @param dwBufSize size, in bytes, of the buffer pointed to by pcBufWrite.
        @param lpdwBytesWritten pointer to a variable of type DWORD which receives the number of bytes sent to the USB transmit buffer.
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        @retval FT_OTHER_ERROR  unexpected error – failed to write to device
        */
        [DllImport("FTD2XX.dll")]
        internal static extern unsafe FT_STATUS FT_Write(uint ftHandle, void* lpBuffer, uint dwBytesToWrite, ref uint lpdwBytesWritten);


        /*
        @fn FT_STATUS FT_Purge(FT_HANDLE ftHandle, DWORD dwMask)
        @brief purge the driver transmit and/or receive buffer(s)

        @param ftHandle - handle of the device
        @param mask  specifies which areas of the driver buffer are to be purged.
        FT_PURGE_RX Purge all characters from the device rx buffer.
        FT_PURGE_TX Purge all characters from the device tx buffer.
        @return FT_STATUS value:
         @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        @retval FT_OTHER_ERROR unexpected error – failed to purge
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_Purge(uint ftHandle, uint dwMask);


        /*
        @fn FT_STATUS FT_SetTimeouts(FT_HANDLE ftHandle, DWORD dwReadTimeout, DWORD dwWriteTimeout)
        @brief Set read/write timeout values

        These functions allow you to set the timeout period (expressed in milliseconds) for read and write operations.

        This functions affect blocking transfers only. This is transfers made by calling FT_Read() and FT_Write().
        Successful read – this function will return immediately when the requested number of bytes is available in the driver’s internal receive buffer.     In this case the FT_Read() function returns the requested number of bytes, which were stored in read buffer.     FT_Read() will block if not enough data is available, and will return FT_OK with the number of bytes read so far. The read timeout is returned if there are no bytes available to read in the read period.     The read function will store whatever data is available and will return FT_OK. No device driver data is lost.

        Successful write – this function will return immediately when there is enough transmit buffer space and there is no transmit error. When it is not possible to store all data in the transmit buffer, the function will buffer the maximum number of bytes possible and return the number of bytes written to the driver’s internal transmit buffer. When this happens it is possible for the application to check the number of bytes written, wait for the buffer to be empty and send the remainder.     Alternatively, the application can increase the amount of data stored in the transmit buffer by changing the transmit buffer size before a call to FT_Write().

        Example of sending characters out to a ft_device and reading back characters. The application needs this number so that it can check the number of bytes has been sent.       Shows FT_Write and FT_ReadSwhere FT_Read is used in blocking mode

        FT_HANDLE ftHandle;
        unsigned char TxBuffer[256];    // Contains data to be transmitted
        unsigned char RxBuffer[256];    // Buffer to hold receiving data
        int j = strlen((char *)RxBuffer);   // length of data to be written to the ft_device
        DWORD BytesReceived;    // will hold number of bytes returned from FT_Read
        FT_STATUS ftStatus;       // Status defined in D2XX to indicate operation result
        BytesWritten = 0;       // hasn’t written anything yet
        BytesReceived = 0;      // hasn’t read any characters yet

        ftStatus = FT_Write(ftHandle, TxBuffer, j, &BytesWritten);    // add status and bytes written check
        while(BytesReceived < j)      // Loop until read all characters or read timeout
        {
        //Use the Read function because were expecting the same number of # data-out as data in”
         ftStatus = FT_Read(ftHandle, RxBuffer, sizeof(RxBuffer), &BytesReceived);
        }

        Example of collecting data with a timeout as served by Read timeout in FT_SetTimeouts where the FT_Read function returns with the data it’s acquired after the 100 ms timeout occurs     FT_SetTimeout configures the timeout for 100 ms then read from ft_device

        FT_HANDLE ftHandle;    // Handle of the ft_device
        unsigned char RxBuffer[256]; // Buffer to hold data trying to be read from ft_device
        DWORD EventDWord;        // Event flags so we know what event occurred
        DWORD TxBytes;     // Holds value of the number of characters in transmit queue
        DWORD RxBytes;     // Holds value of the number of characters in receive queue
        DWORD BytesReceived;    // Holds value of the number of characters actually read from receive queue
        FT_STATUS ftStatus;    // Status of the requested operation

        // call to open ft_device's handle (ftHandle)
        char * pcBuffer = "Hello World!";
        ftStatus = FT_Write(ftHandle, pcBuffer, strlen(pcBuffer), &BytesWritten);
        FT_GetStatus(ftHandle, &RxBytes, &TxBytes, &EventDWord);
        if (TxBytes == 0)               // check for when fully transmitted
        {
        ftStatus = FT_SetTimeouts(ftHandle, 100, 50);
        // configure read timeout = 100 msec before returning with however many characters have been acquired.

        if (ftStatus = FT_Read(ftHandle,RxBuffer,4, &BytesReceived));
           // f: is the FT_HANDLE returned by FT_Open
            // RxBuffer: is the address of the buffer.
            // 4: number of bytes to read
            //&BytesReceived: address of where to store the number of bytes that was actually read before timeout
        {
        for(int x=0;x < BytesReceived; x++)
           //bytes received won't be 4 since timeout occurred with probability extremely high
        }
        }

        @note This is not recommended for transfers with near continuous data traffic as the timeouts only get checked on packet receive boundaries.
        @note If ReadTimeout == 0 then function will return immediately with the bytes that are already in the receive buffer.
        @note Setting WriteTimeout == 0 is not recommended as this could set the write function to wait forever.
        @note The device needs to be opened for either of these functions to work

        @param ftHandle  handle of the ft_device; obtained via FT_Open
        @param dwReadTimeout in milliseconds for read operations
        @param dwWriteTimeout in milliseconds for write operations
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_SetTimeouts(uint ftHandle, uint dwReadTimeout, uint dwWriteTimeout);


        /*
        @fn FT_STATUS FT_SetBaudRate(FT_HANDLE ftHandle, DWORD dwBaudRate)
        @brief set baud rate of the UART.

        @param ftHandle is the handle of the ft_device
        @param dwBaudRate specifies the new baud rate for the ft_device.
        The baud rates supported by the D2XX driver are as follows:
        50000 (50 KBaud)
        75000 (75 KBaud)
        300
        600
        1200
        2400
        4800
        9600
        14400
        19200
        28800
        38400
        57600
        153600 //52600 for FT8u232AM&BMdevices, not 232R
        230400 // not FT8u232AM or 232R
        460800
        921600
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        @retval FT_INVALID_BAUD_RATE  baud rate not supported
        @retval FT_IO_ERROR   unexpected error – failed to purge
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_SetBaudRate(uint ftHandle, uint dwBaudRate);

        /*
        @fn FT_STATUS FT_SetFlowControl(FT_HANDLE ftHandle, USHORT usFlowControl,UCHAR uXon,UCHAR uXoff)
        @brief Sets the flow control for the specified ft_device.

        @param ftHandle [in] is the handle of the ft_device
        @param usFlowControl specifies the flow control type:
            FT_FLOW_NONE, FT_FLOW_RTS_CTS, FT_FLOW_DTR_DSR or FT_FLOW_XON_XOFF
        @param uXon is the character used to signal Xon. Only used if flow control is FT_FLOW_XON_XOFF
        @param uXoff is the character used to signal Xoff. Only used if flow control is FT_FLOW_XON_XOFF
        @return FT_STATUS value:
         @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED  device has already been closed
        @retval FT_INVALID_PARAMETER flow control type is invalid
        @retval FT_IO_ERROR unexpected error – failed to set flow control
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_SetFlowControl(uint ftHandle, ushort usFlowControl, byte uXon, byte uXoff);

        /*
        @fn FT_STATUS FT_SetDataCharacteristics(FT_HANDLE ftHandle, UCHAR uWordLength, UCHAR uStopBits, UCHAR uParity)
        @brief Sets the data characteristics for the specified ft_device.

        Example:  FT_SetDataCharacteristics(f, FT_BITS_8, FT_STOP_BITS_1,FT_PARITY_NONE)       sets a data format of 8 data bits with 1 stop bit and no parity

        @param FT_HANDLE ftHandle is the handle of the ft_device
        @param UCHAR uWordLength can be one of the following word lengths:
            FT_BITS_5, FT_BITS_6, FT_BITS_7, FT_BITS_8
        @param UCHAR uStopBits can be one of the following stop bits:
            FT_STOP_BITS_1, FT_STOP_BITS_2
        @param UCHAR uParity can be one of the following parities:
            FT_PARITY_NONE, FT_PARITY_ODD, FT_PARITY_EVEN, FT_PARITY_MARK, FT_PARITY_SPACE
        @return FT_STATUS value:
         @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        @retval FT_INVALID_PARAMETER data characteristics are invalid
        @retval FT_IO_ERROR unexpected error - failed to set data characteristics
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_SetDataCharacteristics(uint ftHandle, byte uWordLength, byte uStopBits, byte uParity);




        /*
        @fn FT_STATUS FT_SetLatencyTimer(FT_HANDLE ftHandle, UCHAR ucLatency)
        @brief Sets the latency timer value for the specified ft_device.

        The latency timer determines the time before an incomplete USB packet is sent from the ft_device to the host.
        In effect, it represents the minimum time between USB transactions.     The time can be set from 2ms to 3 times the chip's specific multicast transmission cycle.     The time can be set in 1ms steps. The default value is 16 ms.       This function controls the latency timer value for 232, 245, and CPU-style FIFO ft_devices.

        The latency timer value is a volatile value and is not stored in the ft_device’s EEPROM

        @param ftHandle handle of the ft_device
        @param ucLatency the requested value for the latency timer in milliseconds. Valid values = 2 - 255.
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        @retval FT_INVALID_PARAMETER invalid value entered for latency timer (must be between 2 and 255 milliseconds)
        @retval FT_IO_ERROR unexpected error – failed to set latency timer
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_SetLatencyTimer(uint ftHandle, byte uLatencyTimer);



        /*
        @fn FT_STATUS FT_SetBitMode(FT_HANDLE ftHandle, UCHAR ucMask, UCHAR ucEnable)
        @brief Enables the 232R cbus functionality and turns specific cbus pins into inputs or outputs

        A call to the FT_SetBitMode function is effectively a "write" operation as data is passed down the usb to the FT232R and enables the cbus pins to be set as inputs or outputs.

        @note setting the lcd pinCfg register via FT-Prog overrides this function

        @param FT_HANDLE ftHandle is the 232R cbus handle
        @param UCHAR ucMask is the bit pattern with which to set the lower 4 bits of the The CBUS bit-bang mode.
            The upper 4 bits can only be used as 'aux'-style outputs.
        @param UCHAR ucEnable is the mode in combination with the value for the bit mask to write.     the function looks at the hex equivalent of the mask value and writes the binary equivalent to the bitmask of the 232R
            Each bit of ucMask is used to set the direction of the FT232R's IO pins, where a 1 represents an output and 0 is an input.
            Each bit of ucEnable is used to determine the level for those pins which are set as outputs.
            The hex equivalent for the 232R's 16bit control register = CBUS3|CBUS2|CBUS1|CBUS0.
            The resulting mask = 0x 0 0 0 0 Cbus-3 Cbus-2 Cbus-1 Cbus-0

        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        @retval FT_IO_ERROR unexpected error – failed to set bit mode
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_SetBitMode(uint ftHandle, byte uMask, byte uMode);

        /*
        @fn FT_STATUS FT_GetBitMode(FT_HANDLE ftHandle, UCHAR * pucMode)
        @brief Used to read the logical state of the cbus pins of 232R ft_devices.

        @param FT_HANDLE ftHandle is the handle of the 232R cbus-bit-bang24 ft_device
        @param UCHAR *lpucMode Pointer to FT_GetBitMode's placeholder for writing the current state the cbus down to the usb host.
           Each bit corresponds to one of the cbus.
        @return FT_STATUS value:
        @retval FT_OK indicates success
        @retval FT_INVALID_HANDLE library was not initialized properly
        @retval FT_DEVICE_NOT_OPENED device has already been closed
        @retval FT_IO_ERROR unexpected error – failed to read the bit mode
        
        0x0F = 0 0 0 0 1 1 1 1 hex = 15 decimal = cbus-3 state cbus-2 state cbus-1 state cbus-0 state
        */
        [DllImport("FTD2XX.dll")]
        internal static extern FT_STATUS FT_GetBitMode(uint ftHandle, ref byte uMode);
    }
}
