using System;
using System.Collections.Generic;

namespace Brivovo.TiProg.Transport.Algorithms
{
    /// <summary>
    /// Memory block representation.
    /// </summary>
    public sealed class MemoryBlock
    {
        /// <summary>
        /// The buffer to represent memory block.
        /// </summary>
        private Byte[] m_data = null;

        //--//

        /// <summary>
        /// The address range.
        /// </summary>
        private AddressRange m_addressRange = new AddressRange();

        /// <summary>
        /// The memory address range.
        /// </summary>
        public AddressRange Address
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return m_addressRange;
            }
            set
            {
                // The setter copies the incoming range, so later edits to the caller's range never
                // reach this block.
                m_addressRange = new AddressRange(value);
            }
        }

        /// <summary>
        /// Create object.
        /// </summary>
        public MemoryBlock()
        {
        }

        /// <summary>
        /// Create object with specified address.
        /// </summary>
        /// <param name="addressRange">The memory address range.</param>
        public MemoryBlock(AddressRange addressRange)
        {
            Address = addressRange;
        }

        /// <summary>
        /// Create object by copy content from another.
        /// </summary>
        /// <param name="memoryBlockToCopy">The memory block to copy from.</param>
        public MemoryBlock(MemoryBlock memoryBlockToCopy)
        {
            // Address and buffer are both copied, so the new block shares no state with the
            // source.
            Address = memoryBlockToCopy.Address;

            Byte[] buffer = memoryBlockToCopy.GetBuffer();

            if (buffer != null)
            {
                SetBuffer(buffer, 0, (UInt32)buffer.Length);
            }
        }

        /// <summary>
        /// Create object with specified address.
        /// </summary>
        /// <param name="begin">The beginning of word adress range.</param>
        /// <param name="count">The count of word adress range.</param>
        public MemoryBlock(UInt32 begin, UInt32 count)
        {
            // Address returns the stored range itself, so these assignments change this block's
            // range in place.
            Address.Begin = begin;
            Address.Count = count;
        }

        /// <summary>
        /// Get internal data buffer.
        /// </summary>
        /// <returns>The internal buffer.</returns>
        [System.Diagnostics.DebuggerStepThrough]
        public Byte[] GetBuffer()
        {
            return m_data;
        }

        /// <summary>
        /// Attach specified data buffer as internal.
        /// </summary>
        /// <param name="buffer">The data buffer to attach as internal.</param>
        /// <remarks>
        /// Generally method doesn't copy content of data buffer, but attach as internal.
        /// To not attach use SetBuffer.
        /// </remarks>
        public void AttachBuffer(Byte[] buffer)
        {
            // The array is kept by reference, so later writes through either side are seen by
            // both.
            m_data = buffer;
        }

        /// <summary>
        /// Set internal buffer by copy content.
        /// </summary>
        /// <param name="buffer">The buffer to copy from.</param>
        public void SetBuffer(Byte[] buffer, UInt32 offset, UInt32 count)
        {
            // A count of zero gives an empty buffer; offset plus count past the source end makes
            // Array.Copy throw.
            m_data = new Byte[count];
            Array.Copy(buffer, offset, m_data, 0, count);
        }

        /// <summary>
        /// Get byte from specified address.
        /// </summary>
        /// <param name="address">The address of byte.</param>
        /// <returns>The byte from endianess viewpoint.</returns>
        public Int32 GetByte(UInt32 address)
        {
            // The address is absolute; Begin is subtracted to get the buffer index, so an address
            // below Begin wraps around and the access throws.
            return m_data[address - Address.Begin];
        }

        /// <summary>
        /// Set byte at specified address.
        /// </summary>
        /// <param name="address">The address of byte.</param>
        /// <param name="value">The value to set in low byte only.</param>
        public void SetByte(UInt32 address, Int32 value)
        {
            m_data[address - Address.Begin] = unchecked((Byte)(value & 0x00FF));
        }

        /// <summary>
        /// Get word from specified address.
        /// </summary>
        /// <param name="address">The address of word.</param>
        /// <returns>The word from endianess viewpoint.</returns>
        public Int32 GetWord(UInt32 address)
        {
            // Two bytes per word: for Begin 0x100, address 0x102 reads bytes 4 and 5.
            UInt32 offset = (address - Address.Begin) * 2;
            // Low byte first: bytes 0x34, 0x12 give 0x1234.
            return (m_data[offset + 1] << 8) | m_data[offset];
        }

        /// <summary>
        /// Set byte at specified address.
        /// </summary>
        /// <param name="address">The address of word.</param>
        /// <param name="value">The value to set in low 2 bytes only.</param>
        /// <remarks>
        /// Offset for first byte is 0, second 1.
        /// </remarks>
        public void SetWord(UInt32 address, Int32 value)
        {
            UInt32 offset = (address - Address.Begin) * 2;
            m_data[offset] = unchecked((Byte)(value & 0x00FF));
            m_data[offset + 1] = unchecked((Byte)((value >> 8) & 0x00FF));
        }

        /// <summary>
        /// Create data buffer.
        /// </summary>
        /// <param name="sizeOfWord">The word size of device, used for buffer size calculation.</param>
        /// <remarks>
        /// If buffer already exists, it's removed and detached.
        /// </remarks>
        public void AllocateBuffer(UInt32 sizeOfWord)
        {
            // Replaces any existing buffer with a zeroed one; old contents are dropped, not
            // copied.
            AttachBuffer(new Byte[Address.Count * sizeOfWord]);
        }

        //--//

        /// <summary>
        /// Clone/Copy this object.
        /// </summary>
        /// <param name="copyDataAsWell">Copy just adress range, or adress range and data as well.</param>
        /// <returns>The cloned object.</returns>
        public MemoryBlock Clone(Boolean copyDataAsWell)
        {
            // The constructor copies the range, so the clone never shares its AddressRange with
            // this block.
            MemoryBlock memoryBlock = new MemoryBlock(Address);

            if (copyDataAsWell == true)
            {
                Byte[] buffer = GetBuffer();

                if (buffer != null)
                {
                    memoryBlock.SetBuffer(buffer, 0, (UInt32)buffer.Length);
                }
            }

            return memoryBlock;
        }

        /// <summary>
        /// Compare memory block.
        /// </summary>
        /// <param name="memoryBlock">The memory block to compare with.</param>
        /// <returns>Lower 0, equal 0, greater 0.</returns>
        /// <param name="compareDataAsWell">Compare just adress range, or adress range and data as well.</param>
        public Int32 Compare(MemoryBlock memoryBlock, Boolean compareDataAsWell)
        {
            // compare address range
            Int32 result = Address.Compare(memoryBlock.Address);

            // Address order wins; data is only compared when the ranges are equal.
            if (result != 0)
            {
                return result;
            }

            // compare data as well
            if (compareDataAsWell)
            {
                Byte[] thisBuffer = GetBuffer();
                Byte[] otherBuffer = memoryBlock.GetBuffer();

                if (thisBuffer != null && otherBuffer != null)
                {
                    // A shorter buffer sorts first, before any byte is compared.
                    if (thisBuffer.Length != otherBuffer.Length)
                    {
                        if (thisBuffer.Length < otherBuffer.Length)
                        {
                            return -1;
                        }
                        else
                        {
                            return +1;
                        }
                    }

                    for (Int32 i = 0; i < thisBuffer.Length; i += 1)
                    {
                        if (thisBuffer[i] != otherBuffer[i])
                        {
                            if (thisBuffer[i] < otherBuffer[i])
                            {
                                return -1;
                            }
                            else
                            {
                                return +1;
                            }
                        }
                    }
                }
                else if (thisBuffer != null || otherBuffer != null)
                {
                    // A block with data sorts after one without; two blocks without data compare
                    // equal.
                    if (thisBuffer != null)
                    {
                        return +1;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }

            return 0;
        }

        //--//
        //--//

        /// <summary>
        /// Grow memory block to specified word count.
        /// </summary>
        /// <param name="wordCount">Addition words for grow.</param>
        public void GrowBy(UInt32 wordCount, UInt32 sizeOfWord)
        {
            // The word count grows even without a buffer, so a block without data stays without
            // data.
            Address.Count += wordCount;

            // grow buffer
            if (GetBuffer() != null)
            {
                // New size is the word count times the word size; the old bytes keep their offsets
                // and the tail is zero.
                Byte[] newBuffer = new Byte[Address.Count * sizeOfWord];
                GetBuffer().CopyTo(newBuffer, 0);
                AttachBuffer(newBuffer);
            }
        }

        /// <summary>
        /// Align memory block's size to specified page word count.
        /// </summary>
        /// <param name="pageWordCount">Page word count.</param>
        public void AlignWordCount(UInt32 pageWordCount, UInt32 sizeOfWord)
        {
            // Page sizes of 0 or 1 need no alignment and would divide by zero or do nothing.
            if (pageWordCount > 1)
            {
                // Example: 10 words with a page of 8 leaves 2, so the block grows by 6 to 16.
                UInt32 alignWords = Address.Count % pageWordCount;

                if (alignWords != 0)
                {
                    GrowBy(pageWordCount - alignWords, sizeOfWord);
                }
            }
        }

        /// <summary>
        /// Grow memory block by content and size of another.
        /// </summary>
        /// <param name="memoryBlock">The memory block to grow by.</param>
        public void GrowBy(MemoryBlock memoryBlock, UInt32 sizeOfWord)
        {
            // Saved before growing, because it gives the byte offset where the other block's data
            // goes.
            UInt32 oldCount = Address.Count;

            GrowBy(memoryBlock.Address.Count, sizeOfWord);

            // If either block has no buffer, only the word count grows and no data is copied.
            if (GetBuffer() != null && memoryBlock.GetBuffer() != null)
            {
                memoryBlock.GetBuffer().CopyTo(GetBuffer(), oldCount * sizeOfWord);
            }
        }
    }

    /// <summary>
    /// Comparer for memory blocks.
    /// </summary>
    public sealed class MemoryBlockComparer : IComparer<MemoryBlock>
    {
        /// <summary>
        /// Need to compare data as well, or just addresses.
        /// </summary>
        private Boolean m_compareDataAsWell;

        /// <summary>
        /// Create object.
        /// </summary>
        /// <param name="compareDataAsWell">Need to compare data as well, or just addresses.</param>
        public MemoryBlockComparer(Boolean compareDataAsWell)
        {
            m_compareDataAsWell = compareDataAsWell;
        }

        /// <summary>
        /// Compare address ranges.
        /// </summary>
        /// <param name="x">Left operand, address range to compare.</param>
        /// <param name="y">Right operand, address range to compare.</param>
        /// <returns>Lower 0, equal 0, greater 0.</returns>
        public Int32 Compare(MemoryBlock x, MemoryBlock y)
        {
            // Delegates so that list sorting and MemoryBlock.Compare always give the same order.
            return x.Compare(y, m_compareDataAsWell);
        }
    }

    /// <summary>
    /// List of memory blocks.
    /// </summary>
    public sealed class ListOfMemoryBlocks : List<MemoryBlock>
    {
        /// <summary>
        /// Get count of words in list.
        /// </summary>
        public UInt32 TotalWords
        {
            get
            {
                UInt32 count = 0;

                foreach (MemoryBlock memoryBlock in this)
                {
                    // The sum wraps silently if the total goes past UInt32.MaxValue.
                    count += memoryBlock.Address.Count;
                }

                return count;
            }
        }

        //--//

        /// <summary>
        /// Clone/Copy this list.
        /// </summary>
        /// <param name="copyDataAsWell">Copy just adress range, or adress range and data as well.</param>
        /// <returns>The cloned list.</returns>
        public ListOfMemoryBlocks Clone(Boolean copyDataAsWell)
        {
            ListOfMemoryBlocks list = new ListOfMemoryBlocks();

            foreach (MemoryBlock memoryBlock in this)
            {
                list.Add(memoryBlock.Clone(copyDataAsWell));
            }

            return list;
        }

        /// <summary>
        /// Compare list with another by their address ranges.
        /// </summary>
        /// <param name="memoryBlocks">The memory blocks to compare with.</param>
        /// <returns>Lower 0, equal 0, greater 0.</returns>
        public Int32 Compare(ListOfMemoryBlocks memoryBlocks, Boolean compareDataAsWell)
        {
            // A shorter list sorts first; blocks are then compared pairwise in list order.
            if (Count != memoryBlocks.Count)
            {
                if (Count < memoryBlocks.Count)
                {
                    return -1;
                }
                else
                {
                    return +1;
                }
            }

            for (Int32 i = 0; i < Count; i += 1)
            {
                Int32 result = this[i].Compare(memoryBlocks[i], compareDataAsWell);

                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }

        /// <summary>
        /// Sort memory blocks.
        /// </summary>
        /// <param name="compareDataAsWell">The comparison should be by address only, or address, word count and data as well.</param>
        public void Sort(Boolean compareDataAsWell)
        {
            MemoryBlockComparer comparer = new MemoryBlockComparer(compareDataAsWell);
            Sort(comparer);
        }

        /// <summary>
        /// Compact list of memory blocks.
        /// </summary>
        /// <remarks>
        /// If list has overlapped memory blocks, CheckOverlap should be used to guarantee compact work.
        /// </remarks>
        public void Compact(UInt32 sizeOfWord)
        {
            // clone list to compact
            ListOfMemoryBlocks original = Clone(true);

            // clear list itself
            Clear();

            MemoryBlock memoryBlockWhereToAdd = null;

            // Only blocks that touch exactly and follow in list order are merged, so the list
            // should be sorted first; overlapping blocks are not merged.
            foreach (MemoryBlock memoryBlock in original)
            {
                if (memoryBlockWhereToAdd != null)
                {
                    // near blocks
                    if ((memoryBlockWhereToAdd.Address.Begin + memoryBlockWhereToAdd.Address.Count) == memoryBlock.Address.Begin)
                    {
                        // ok, just grow block
                        memoryBlockWhereToAdd.GrowBy(memoryBlock, sizeOfWord);
                        continue;
                    }
                    else
                    {
                        // nope, add current where to and change memoryBlockWhereToAdd
                        Add(memoryBlockWhereToAdd);
                    }
                }

                memoryBlockWhereToAdd = memoryBlock;
            }

            // Adds the last pending block; an empty list stays empty.
            if (memoryBlockWhereToAdd != null)
            {
                Add(memoryBlockWhereToAdd);
            }
        }

        /// <summary>
        /// Align all memory blocks in list.
        /// </summary>
        /// <param name="pageWordCount">Page word count.</param>
        public void AlignWordCount(UInt32 pageWordCount, UInt32 sizeOfWord)
        {
            foreach (MemoryBlock memoryBlock in this)
            {
                memoryBlock.AlignWordCount(pageWordCount, sizeOfWord);
            }
        }

        public Boolean DoesOverlap(MemoryBlock memoryBlockToTest)
        {
            foreach (MemoryBlock memoryBlock in this)
            {
                // True if any block in the list shares an address with the given one.
                if (memoryBlock.Address.DoesOverlap(memoryBlockToTest.Address))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
