/*
 * Runs PIC card reads and writes on the operation thread by first building a list of actions and
 * then executing it with DoActions. Each Submit method fills the list and retries on an exception
 * as long as ShowErrorMessage returns true. A read collects flash, internal EEPROM, signature and
 * fuses into one Intel hex file. Reading or writing external EEPROM first writes a loader into CPU
 * flash. Each list ends with a None action carrying the final OK state. Any early exit or failed
 * execution sets either Stopped_Canceled or the matching failed state, under a lock on the form
 * interface.
 */
using System;
using System.Windows.Forms;

using Brivovo.HW.Shared.CommonLib;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Devices;
using Brivovo.TiProg.Transport.Interop;

namespace TiProgApp.ModeForms.Cards.PIC
{
	public class PICOperationThread : CardsOperationThread
	{

        // Attributes
		private StatusBarInterface m_statusBarInterface;

        // Public entry points
		public PICOperationThread(PICCardsFormInterface formInterface)  : base(formInterface) 
		{
			// Captured once, when the thread is constructed.
			m_statusBarInterface = Program.MainFormControl.StatusBarInterface;
		}

        protected override void ReadCard()
        {
			using (new SscContextTracer(Program.Tracer))
			{
				// Stays false on every early goto, so those paths report failure.
				bool doActionsResult = false;
				//---
				if (FormInterface.Specification.ReadExtEE)
				{
					// Reading external EEPROM writes the loader into CPU flash, erasing it, so the
					// user must agree first.
					DialogResult result = AskPermissionToEraseCpu();
					if (result != DialogResult.OK)
						goto exitLabel;
				}
				//---
				if (!ReadCard_CheckFilePaths())
				{
					// A bad file path counts as a cancel, so the final state becomes
					// Stopped_Canceled rather than Stopped_ReadFailed.
					Cancel();
					// Skips building the list, and the state below becomes Stopped_Canceled
					// because Cancel was called.
					goto exitLabel;
				}
				// Disposing the list ends the lifetime of every action added to it, including the
				// one that holds the hex writer.
				using (ListOfActions listOfActions = new ListOfActions())
				{
					//--- 1. create flash actions
					if (FormInterface.Specification.ReadFlash)
					{
						// Flash is read before the loader is written, so the CPU contents are
						// saved before they are overwritten.
						bool submitResult = SubmitReadFlashActions(listOfActions, DeviceOfCPU, FormInterface.Specification.ReadFilePath_Flash);
						if (!submitResult)
							goto exitLabel;
					}
					//--- 2. read additional data (external memory)
					if (FormInterface.Specification.ReadExtEE)
					{
						// The loader is written with isExtEELoader set to true. Its first memory
						// action erases the CPU, and it is verified when the setting asks for it.
						bool submitResult = SubmitWriteFlashActions(listOfActions, DeviceOfCPU, 
							FormInterface.Specification.FilePathOfLoaderOfExtEE, true, Program.Config.Programming_VerifyBlocks);
						if (!submitResult)
							goto exitLabel;
						// The external EEPROM read runs through the loader and so must follow the
						// loader write in the list.
						submitResult = SubmitReadAction(listOfActions, Action.TypeOfAction.Read_ExtEE, ProgressData.TypeOfUIState.Running_Reading_ExtEE,
							DeviceOfExtEE, FormInterface.Specification.ReadFilePath_ExtEE, MemoryType.Eeprom);
						if (!submitResult)
							goto exitLabel;
					}
					//--- 3. leave target device in reset
					listOfActions.Add(new Action(Action.TypeOfAction.None,
						ProgressData.TypeOfUIState.Stopped_ReadOK, 0));
					//--- exec actions
					doActionsResult = DoActions(listOfActions);
				}
			// Reached both after an early exit and after DoActions. A successful run leaves the
			// state carried by the final None action untouched.
			exitLabel:
				if (!doActionsResult)
				{
					// The state is set from the worker thread under a lock on the form interface.
					lock (FormInterface)
					{
						 FormInterface.Progress.State = IsCanceled() ?
							 ProgressData.TypeOfUIState.Stopped_Canceled :
							 ProgressData.TypeOfUIState.Stopped_ReadFailed;
					}
				}
			}
		}

		private bool SubmitReadFlashActions(ListOfActions listOfActions, DeviceBase device, string hexFilePath)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				// Declared outside the loop so that a retry can close the writer left from a
				// failed attempt.
				IntelHexWriter intelHexWriter = null;
				bool submitResult = false;
				//--- main loop
				bool tryAgainLoop = true;
				// Repeats until the actions are built or the user declines to retry after an
				// error.
				while (!submitResult && tryAgainLoop)
				{
					try
					{
						// Actions are collected apart and appended only when all succeed, so a
						// failed attempt adds nothing to the caller's list.
						ListOfActions subActions = new ListOfActions();
						//---
						if (intelHexWriter != null)
						{
							intelHexWriter.Close();
							intelHexWriter = null;
						}
						// FileMode.Create truncates an existing file, and FileShare.None locks it
						// for the duration.
						System.IO.FileStream fileStream = System.IO.File.Open(hexFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
						intelHexWriter = new IntelHexWriter(fileStream);
						bool ret;
						// All four reads share one writer, so a single hex file holds flash,
						// EEPROM, signature and fuses. A false result breaks out of the loop with
						// submitResult still false.
						ret = SubmitReadAction(subActions, Action.TypeOfAction.Read_Flash, ProgressData.TypeOfUIState.Running_Reading_Flash, device, intelHexWriter, MemoryType.Flash);
						if (!ret) break;
						ret = SubmitReadAction(subActions, Action.TypeOfAction.Read_IntEE, ProgressData.TypeOfUIState.Running_Reading_Flash, device, intelHexWriter, MemoryType.Eeprom);
						if (!ret) break;
						ret = SubmitReadAction(subActions, Action.TypeOfAction.Read_Signature, ProgressData.TypeOfUIState.Running_Reading_Flash, device, intelHexWriter, MemoryType.Signature);
						if (!ret) break;
						ret = SubmitReadAction(subActions, Action.TypeOfAction.Read_Fuses, ProgressData.TypeOfUIState.Running_Reading_Flash, device, intelHexWriter, MemoryType.FuseBits);
						if (!ret) break;
						//--- HEX file save
						Action saveAction = new Action(Action.TypeOfAction.Save_HexFile, ProgressData.TypeOfUIState.Running_Reading_Flash, 0);
						// The save action takes over the writer, and nulling it after success
						// keeps the cleanup below from closing it.
						saveAction.m_hexFileWriter = intelHexWriter;
						subActions.Add(saveAction);
						//--- ok, total actions are known
						listOfActions.AddRange(subActions);
						submitResult = true;
						intelHexWriter = null;
					}
					catch (Exception ex)
					{
						// An exception either retries the whole attempt, recreating the file, or
						// ends the loop with false.
						tryAgainLoop = ShowErrorMessage(ex);
					}
				} // while
				//--- close file if opened
				if (intelHexWriter != null)
				{
					// This only runs after a failure or a break, since success hands the writer to
					// the save action.
					intelHexWriter.Close();
					intelHexWriter = null;
				}
				return submitResult;
			}
		}

		protected override bool WriteFile(CardsOperationThread.Action action, DeviceBase device, MemoryType memoryType)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				// PIC devices append their data to the shared hex writer through the PIC mapper,
				// and other families use the base behaviour.
				if (device.DeviceType.Family == ProgramDevice.DeviceFamily.PIC)
				{
					return AppendIntelHexData(action.m_hexFileWriter, device, memoryType, action.m_memoryBlocks);
				}

				return base.WriteFile(action, device, memoryType);
			}
		}

		private bool AppendIntelHexData(IntelHexWriter intelHexWriter, DeviceBase device, MemoryType memoryType, ListOfMemoryBlocks listOfMemoryBlocks)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool retVal = false;
				//---
				bool tryAgainLoop = true;
				while (!retVal && tryAgainLoop)
				{
					try
					{
						// Retried like the Submit methods, as long as ShowErrorMessage returns
						// true after an error.
						PICFlashHexMapper.WriteHexDataOfPIC16xxx(device, intelHexWriter, memoryType, listOfMemoryBlocks);
						retVal = true;
					}
					catch (Exception ex)
					{
						tryAgainLoop = ShowErrorMessage(ex);
					}
				} // while
				return retVal;
			}
		}

        protected override void WriteCard()
        {
			using(new SscContextTracer(Program.Tracer))
			{
				// Stays false on every early exit, so the failure state below is set.
				bool doActionsResult = false;
				//---
				bool shouldWriteExtEE = FormInterface.Specification.WriteExtEE;
				bool shouldWriteFlash = FormInterface.Specification.WriteFlash;
				using(ListOfActions listOfActions = new ListOfActions())
				{
					//--- 1. create actions
					if (shouldWriteExtEE && FormInterface.Specification.WriteFilePath_ExtEE.Length > 0)
					{
						// create loader in RAM actions
						bool submitResult = SubmitWriteFlashActions(listOfActions, DeviceOfCPU, 
							FormInterface.Specification.FilePathOfLoaderOfExtEE, true, Program.Config.Programming_VerifyBlocks);
						// The loader must be in flash before the external EEPROM write action that
						// depends on it.
						if (!submitResult)
							goto exitLabel;
						// actual ExtEE programming
						submitResult = SubmitWriteAction(listOfActions, 
							Action.TypeOfAction.Write_ExtEE, ProgressData.TypeOfUIState.Running_Writing_ExtEE,
							DeviceOfExtEE, FormInterface.Specification.WriteFilePath_ExtEE, MemoryType.Eeprom, false,
							Program.Config.Programming_VerifyBlocks);
						if (!submitResult)
							goto exitLabel;
					}
					// User flash is written after any external EEPROM steps, so the loader written
					// for them is replaced by the user image.
					if (shouldWriteFlash && FormInterface.Specification.WriteFilePath_Flash.Length > 0)
					{
						// create actions
						bool submitResult = SubmitWriteFlashActions(listOfActions, DeviceOfCPU, 
							FormInterface.Specification.WriteFilePath_Flash, false, Program.Config.Programming_VerifyBlocks);
						if (!submitResult)
							goto exitLabel;
					}
					//--- 2. leave target device in reset
					listOfActions.Add(new Action(Action.TypeOfAction.None, 
						ProgressData.TypeOfUIState.Stopped_WriteOK, 0));
					//--- exec actions
					doActionsResult = DoActions(listOfActions);
				}
			// A successful run keeps the Stopped_WriteOK state of the final action.
			exitLabel:
				if (!doActionsResult)
				{
					lock(FormInterface)
					{
						// A cancelled write reports Stopped_Canceled, any other failure
						// Stopped_WriteFailed.
						FormInterface.Progress.State = IsCanceled() ? 
							ProgressData.TypeOfUIState.Stopped_Canceled : 
							ProgressData.TypeOfUIState.Stopped_WriteFailed;
					}
				}
			}
        }

		private bool SubmitWriteFlashActions(ListOfActions listOfActions, DeviceBase device, 
			string hexFilePath, bool isExtEELoader, bool isVerifyData)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				// False is returned only when the user stops retrying.
				bool result = false;

				bool tryAgainLoop = true;
				while (!result && tryAgainLoop)
				{
					try
					{
						// ReadHexFile fills these by reference, and any of them may stay null or
						// empty, in which case no action is added for it.
						ListOfMemoryBlocks flash = null, intEeprom = null, fuses = null, signature = null;
						PICFlashHexMapper.ReadHexFile(device, hexFilePath, isExtEELoader,
							ref flash, ref intEeprom, ref fuses, ref signature);

						// Only the first action actually added erases the CPU. For example, a file
						// with no flash but some EEPROM erases on the EEPROM action.
						bool isFirstMemory = true;

						ProgressData.TypeOfUIState uiState = isExtEELoader ?
							ProgressData.TypeOfUIState.Running_Writing_Flash_LoaderOfExtEE :
							ProgressData.TypeOfUIState.Running_Writing_Flash_User;
						
						if (flash != null && flash.Count > 0)
						{
							// The operation count is words times the native word size, doubled
							// when verifying. For example, 1000 words of 2 bytes gives 2000, or
							// 4000 with verification.
							uint totalOps = flash.TotalWords * device.GetNativeWordSize(MemoryType.Flash);
							if (isVerifyData) totalOps *= 2;
							Action newAction = new Action(Action.TypeOfAction.Write_Flash, uiState, totalOps);
							newAction.m_memoryBlocks = flash;
							newAction.m_eraseCpu = isFirstMemory;
							newAction.m_verifyData = isVerifyData;
							listOfActions.Add(newAction);
							isFirstMemory = false;
						}
						if (intEeprom != null && intEeprom.Count > 0)
						{
							uint totalOps = intEeprom.TotalWords * device.GetNativeWordSize(MemoryType.Eeprom);
							if (isVerifyData) totalOps *= 2;
							Action newAction = new Action(Action.TypeOfAction.Write_IntEE, uiState, totalOps);
							newAction.m_memoryBlocks = intEeprom;
							newAction.m_eraseCpu = isFirstMemory;
							newAction.m_verifyData = isVerifyData;
							listOfActions.Add(newAction);
							isFirstMemory = false;
						}
						if (signature != null && signature.Count > 0)
						{
							uint totalOps = signature.TotalWords * device.GetNativeWordSize(MemoryType.Signature);
							if (isVerifyData) totalOps *= 2;
							Action newAction = new Action(Action.TypeOfAction.Write_Signature, uiState, totalOps);
							newAction.m_memoryBlocks = signature;
							newAction.m_eraseCpu = isFirstMemory;
							newAction.m_verifyData = isVerifyData;
							listOfActions.Add(newAction);
							isFirstMemory = false;
						}
						if (fuses != null && fuses.Count > 0)
						{
							// Fuse actions are never verified and their count is never doubled.
							uint totalOps = fuses.TotalWords * device.GetNativeWordSize(MemoryType.FuseBits);
							Action newAction = new Action(Action.TypeOfAction.Write_Fuses, uiState, totalOps);
							newAction.m_memoryBlocks = fuses;
							newAction.m_eraseCpu = isFirstMemory;
							listOfActions.Add(newAction);
							isFirstMemory = false;
						}
						//---
						result = true;
					}
					catch (Exception ex)
					{
						// A failed parse or build retries from a clean start, because the block
						// lists are re-read on each pass.
						tryAgainLoop = ShowErrorMessage(ex);
					}
				} // while
				return result;
			}
		} // func
	}
}
