using Brivovo.TiProg.Transport.Interop;

namespace Brivovo.TiProg.Transport.Control
{
    /// <summary>
    /// Constraints of the interface.
    /// </summary>
    public enum ConstraintsOfIControl : int
    {
        /// <summary>
        /// Wait after received data in bad format, in case of connection failure we should wait a little, to less loss communication.
        /// </summary>
        WaitAfterBadFormatException = 1000,
    }
}
