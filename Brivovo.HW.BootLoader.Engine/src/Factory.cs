using Brivovo.HW.BootLoader.Engine.Protocol;

namespace Brivovo.HW.BootLoader.Engine
{
	/// <summary>
	/// Provides methods to create uploaders and downloaders.
	/// </summary>
	public static class Factory
	{
		/// <summary>
		/// Creates new simple uploader.
		/// </summary>
		/// <param name="portName">Port name.</param>
		/// <param name="baudrate">Baudrate.</param>
		/// <returns>Created uploader.</returns>
		public static IUploaderControl CreateUploader(string portName, int baudrate)
		{
			// The uploader is handed out only through IUploaderControl, so callers depend on the
			// interface and not on the concrete type.
			return new Uploader(portName, baudrate);
		}

      /// <summary>
      /// Creates new simple uploader supplied with a port I/O stream.
      /// </summary>
      /// <param name="streamOfPort">A port I/O stream.</param>
      /// <returns>Created uploader.</returns>
      public static IUploaderControl CreateUploader(System.IO.Stream streamOfPort)
      {
         // Use this overload when the port is opened and configured elsewhere. Its line settings
         // and timeouts are then the caller's.
         return new Uploader(streamOfPort);
      }

		/// <summary>
		/// Creates new downloader.
		/// </summary>
		/// <param name="serializer">Serializer that should be used to send frames;
		/// when using different frame formats a desterilizer must be used to
		/// read them back</param>
		/// <param name="portName">Port name.</param>
      /// <param name="baudrate">Transfer baudrate.</param>
      /// <returns>Created downloader.</returns>
		public static IDownloaderControl CreateDownloader(Serializer serializer,
			string portName, int baudrate)
		{
			// The serializer fixes the encryption transform and the frame signature for every
			// frame sent. The receiver needs a Deserializer with the matching decryptor and the
			// same signature.
			return new Downloader(serializer, portName, baudrate);
		}

      /// <summary>
      /// Creates new downloader. The port stream should be supplied by user.
      /// </summary>
      /// <param name="serializer">Serializer that should be used to send frames;
      /// when using different frame formats a desterilizer must be used to
      /// read them back</param>
      /// <param name="streamOfPort">A port I/O stream</param>
      /// <returns>Created downloader.</returns>
      public static IDownloaderControl CreateDownloader(Serializer serializer,
         System.IO.Stream streamOfPort)
      {
         // The stream is used as supplied, so its line settings and timeouts are the caller's.
         return new Downloader(serializer, streamOfPort);
      }
   }
}
