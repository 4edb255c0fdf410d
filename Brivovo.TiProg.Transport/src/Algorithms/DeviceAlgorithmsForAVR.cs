/*
 * Adds AVR handling on top of DeviceAlgorithms. Flash and Eeprom reads go to the base chunked
 * transfer, Signature is read one word per request with the command packed into the address
 * argument, and FullLock sends a per-chip lock word through WriteLockBits. Each direct transfer
 * here opens and closes the device itself.
 */
namespace Brivovo.TiProg.Transport.Algorithms {
	using System;
	using System.Globalization;

	using Brivovo.TiProg.Transport.Control;
	using Brivovo.TiProg.Transport.Devices;

	class DeviceAlgorithmsForAVR : Algorithms.DeviceAlgorithms	{
		public DeviceAlgorithmsForAVR(DeviceBase device) : base(device) {
		}

		/// <summary>
		/// Any other memory type throws here, even before the device's own support check; Write is
		/// not overridden.
		/// </summary>
		public override void Read(IControl control, Interop.MemoryType memoryType, ListOfMemoryBlocks memoryBlocks) {
			switch (memoryType) {
			case Interop.MemoryType.Flash:
			case Interop.MemoryType.Eeprom:
				base.Read(control, memoryType, memoryBlocks);
				break;
			case Interop.MemoryType.Signature:
				ReadSignature(control, memoryBlocks);
				break;
			default:
				throw new NotSupportedException(
					string.Format(CultureInfo.InvariantCulture, "Not supported memory type={0}.", memoryType)
				);
			}
		}

		public override void FullLock(IControl control) {
			// Device IDs not listed keep 0, which is still passed to WriteLockBits.
			uint lockCommandAndBits = 0;

			switch ((Interop.ProgramDevice.DeviceIdAVR)Device.DeviceType.Id) {
			default:
				break;
			case Interop.ProgramDevice.DeviceIdAVR.AT90S8515:
				lockCommandAndBits = 0xE0AC;
				break;
			case Interop.ProgramDevice.DeviceIdAVR.AT90S2323:
			case Interop.ProgramDevice.DeviceIdAVR.AT90S2343:
			case Interop.ProgramDevice.DeviceIdAVR.AT90S8535:
				lockCommandAndBits = 0xF9AC;
				break;
			case Interop.ProgramDevice.DeviceIdAVR.ATmega163:
				lockCommandAndBits = 0xFC00E0AC;
				break;
			}

			WriteLockBits(control, lockCommandAndBits);
		}
	
		private void ReadSignature(IControl control, ListOfMemoryBlocks memoryBlocks) {
			// Unlike the base Read, the blocks are not normalized, so they are read in the order
			// given.
			CheckMemoryBlocks(Interop.MemoryType.Signature, false, memoryBlocks);
			try {
				control.SelectDevice(Device.DeviceType);
				control.CreateDevice(0);

				uint nativeWordSize = Device.GetNativeWordSize(Interop.MemoryType.Signature);

				foreach (MemoryBlock memoryBlock in memoryBlocks) {
					if (memoryBlock.Address.Count != 0) {
						uint countOfWordsLeft = memoryBlock.Address.Count;
						memoryBlock.AllocateBuffer(nativeWordSize);

						uint offsetInBlock = 0;
						uint currentAddress = memoryBlock.Address.Begin;
						// One ReadDevice call per word, each returning exactly one native word.
						while (countOfWordsLeft-- > 0) {
							// For address 2, 0x30000000 | 0x200 is 0x30000200, which the swap
							// turns into 0x00020030.
							uint currentCommandAndAddress = SwapBigEndianNess(
								0x30000000u | (currentAddress << 8)
							);

							uint bytesReadInIteration = control.ReadDevice(
								Interop.MemoryType.Signature,
								currentCommandAndAddress,
								memoryBlock.GetBuffer(),
								offsetInBlock,
								nativeWordSize,
								false
							);
							if (bytesReadInIteration != nativeWordSize) {
								throw new Exception("Unexpected size of data has read.");
							}
								
							offsetInBlock += bytesReadInIteration;
							currentAddress++;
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

		/// <summary>
		/// Reverses the four bytes of the value, e.g. 0x30000200 becomes 0x00020030.
		/// </summary>
		protected static uint SwapBigEndianNess(uint value) {
			uint result = 0;

			result |= (value & 0xFF000000) >> 24;
			result |= (value & 0x00FF0000) >> 8;
			result |= (value & 0x0000FF00) << 8;
			result |= (value & 0x000000FF) << 24;

			return result;
		}

		/// <summary>
		/// Sends the command word itself as the address of a zero-length LockBits write, so
		/// a count of 0 means success.
		/// </summary>
		private void WriteLockBits(IControl control, uint lockCommandAndBits) {
			try {
				control.SelectDevice(Device.DeviceType);
				control.CreateDevice(0);

				uint countOfBytesWritten = control.WriteDevice(
					Interop.MemoryType.LockBits,
					lockCommandAndBits,
					null,
					0,
					0,
					false
					);
				if (countOfBytesWritten != 0) {
					throw new Exception("Unexpected size of data has written.");
				}
			} finally {
				try {
					control.CloseDevice();
				} catch (ControlException) {
				}
			}
		}

	}
}
