using System;
using System.Collections.Generic;
using System.IO;
using Brivovo.HW.BootLoader.Engine.Protocol;

namespace Brivovo.HW.BootLoader.Engine
{
    /// <summary>
    /// Reads a storage region page by page, sending one ReadStorage frame per page, and can reset
    /// afterwards.
    /// </summary>
    internal class Downloader : Loader, IDownloaderControl
    {
        private Serializer _serializer;


        #region --------  Construction  --------

        internal Downloader(Serializer serializer,
                            string portName,
                            int baudrate)
            :
            base(portName, baudrate)
        {
            _serializer = serializer;
        }


        internal Downloader(Serializer serializer,
                            Stream streamOfPort)
            :
            base(streamOfPort)
        {
            _serializer = serializer;
        }


        #endregion


        #region --------  Public methods  --------

        /// <summary>
        /// This method performs downloading of memory from the device - from bootloader.
        /// </summary>
        /// <exception cref="LoaderException">An exception that is thrown when the operation(s) have failed.</exception>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        /// <exception cref="System.ObjectDisposedException">The underlying serial port stream is closed.</exception>
        /// <exception cref="System.InvalidOperationException">The specified port is already open.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The "baudrate" parameter value is outside the valid range.-or- The BaudRate property was set to a value that is outside the valid range.</exception>
        /// <exception cref="System.ArgumentException">The specified port on the current instance of the SerialPort is invalid.</exception>
        /// <exception cref="System.UnauthorizedAccessException">The port is in an invalid state.-or- An attempt to set the state of the underlying port failed. </exception>
        /// <exception cref="System.IO.IOException">The current instance of the SerialPort is in an invalid state. -or- Unable to open the specified serial port. </exception>
        /// <exception cref="System.TimeoutException">The operation has timed-out.</exception>
        public void Download(Stream outputStream,
                             int storageType,
                             int startOffset,
                             int totalNumberOfBytes,
                             bool isResetAtTheEnd)
        {
            try
            {
                // Reset runs only after the whole region has been read without an exception.
                _DownloadPartOfStorage(outputStream, storageType, startOffset, totalNumberOfBytes);

                if (isResetAtTheEnd)
                {
                    _Reset();
                }
            }


//  Outer try-catch: Do not catch and do not wrap LoaderExceptions! They are going to be handled outside the Engine.
                catch (LoaderException)
                {
                    // LoaderExceptions pass through unchanged so their reason is kept; everything
                    // else is wrapped below.
                    throw;
                }
            catch (Exception ex)
                {
                    // If any other exception is caught: wrap into LoaderExceptions and throw
                    throw new LoaderException(LoaderException.ExceptionReason.UnexpectedException, ex);
                }
        }

        #endregion



        #region --------  Private methods  --------

        private void _DownloadPartOfStorage(Stream outputStream,
                                            int storageType,
                                            int startOffset,
                                            int totalNumberOfBytes)
        {
            // Progress starts at zero before the first abort check, so a cancelled run still
            // reports a start.
            ForwardProgressEvent(new LoaderProgressEventArgs(0));

            CheckForLoadAbort();


            for (int i = 0; i < totalNumberOfBytes; )
            {
                CheckForLoadAbort();
                
                // Stale bytes from an earlier page are dropped so they are not read as this page's
                // response.
                SkipAnyReceivedBytes();


                // Example: page size 256, start 300 and 1000 bytes give requests of 212, 256, 256,
                // 256 and 20, each ending on a page boundary.
                int currentAddress = startOffset + i;

                int currentLength = Math.Min(_serializer.MaxDataPageSize, totalNumberOfBytes - i);


                //  Page size Limit
                //
                int pageOffset = currentAddress % _serializer.MaxDataPageSize;

                if (pageOffset > 0)
                {
                    currentLength = Math.Min(currentLength, _serializer.MaxDataPageSize - pageOffset);
                }

                
                Frame frame = new Frame(_serializer.FrameSignature);

                _GenerateSeveralNonsenseRecords(frame.Records, 16);

                // The storage type goes in the upper 16 bits of the address, so the address itself
                // must stay below 65536 to avoid overlap.
                frame.Records.Add(new ReadStorageRecord((storageType << 16) + currentAddress, currentLength));

                _GenerateSeveralNonsenseRecords(frame.Records, 16);

                frame.Records.Add(new EndOfFrameRecord());


                _SendFrame(outputStream, frame);


                // The offset advances only after _SendFrame returns without throwing, so a failed
                // page is never skipped.
                i += currentLength;


                // Integer percentage; with more than about 21 million bytes, i * 100 overflows
                // int.
                ForwardProgressEvent(new LoaderProgressEventArgs(i * 100 / totalNumberOfBytes));
            }


            // An empty request never enters the loop, so completion is reported here instead.
            if (totalNumberOfBytes == 0)
            {
                ForwardProgressEvent(new LoaderProgressEventArgs(100));
            }
        }


        /// <summary>
        /// This method performs resetting of the device - from bootloader.
        /// </summary>
        /// <exception cref="LoaderException">An exception that is thrown when the operation(s) have failed.</exception>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        /// <exception cref="System.ObjectDisposedException">The underlying serial port stream is closed.</exception>
        /// <exception cref="System.InvalidOperationException">The specified port is already open.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The "baudrate" parameter value is outside the valid range.-or- The BaudRate property was set to a value that is outside the valid range.</exception>
        /// <exception cref="System.ArgumentException">The specified port on the current instance of the SerialPort is invalid.</exception>
        /// <exception cref="System.UnauthorizedAccessException">The port is in an invalid state.-or- An attempt to set the state of the underlying port failed. </exception>
        /// <exception cref="System.IO.IOException">The current instance of the SerialPort is in an invalid state. -or- Unable to open the specified serial port. </exception>
        /// <exception cref="System.TimeoutException">The operation has timed-out.</exception>
        private void _Reset()
        {
            Frame frame = new Frame(_serializer.FrameSignature);

            _GenerateSeveralNonsenseRecords(frame.Records, 16);

            frame.Records.Add(new ResetRecord(_serializer.Random));

            _GenerateSeveralNonsenseRecords(frame.Records, 16);

            frame.Records.Add(new EndOfFrameRecord());


            // No output stream is passed, so any data the device sends in reply is read and
            // discarded.
            _SendFrame(null, frame);
        }


        /// <summary>
        /// Adds up to maxNumber filler records, each one less likely than the last.
        /// </summary>
        private void _GenerateSeveralNonsenseRecords(IList<Record> recordsCollection, int maxNumber)
        {
            int initialCoefficient = 100;

            for (int i = 0; i < maxNumber; i++)
            {
                // The first record is always added, since Next(100) never exceeds 100; each later
                // one needs the draw to stay at or under the shrinking threshold.
                if (_serializer.Random.Next(100) > initialCoefficient)
                    return;

                recordsCollection.Add(new NonsenseRecord(_serializer.Random));

                // Threshold shrinks by about 3 percent per record with integer truncation: 100,
                // 97, 94, 91 and so on.
                initialCoefficient *= 97;
                initialCoefficient /= 100;
            }
        }


        /// <summary>
        /// This method performs sending of a frame to bootloader with appropriate waiting for a response.
        /// </summary>
        /// <exception cref="LoaderException">An exception that is thrown when the operation(s) have failed.</exception>
        /// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
        /// <exception cref="System.ObjectDisposedException">The underlying serial port stream is closed.</exception>
        /// <exception cref="System.InvalidOperationException">The specified port is already open.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The "baudrate" parameter value is outside the valid range.-or- The BaudRate property was set to a value that is outside the valid range.</exception>
        /// <exception cref="System.ArgumentException">The specified port on the current instance of the SerialPort is invalid.</exception>
        /// <exception cref="System.UnauthorizedAccessException">The port is in an invalid state.-or- An attempt to set the state of the underlying port failed. </exception>
        /// <exception cref="System.IO.IOException">The current instance of the SerialPort is in an invalid state. -or- Unable to open the specified serial port. </exception>
        /// <exception cref="System.TimeoutException">The operation has timed-out.</exception>
        private void _SendFrame(Stream outputStream,
                                Frame frame)
        {
            // At most four sends; once all are used up without an Ok the frame is reported as
            // BadCRC.
            int maxRetryNumber = 4;

            bool toSendFrame = true;

            MemoryStream memoryStreamFrame = new MemoryStream();

            // This attempt's response data; it reaches the output only once the frame ends in Ok,
            // so a resent frame's data is not written twice.
            MemoryStream memoryStreamData = new MemoryStream();

            while (maxRetryNumber-- > 0)
            {
                CheckForLoadAbort();

                SkipAnyReceivedBytes();

                memoryStreamData.SetLength(0);


                if (toSendFrame)
                {
                    // Reserialized from scratch so a new attempt never carries bytes left from an
                    // earlier one.
                    memoryStreamFrame.SetLength(0);     // Clear the stream

                    _serializer.Serialize(memoryStreamFrame, frame);
                }


                // GetBuffer returns the whole backing array, so Length bounds the write to the
                // serialized bytes only.
                Write(memoryStreamFrame.GetBuffer(), 0, (int)memoryStreamFrame.Length);



                bool isOneMoreIteration = false;
                
                do
                {
                    // Several Data responses may arrive before the final Ok; each one is read in
                    // this inner loop.
                    Formatter.ResponseCode responseCode = (Formatter.ResponseCode)ReadByte();

                    isOneMoreIteration = false;


                    switch (responseCode)
                    {
                        case Formatter.ResponseCode.BadCRC:
                            // BadCRC leaves the inner loop and resends the same serialized bytes
                            // on the next attempt.
                            break;


                        case Formatter.ResponseCode.Ok:
                            if (outputStream != null)
                            {
                                memoryStreamData.WriteTo(outputStream);
                            }
                            return;


                        case Formatter.ResponseCode.Data:
                            bool isDataReadFailed = true;

                            try
                            {
                                // Response data is read straight from the port stream that follows
                                // the Data code.
                                byte[] dataBytes = Deserializer.DeserializeResponseData(this.BaseStream);

                                memoryStreamData.Write(dataBytes, 0, dataBytes.Length);

                                isDataReadFailed = false;
                                // After good data, another response code is awaited without
                                // resending the frame.
                                isOneMoreIteration = true;
                            }
                            catch (LoaderException)
                            {
                            }
                            catch (TimeoutException)
                            {
                            }


                            // Failed data reads mark the frame to be reserialized; reading then
                            // falls to the next attempt.
                            if (isDataReadFailed)
                            {
                                toSendFrame = true;
                            }
                            continue;

                        case Formatter.ResponseCode.Timeout:
                            // A Timeout code ends the transfer at once, with no retry.
                            throw new LoaderException(LoaderException.ExceptionReason.NoResponse, null);
                    }


                    // Codes other than those above fall through here and the same bytes are
                    // resent.
                    toSendFrame = false;
                }
                while (isOneMoreIteration);
            }


            throw new LoaderException(LoaderException.ExceptionReason.BadCRC, null);
        }

        #endregion


    }
}
