/*
 * Contract for reading a range of device storage into a stream, optionally resetting afterwards.
 */
using System.IO;

namespace Brivovo.HW.BootLoader.Engine
{
    public interface IDownloaderControl : ILoaderControl
    {
        void Download(Stream outputStream,
                      int storageType,
                      int startOffset,
                      int totalNumberOfBytes,
                      bool isResetAtTheEnd);
    }
}
