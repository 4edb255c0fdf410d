using System;
using Brivovo.TiProg.Transport.Interop;
using Brivovo.TiProg.Transport.Devices;
using Brivovo.TiProg.Transport.Control;

namespace Brivovo.TiProg.Transport.Algorithms
{
    /// <summary>
    /// Device algorithms implementation for cards that have external EEPROM.
    /// </summary>
    /// <remarks>
    /// This algorithm is needed to avoid erase ext eeprom if total control chip erase used.
    /// But if total control chip erased used, we erase every block in memory, and that consume too long time.
    /// </remarks>
    internal class DeviceAlgorithmsForCardsExtEE
        : DeviceAlgorithms
    {
        public DeviceAlgorithmsForCardsExtEE(DeviceBase device)
            : base(device)
        {
        }

        /// <summary>
        /// Normalize memory blocks.
        /// </summary>
        /// <param name="memoryBlocks">Memory blocks to normalize.</param>
        /// <param name="memoryType">Memory type to normalize.</param>
        protected override void NormalizeMemoryBlocks(ListOfMemoryBlocks memoryBlocks, MemoryType memoryType)
        {
            // automatic normalization
            base.NormalizeMemoryBlocks(memoryBlocks, memoryType);

            // check that memory type is eeprom
            if (memoryType == MemoryType.Eeprom)
            {
                UInt32 pageSizeInWords = Device.GetPageSizeInWords(memoryType);
                UInt32 nativeWordSize = Device.GetNativeWordSize(memoryType);

                // align memory blocks, important for erase/write according to full memory blocks
                memoryBlocks.AlignWordCount(pageSizeInWords, nativeWordSize);
            }
        }
    }
}
