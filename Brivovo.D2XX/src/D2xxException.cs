/*
 * Turns a failed driver status into an exception whose message names the function, e.g. "FT_Close
 * returned FT_IO_ERROR.".
 */
using System;

namespace Brivovo.D2XX
{
    public class D2xxException : Exception
    {
        internal D2xxException(string function, D2xxInterop.FT_STATUS status)
            : base(function + " returned " + status + ".")
        {

        }
    }
}
