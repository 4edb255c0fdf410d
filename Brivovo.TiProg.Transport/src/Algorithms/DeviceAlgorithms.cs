/*
 * Turns a list of memory blocks into chunked device reads and writes through an IControl. Create
 * picks the family-specific subclass for a device. Read and Write first normalize the block list
 * and check it against the device, then select and create the device, move each block in
 * page-sized chunks, and close the device in a finally block. FullErase follows the same open,
 * act, close pattern, and FullLock does nothing unless a subclass overrides it.
 */
namespace Brivovo.TiProg.Transport.Algorithms {
	using System;
	using System.Globalization;

	using Brivovo.TiProg.Transport.Control;
	using Brivovo.TiProg.Transport.Devices;

	public abstract class DeviceAlgorithms {
		private DeviceBase m_device = null;

		public DeviceBase Device {
			get {
				return m_device;
			}
		}

		/// <summary>
		/// Only the AVR, PIC and CardsExtEE_24C families have subclasses; any other family throws
		/// NotSupportedException.
		/// </summary>
		public static DeviceAlgorithms Create(DeviceBase device) {
			switch (device.DeviceType.Family) {
			case Interop.ProgramDevice.DeviceFamily.AVR:
				return new DeviceAlgorithmsForAVR(device);
			case Interop.ProgramDevice.DeviceFamily.PIC:
				return new DeviceAlgorithmsForPIC(device);
			case Interop.ProgramDevice.DeviceFamily.CardsExtEE_24C:
				return new DeviceAlgorithmsForCardsExtEE(device);
			default:
				throw new NotSupportedException(
					string.Format(CultureInfo.InvariantCulture, "Not supported device family = {0}.", device.DeviceType.Family)
					);
			}
		}

		protected DeviceAlgorithms(DeviceBase device) {
			m_device = device;
		}

		public virtual void Read(IControl control, Interop.MemoryType memoryType, ListOfMemoryBlocks memoryBlocks) {
			// Normalizing before checking means the range test sees the list exactly as it will be
			// transferred; passing false skips the buffer-length test, because buffers are
			// allocated below.
			NormalizeMemoryBlocks(memoryBlocks, memoryType);
			CheckMemoryBlocks(memoryType, false, memoryBlocks);

			try {
				control.SelectDevice(Device.DeviceType);
				control.CreateDevice(0);

				uint nativeWordSize = Device.GetNativeWordSize(memoryType);
				// The chunk is capped both by the device page and by what one ProgramMemoryPage
				// can carry in bytes, converted to words.
				uint countOfWordsPerIteration = Math.Min(Device.GetPageSizeInWords(memoryType), Interop.ProgramMemoryPage.MaxDataSize / nativeWordSize);

				// uint.MaxValue acts as a no-previous-block marker, so the first block never
				// counts as continuing from an earlier one unless it begins at uint.MaxValue.
				uint currentAddress = uint.MaxValue;
				foreach (MemoryBlock memoryBlock in memoryBlocks) {
					if (memoryBlock.Address.Count != 0) {
						memoryBlock.AllocateBuffer(nativeWordSize);

						// True when this block starts exactly where the previous block's transfer
						// ended; it is forced true for every later chunk within the same block.
						bool useZeroOffset = currentAddress == memoryBlock.Address.Begin;
						if (!useZeroOffset) {
							currentAddress = memoryBlock.Address.Begin;
						}
						uint offsetInBlock = 0;
						// Example: Count 5 with 2 words per chunk gives chunks of 2, 2 and 1
						// words; the address advances in words, while the buffer offset advances
						// in bytes, e.g. 0, 4, 8 for 2-byte words.
						for (uint countOfWordsLeft = memoryBlock.Address.Count; countOfWordsLeft > 0; ) {
							uint countInIteration = Math.Min(countOfWordsLeft, countOfWordsPerIteration);
							uint countOfBytesInIteration = countInIteration * nativeWordSize;
							uint countOfBytesRead = control.ReadDevice(
								memoryType, 
								currentAddress,
								memoryBlock.GetBuffer(),
								offsetInBlock,
								countOfBytesInIteration,
								useZeroOffset
							);
							// A short read aborts all remaining blocks, and the finally block
							// still closes the device.
							if (countOfBytesRead != countOfBytesInIteration) {
								throw new Exception("Unexpected size of data has been read.");
							}
	
							useZeroOffset = true;

							countOfWordsLeft -= countInIteration;
							currentAddress += countInIteration;
							offsetInBlock += countOfBytesInIteration;
						}
					}
				}
			} finally {
				// A ControlException from CloseDevice is discarded so it cannot replace an
				// exception from the transfer; other exception types still propagate.
				try {
					control.CloseDevice();
				} catch (ControlException) {
				}
			}
		}

		/// <summary>
		/// Mirrors Read but allocates nothing; it relies on CheckMemoryBlocks (write access) having
		/// confirmed that each non-empty block has a large enough buffer.
		/// </summary>
		public virtual void Write(IControl control, Interop.MemoryType memoryType, ListOfMemoryBlocks memoryBlocks) {
			NormalizeMemoryBlocks(memoryBlocks, memoryType);
			CheckMemoryBlocks(memoryType, true, memoryBlocks);

			try {
				control.SelectDevice(Device.DeviceType);
				control.CreateDevice(0);

				uint nativeWordSize = Device.GetNativeWordSize(memoryType);
				uint countOfWordsPerIteration = Math.Min(Device.GetPageSizeInWords(memoryType), Interop.ProgramMemoryPage.MaxDataSize / nativeWordSize);

				uint currentAddress = uint.MaxValue;
				foreach (MemoryBlock memoryBlock in memoryBlocks) {
					if (memoryBlock.Address.Count != 0) {
						bool useZeroOffset = currentAddress == memoryBlock.Address.Begin;
						if (!useZeroOffset) {
							currentAddress = memoryBlock.Address.Begin;
						}
						uint offsetInBlock = 0;
						for (uint countOfWordsLeft = memoryBlock.Address.Count; countOfWordsLeft > 0; ) {
							uint countInIteration = Math.Min(countOfWordsLeft, countOfWordsPerIteration);
							uint countOfBytesInIteration = countInIteration * nativeWordSize;
							uint countOfBytesWritten = control.WriteDevice(
								memoryType,
								currentAddress,
								memoryBlock.GetBuffer(),
								offsetInBlock,
								countOfBytesInIteration,
								useZeroOffset
							);
							if (countOfBytesWritten != countOfBytesInIteration) {
								throw new Exception("Unexpected size of data has been written.");
							}

							useZeroOffset = true;

							countOfWordsLeft -= countInIteration;
							currentAddress += countInIteration;
							offsetInBlock += countOfBytesInIteration;
						}
					}
				}
			} finally {
				try {
					control.CloseDevice();
				} catch (ControlException) {
				}
			}
		}

		public virtual void FullErase(IControl control) {
			try {
				control.SelectDevice(Device.DeviceType);
				control.CreateDevice(0);

				control.EraseDevice();
			} finally {
				try {
					control.CloseDevice();
				} catch (ControlException) {
				}
			}
		}

		public virtual void FullLock(IControl control) {
			// do nothing
		}

		/// <summary>
		/// Checks are made in this order: the memory type must support the requested access, every
		/// block, empty ones included, must lie inside the device range, and for writes each
		/// non-empty block needs at least Count times the word size in bytes, e.g. 3 AVR Flash
		/// words need 6 bytes.
		/// </summary>
		protected void CheckMemoryBlocks(Interop.MemoryType memoryType, bool writeAccess, ListOfMemoryBlocks memoryBlocks) {
			if (!Device.IsMemoryTypeSupported(memoryType, writeAccess)) {
				throw new NotSupportedException(
					string.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType)
				);
			}

			AddressRange rangeOfAddress = Device.GetAddressRange(memoryType);
			foreach (MemoryBlock memoryBlock in memoryBlocks) {
				if (!rangeOfAddress.DoesContain(memoryBlock.Address)) {
					throw new ArgumentException(
						string.Format(CultureInfo.InvariantCulture, "Memory block {0} is out of range {1}.", memoryBlock.Address.ToString(), rangeOfAddress.ToString())
					);
				}
				if (writeAccess && memoryBlock.Address.Count > 0) {
					byte[] buffer = memoryBlock.GetBuffer();
					if (buffer != null) {
						uint sizeOfWord = Device.GetNativeWordSize(memoryType);
						if (buffer.Length < memoryBlock.Address.Count * sizeOfWord) {
							throw new ArgumentException(
								string.Format(CultureInfo.InvariantCulture, "Memory block {0} has null buffer.", memoryBlock.Address.ToString())
							);
						}
					} else {
						throw new ArgumentException(
							string.Format(CultureInfo.InvariantCulture, "Memory block {0} has null buffer.", memoryBlock.Address.ToString())
						);
					}
				}
			}
		}

		/// <summary>
		/// The resulting block order is the order in which Read and Write transfer them.
		/// </summary>
		protected virtual void NormalizeMemoryBlocks(ListOfMemoryBlocks memoryBlocks, Interop.MemoryType memoryType) {
			memoryBlocks.Sort(false);
			uint nativeWordSize = Device.GetNativeWordSize(memoryType);
			memoryBlocks.Compact(nativeWordSize);
		}
	}
}
