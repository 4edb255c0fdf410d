using System;
using System.IO;
using System.IO.Ports;

namespace Brivovo.HW.BootLoader.Engine
{

	/// <summary>
	/// Loader implements basic processes that should be present in downloader
	/// and uploader classes.
	/// </summary>
	internal abstract class Loader : ILoaderControl, IDisposable
	{
		/// <summary>
		/// I/O stream associated with a port.
		/// </summary>
		private System.IO.Stream _streamPort = null;

		/// <summary>
		/// Gets I/O stream associated with the port.
		/// </summary>
		protected System.IO.Stream BaseStream
		{
			get { return _streamPort; }
		}

      /// <summary>
      /// No finalizer is declared, so Dispose must be called to release a port opened by the
      /// constructor.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
      }

      protected virtual void Dispose(bool disposing)
      {
         if(disposing)
         {
            // A stream passed in by the caller stays open and is the caller's to close. Only the
            // reference is dropped.
            if(! m_bIsUserStream)
               _streamPort?.Close();
            // Calling Dispose twice is harmless, because the null-conditional close and this reset
            // make the second call do nothing.
            _streamPort = null;
         }
      }

      /// <summary>
      /// Raises when a count of loaded bytes is changed.
      /// </summary>
      public event EventHandler<LoaderProgressEventArgs>
         ProgressEvent;

      /// <summary>
      /// Raises before each packet is processed. To cancel loading process
      /// the event handler should set Cancel property of e as True;
      /// </summary>
      public event EventHandler<LoaderCancelEventArgs>
         CancelEvent;

      /// <summary>
      /// Gets or sets a value indicates amount of time milliseconds an operation
      /// will wait to receive a byte of data before timing out. The default value is -1.
      /// </summary>
      public int ReadTimeout
      {
         // This goes straight to the stream. For a port opened by the constructor the value starts
         // at 4000 ms. A stream that does not support timeouts throws InvalidOperationException.
         get
         {
            return _streamPort.ReadTimeout;
         }
         set
         {
            _streamPort.ReadTimeout = value;
         }
      }

		/// <summary>
		/// Constructor for objects that work directly with the serial port.
		/// </summary>
		/// <param name="portName">Name of the port to open.</param>
		/// <param name="baudRate">Baudrate.</param>
		internal Loader(string portName, int baudRate)
		{
			// These line settings must match the target: 8 data bits, no parity, two stop bits and
			// no flow control.
			SerialPort sp = new SerialPort();

			sp.PortName = portName;
			sp.BaudRate = baudRate;
			sp.DataBits = 8;
			sp.StopBits = StopBits.Two;
			sp.Parity = Parity.None;
			sp.Handshake = Handshake.None;
			// The base stream shares this timeout, so the assignment after Open replaces this
			// value.
			sp.ReadTimeout = 2000;
			// Open port
			sp.Open();
			// Convert to a stream for further requests.
			_streamPort = sp.BaseStream;
			// Set reading timeout to a big value, but not infinite value.
			_streamPort.ReadTimeout = 4000;
		}

      /// <summary>
      /// Constructor for objects that are passed the serial port stream.
      /// </summary>
      /// <param name="streamOfPort">Port stream</param>
      internal Loader(Stream streamOfPort)
      {
         // Marks the stream as caller-owned, so Dispose leaves it open.
         m_bIsUserStream = true;
         _streamPort = streamOfPort;
      }

      /// <summary>
      /// Forwards ProgressEvent to handlers (if any).
      /// </summary>
      /// <param name="e">Event argument of ProgressEvent event.</param>
      protected void ForwardProgressEvent(LoaderProgressEventArgs e)
      {
         // Handlers run synchronously on the loading thread, so a slow handler delays the
         // transfer.
         if(ProgressEvent != null)
            ProgressEvent(this, e);
      }

      /// <summary>
      /// Reads bytes of the input stream until there are bytes to read
      /// or the input stream times out. Note that after flushing the bytes
      /// of the input stream, the stream timeout is not reassigned. This can
      /// be done with another method call.
      /// </summary>
      protected void SkipAnyReceivedBytes()
      {
         // Save timeout
         int oldReadTimeout = _streamPort.ReadTimeout;

         // Setting to approximately to little value
         _streamPort.ReadTimeout = 1;

         // Drains until one read waits 1 ms without data or the stream ends. Bytes that keep
         // arriving with gaps under 1 ms keep the loop running.
         while(-1 != ReadByte()) {}

         // The saved timeout is restored only when the loop ends normally. If ReadByte throws
         // anything other than a timeout, the stream keeps the 1 ms value.
         _streamPort.ReadTimeout = oldReadTimeout;
      }
		/// <summary>
		/// Reads a byte from the input stream and converts them into and integer.
      /// If reading timeout is expired, returns -1.
		/// </summary>
		/// <returns>Returns Int32 that contains the next byte.</returns>
		protected int ReadByte()
		{
			// -1 stands for both end of stream and timeout, so callers cannot tell the two apart.
			// Exceptions other than TimeoutException propagate.
			int result = -1;

			try
			{
            result = _streamPort.ReadByte();
			}
			catch(System.TimeoutException)
			{
				// Do nothing.
			}

			return result;
		}
      
      /// <summary>
      /// Copies the source stream data that are the same as can be read in the
      /// method <seealso cref="ReadByte"/> into temporary memory stream.
      /// </summary>
      /// <param name="streamSource">Source stream.</param>
      /// <returns>Returns destination memory stream, cursor is set to beginning.</returns>
      protected static System.IO.MemoryStream CopyToMemStream(System.IO.Stream streamSource)
      {
			// Reads until end of stream or a timeout. The timeout is swallowed, so whatever
			// arrived before it is returned, possibly nothing.
			System.IO.MemoryStream streamDest = new System.IO.MemoryStream();

			try
			{
				for( ; ; )
				{
					int nextByte = streamSource.ReadByte();
					if(-1 == nextByte)
						break;
					streamDest.WriteByte(System.Convert.ToByte(nextByte));
				}
			}
			catch(System.TimeoutException)
			{
				// Do nothing.
			}

			// One stream for both reading and writing
			streamDest.Seek(0L, System.IO.SeekOrigin.Begin);
			// The stream is rewound so it can be passed straight to a deserializer.
			return streamDest;
      }


		/// <summary>
		/// Writes a packet to the output stream.
		/// </summary>
		/// <param name="data">Data to send.</param>
		/// <param name="offset">Offset.</param>
		/// <param name="bytesToWrite">Number of bytes to send.</param>
		protected void Write(byte[] data, int offset, int bytesToWrite)
		{
			// No framing is added here, so data must already be a complete serialized frame or
			// response.
			_streamPort.Write(data, offset, bytesToWrite);
		}

		/// <summary>
		/// Raises CancelEvent event.
		/// </summary>
		/// <exception cref="LoaderException">Thrown when loading is cancelled.</exception>
		protected void CheckForLoadAbort()
		{
			// With no subscribers, loading can never be cancelled through this path.
			if(null != CancelEvent)
			{
				LoaderCancelEventArgs loaderCancelEventArgs = new LoaderCancelEventArgs();
				// A new argument is created on every check, so a handler must set Cancel each
				// time. The flag does not carry over between packets.
				CancelEvent(this, loaderCancelEventArgs);
				
				// Cancellation is reported by throwing, not by a return value. Callers must catch
				// LoaderException with reason Aborted.
				if(loaderCancelEventArgs.Cancel)
					throw new LoaderException(LoaderException.ExceptionReason.Aborted, null);
			}
		}
 
      /// <summary>
      /// True only for a stream supplied by the caller. It decides whether Dispose closes the
      /// stream.
      /// </summary>
      private bool m_bIsUserStream;
	}

}
