using System;
using System.Text;

namespace Brivovo.D2XX
{
    /// <summary>
    /// UTF-8 conversions between .NET strings and the byte buffers the driver uses.
    /// </summary>
    internal class D2xxUtilz
    {
        /// <summary>
        /// Converts a byte array to its corresponding string datatype representation
        /// </summary>
        /// <param name="bytes"> byte array to be converted.</param>
        /// <returns> string representation of the byte[].</returns>
        internal static string BytesToText(byte[] bytes)
        {
            // Decodes the whole buffer, including any zero padding after the text.
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            string deviceAsText = enc.GetString(bytes);
            // Cuts at the first null character, so an all-zero buffer gives an empty string.
            int idx = deviceAsText.IndexOf('\0');
            if (idx != -1)
            {
                deviceAsText = deviceAsText.Substring(0, idx);
            }
            return deviceAsText;
        }

        /// <summary>
        /// Converts a text string to an array of bytes, neccessary to work with some parts of the D2XX library
        /// </summary>
        /// <param name="text"> text to be converted.</param>
        /// <returns> byte[] representation of the string.</returns>
        /// <remarks>
        /// On the FTDIChip.com example, this is abbreviated to a simple cast and copy, like this...<br></br>
        /// char* dev = (char*) gcHandle.AddrOfPinnedObject().ToPointer();
        /// But I found it more portable and cleaner that I did it like this
        /// </remarks>
        internal static byte[] TextToBytes(string text)
        {
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();

            // No terminating zero is added here; callers that pass the bytes to the driver must
            // append it.
            return enc.GetBytes(text);
        }
    }
}
