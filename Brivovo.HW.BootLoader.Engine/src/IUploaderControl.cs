/*
 * Loader contract whose single operation takes a firmware image as a stream.
 */
using System.IO;

namespace Brivovo.HW.BootLoader.Engine
{
    public interface IUploaderControl : ILoaderControl
    {
        void Upload(Stream streamFirmware);
    }
}
