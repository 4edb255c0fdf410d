/*
 * Runs one card operation (write, read or lock) on a worker thread while holding exclusive use of
 * the programmer transport. ThreadProc takes the transport, hooks its cancel and progress events,
 * and dispatches by the requested operation. The concrete WriteCard and ReadCard, and the private
 * LockCard, build a ListOfActions through the Submit helpers, then hand it to DoActions, which
 * runs each action in order and stops at the first failure. Each action checks the card signature,
 * optionally erases, writes or reads memory, and optionally verifies; nearly every hardware or
 * file step sits in a retry loop driven by a Retry/Cancel dialog. Progress is counted in bytes
 * against the summed action weights and shown as a percent.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Brivovo.HW.Shared.CommonLib;
using Brivovo.TiProg.Transport;
using Brivovo.TiProg.Transport.Interop;
using Brivovo.TiProg.Transport.Algorithms;
using Brivovo.TiProg.Transport.Control;
using Brivovo.TiProg.Transport.Devices;
using TiProgApp.ModeForms.Cards;

namespace TiProgApp.ModeForms.Cards
{
	/// <summary>
	/// Subclasses supply WriteCard and ReadCard; the CPU and external EEPROM devices are fixed per
	/// instance from the form's mode key, and transport access is only held while ThreadProc runs.
	/// </summary>
	public abstract class CardsOperationThread : OperationThread
	{
		/// <summary>
		/// Ordered queue of actions that owns its members: disposing the list disposes every action
		/// it holds, which closes any hex writer attached to them.
		/// </summary>
		protected class ListOfActions : List<Action>, IDisposable
		{
			
			private bool _disposed;

			public uint TotalWeight
			{
				get
				{
					// Sums the weights of the queued actions; DoActions uses it as the 100% mark,
					// so an empty list gives 0, and UpdateProgress then shows nothing.
					uint totalWeight = 0;
					foreach (Action action in this)
					{
						totalWeight += action.m_weight;
					}
					return totalWeight;
				}
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}
			
			/// <summary>
			/// Guarded by _disposed, so a second Dispose neither disposes the actions again nor
			/// clears twice.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					if (disposing)
					{
						foreach (Action action in this)
						{
							action.Dispose();
						}
					}
					// Cleared even on the finalizer path, so a disposed list never hands out
					// actions whose writers were closed.
					this.Clear();
					
					_disposed = true;
				}
			}
		}

		/// <summary>
		/// One step of a card operation: what to do, which UI state to show while it runs, and how
		/// many progress units it is worth, plus the data, file or writer it works on.
		/// </summary>
		protected class Action : IDisposable
		{
			private bool _disposed;

			/// <summary>
			/// Each value has its own branch in DoAction; adding a value without a branch there
			/// makes DoAction throw.
			/// </summary>
			public enum TypeOfAction : int
			{
				None,
				Write_Flash,
				Write_IntEE,
				Write_Signature,
				Write_Fuses,
				Write_ExtEE,
				Locking,
				Read_Flash,
				Read_IntEE,
				Read_Signature,
				Read_Fuses,
				Read_ExtEE,
				Save_HexFile,
			};

			public TypeOfAction m_actionType;
			public ProgressData.TypeOfUIState m_uiState;
			/// <summary>
			/// Progress units for this action, in bytes for memory actions (words times native word
			/// size, doubled when verifying); lock uses 1 and a marker action uses 0.
			/// </summary>
			public uint m_weight;
			/// <summary>
			/// For writes, the data loaded from the file; for reads, a single block spanning the
			/// device range that ReadMemory fills in place.
			/// </summary>
			public ListOfMemoryBlocks m_memoryBlocks;
			/// <summary>
			/// Source file for writes and target file for path-based reads; left null for actions
			/// built with a hex writer.
			/// </summary>
			public string m_filePath;
			public IntelHexWriter m_hexFileWriter;
			/// <summary>
			/// When set, the write helpers perform a full CPU erase before the signature check and
			/// write.
			/// </summary>
			public bool m_eraseCpu;
			public bool m_verifyData;

			public Action(TypeOfAction actionType, ProgressData.TypeOfUIState uiState, uint weight)
			{
				m_actionType = actionType;
				m_uiState = uiState;
				m_weight = weight;
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}
			
			/// <summary>
			/// Only the hex writer is released; memory blocks and paths are left to the garbage
			/// collector.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (!_disposed)
				{
					if (disposing)
					{
						if (m_hexFileWriter != null)
						{
							m_hexFileWriter.Close();
						}
					}
					m_hexFileWriter = null;
					
					_disposed = true;
				}
			}
		}


		/// <summary>
		/// Built once in the constructor so the same delegate instance is passed to both
		/// SwitchOperationInProgress calls in ThreadProc.
		/// </summary>
		private EventHandler m_delegateOfCancelHandler;
		/// <summary>
		/// The action DoActions is currently running; progress events are attributed to it and
		/// ignored while it is null.
		/// </summary>
		private Action m_currentAction;

		/// <summary>
		/// Denominator for the percent shown, set from ListOfActions.TotalWeight at the start of
		/// DoActions.
		/// </summary>
		protected uint m_Progress_TotalWeightOfAllActions = 0;
		/// <summary>
		/// Sum of the weights of actions that have finished; grows by the whole weight after each
		/// success, replacing whatever partial count the action reported.
		/// </summary>
		protected uint m_Progress_WeightOfActionsAlreadyDone = 0;
		/// <summary>
		/// Bytes reported by transport progress events for the running action; reset to 0 between
		/// actions and rolled back when a failed step is retried.
		/// </summary>
		protected uint m_Progress_CurrentAction = 0;

		private StatusBarInterface m_statusBarInterface;
		
		protected CardsFormInterface m_formInterface;

		/// <summary>
		/// Only non-null while ThreadProc holds the transport; the action helpers read IControl
		/// from it, so they must run inside DoOperation.
		/// </summary>
		private TransportExclusiveAccess m_transportAccess;
		/// <summary>
		/// Resolved once from the mode key and possibly null when the key has no mapping; every CPU
		/// action checks for null and fails with a trace error.
		/// </summary>
		private readonly DeviceBase m_deviceOfCPU;
		private readonly DeviceBase m_deviceOfExtEE;

		/// <summary>
		/// Expected to build a ListOfActions via SubmitWriteAction and run it with DoActions,
		/// running on the worker thread with the transport held.
		/// </summary>
		protected abstract void WriteCard();

		protected abstract void ReadCard();

		protected StatusBarInterface StatusBarInterface
		{
			[DebuggerStepThrough]
			get { return m_statusBarInterface; }
		}

		protected CardsFormInterface FormInterface
		{
			[DebuggerStepThrough]
			get { return m_formInterface; }
		}

		protected TransportExclusiveAccess TransportAccess
		{
			[DebuggerStepThrough]
			get { return m_transportAccess; }
		}

		protected DeviceBase DeviceOfCPU
		{
			[DebuggerStepThrough]
			get { return m_deviceOfCPU; }
		}

		protected DeviceBase DeviceOfExtEE
		{
			[DebuggerStepThrough]
			get { return m_deviceOfExtEE; }
		}

		/// <summary>
		/// Both devices are chosen here from the same mode key, so a card may end up with only a
		/// CPU device, only an ExtEE device, or both.
		/// </summary>
		public CardsOperationThread(CardsFormInterface formInterface)
			: base()
		{
			m_deviceOfCPU = ModeKeyToDeviceOfCPU(formInterface.ModeKey);
			m_deviceOfExtEE = ModeKeyToDeviceOfExtEE(formInterface.ModeKey);

			m_statusBarInterface = Program.MainFormControl.StatusBarInterface;
			m_formInterface = formInterface;
			m_delegateOfCancelHandler = new EventHandler(ThreadCancelHandler);
		}

		/// <summary>
		/// Maps a card mode to its CPU device; several cards share one chip, e.g. all five FunCard
		/// keys give an AT90S8515.
		/// </summary>
		private static DeviceBase ModeKeyToDeviceOfCPU(ModeSelector.ModeSelectorNodeKey modeKey)
		{
			switch (modeKey)
			{
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S2323_JupiterCard:
					return new DeviceAT90S2323();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S2343_JupiterCard:
					return new DeviceAT90S2343();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard2:
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard3:
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard4:
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard5:
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard6:
					return new DeviceAT90S8515();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8535_JupiterCard2:
					return new DeviceAT90S8535();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_ATmega163_ATMegaCard:
					return new DeviceATmega163();
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F84A_GoldCard:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F84A_BlueCard:
					return new DevicePIC16F84A();
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F628_PicCard2:
					return new DevicePIC16F628();
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_SilverCard:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard2:
					return new DevicePIC16F877();
				// Keys not listed here log an error and yield null rather than throwing, so
				// construction still succeeds and the failure shows when an action needs the CPU.
				default:
					String text = String.Format("CPU device for mode key = '({0})' not implemented.", modeKey);
					Program.Tracer.Error(text);
					return null;
			}
		}

		/// <summary>
		/// Maps a card mode to the external EEPROM fitted on that card; the size varies per card
		/// even for the same CPU, e.g. FunCard2 has a 24C64 while FunCard6 has a 24C1024.
		/// </summary>
		private static DeviceBase ModeKeyToDeviceOfExtEE(ModeSelector.ModeSelectorNodeKey modeKey)
		{
			switch (modeKey)
			{
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S2323_JupiterCard:
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S2343_JupiterCard:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F84_WaferCard:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F84A_GoldCard:
					return new DeviceCardsExtEE_24C16();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard2:
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8535_JupiterCard2:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F84A_BlueCard:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F628_PicCard2:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_SilverCard:
					return new DeviceCardsExtEE_24C64();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard3:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard:
					return new DeviceCardsExtEE_24C128();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_ATmega163_ATMegaCard:
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard4:
				case ModeSelector.ModeSelectorNodeKey.Cards_PIC_PIC16F877_GreenCard2:
					return new DeviceCardsExtEE_24C256();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard5:
					return new DeviceCardsExtEE_24C512();
				case ModeSelector.ModeSelectorNodeKey.Cards_AVR_AT90S8515_FunCard6:
					return new DeviceCardsExtEE_24C1024();
				default:
					String text = String.Format("ExtEE device for mode key = '({0})' not implemented.", modeKey);
					Program.Tracer.Error(text);
					return null;
			}
		}

		/// <summary>
		/// Raised by the main form's cancel control while the operation runs; the form gets a
		/// chance to refuse before Cancel sets the cancel state that IControl_CancelEvent checks.
		/// </summary>
		private void ThreadCancelHandler(object sender, EventArgs e)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				if (FormInterface.AllowCancelCurrentOperation())
				{
					Cancel();
				}
			}
		}

		/// <summary>
		/// Entry point of the worker thread; everything the operation does happens inside the
		/// exclusive transport access obtained here.
		/// </summary>
		protected override void ThreadProc()
		{
			using (new SscContextTracer(Program.Tracer))
			{
				// Blocks until the transport is free, with no timeout; setting m_abortEvent ends
				// the wait, and the call then returns null.
				m_transportAccess = Program.TransportContainer.GetExclusiveAccess(m_abortEvent, Timeout.Infinite);

				// Did we have to wait for the transport to be freed but the operation is pleaded cancel?
				if (m_transportAccess != null)
				{
					// The using disposes the access and frees the transport for other users even
					// if DoOperation throws.
					using (TransportExclusiveAccess access = m_transportAccess)
					{
						// Create events for monitoring Transport Library object.
						EventHandler<CancelEventArgs> IControl_CancelEventHandler = 
							new EventHandler<CancelEventArgs>(IControl_CancelEvent);
						EventHandler<ProgressEventArgs> IControl_ProgressEventHandler = 
							new EventHandler<ProgressEventArgs>(IControl_ProgressEvent);
						IControl transportControl = m_transportAccess.TransportState.IControl;
						
						try
						{
							// Called before the handlers are attached and undone in finally, so
							// the main form is in operation mode exactly while this thread drives
							// the transport.
							Program.SwitchOperationInProgress(true, m_transportAccess, m_delegateOfCancelHandler);
							transportControl.CancelEvent += IControl_CancelEventHandler;
							transportControl.ProgressEvent += IControl_ProgressEventHandler;

							DoOperation();
						}
						catch (ThreadAbortException)
						{
							// The runtime raises ThreadAbortException again once this catch ends,
							// so the finally still runs and the thread then stops.
							FormInterface.Progress.State = ProgressData.TypeOfUIState.Stopped_Canceled;
						}
						finally
						{
							// Remove events for monitoring Transport Library object.
							transportControl.ProgressEvent -= IControl_ProgressEventHandler;
							transportControl.CancelEvent -= IControl_CancelEventHandler;
							Program.SwitchOperationInProgress(false, m_transportAccess, m_delegateOfCancelHandler);
						}
					}
					// Cleared after the access is disposed so TransportAccess never returns a
					// released object.
					m_transportAccess = null;
				}
			}
		}

		/// <summary>
		/// Resets the timer and both progress displays, then runs the operation named in the form's
		/// progress data; an operation value not listed does nothing.
		/// </summary>
		private void DoOperation()
		{
			using (new SscContextTracer(Program.Tracer))
			{
				m_wholeOperationStopwatch = Stopwatch.StartNew();
				StatusBarInterface.ProgressPanel_Value = 0;
				FormInterface.Progress.Time = TimeSpan.Zero;
				FormInterface.Progress.Percent = 0;

				switch (FormInterface.Progress.Operation)
				{
					case ProgressData.TypeOfOperation.WriteCard:
						WriteCard();
						break;
					case ProgressData.TypeOfOperation.LockCard:
						LockCard();
						break;
					case ProgressData.TypeOfOperation.ReadCard:
						ReadCard();
						break;
				}

				m_wholeOperationStopwatch.Stop();
			}
		}

		/// <summary>
		/// Called by the transport library during long transfers; setting e.Cancel tells it to
		/// stop, which reaches the retry loops as a ControlException whose reason is Canceled.
		/// </summary>
		private void IControl_CancelEvent(object sender, CancelEventArgs e)
		{
			// This is where we check to see whether the operation is paused or not.
			// If paused we wait in a loop, if cancelled we exit this method.
			IsPaused(true);
			if (IsCanceled())
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Counts only bytes of the memory type the current action works on; for example, the
		/// Signature read done by CheckDeviceSignature during a flash write leaves the flash count
		/// unchanged.
		/// </summary>
		private void IControl_ProgressEvent(object sender, ProgressEventArgs e)
		{
			if (m_currentAction != null)
			{
				switch (m_currentAction.m_uiState)
				{
					case ProgressData.TypeOfUIState.Running_Writing_Flash_LoaderOfExtEE:
					case ProgressData.TypeOfUIState.Running_Writing_Flash_User:
					case ProgressData.TypeOfUIState.Running_Reading_Flash:
						if (e.TypeOfMemory == MemoryType.Flash)
						{
							m_Progress_CurrentAction += e.BytesProcessed;
						}
						break;
					case ProgressData.TypeOfUIState.Running_Writing_ExtEE:
					case ProgressData.TypeOfUIState.Running_Writing_IntEE:
					case ProgressData.TypeOfUIState.Running_Reading_ExtEE:
					case ProgressData.TypeOfUIState.Running_Reading_IntEE:
						if (e.TypeOfMemory == MemoryType.Eeprom)
						{
							m_Progress_CurrentAction += e.BytesProcessed;
						}
						break;
					// Locking and any other state return before UpdateProgress, so a lock action
					// moves the bar only when DoActions finishes it.
					case ProgressData.TypeOfUIState.Running_Locking:
					default:
						// Do nothing.
						return;
				}

				UpdateProgress();
			}
		}

		/// <summary>
		/// Computes the percent from finished weight plus the running action's bytes; nothing
		/// happens while the total is 0.
		/// </summary>
		protected void UpdateProgress()
		{
			if (m_Progress_TotalWeightOfAllActions > 0)
			{
				uint progress = 0;
				// Example: total 2048, finished 1024, current 512 gives 1536 * 100 / 2048 = 75
				// percent.
				uint progressNumerator = m_Progress_WeightOfActionsAlreadyDone + m_Progress_CurrentAction;
				if (progressNumerator < m_Progress_TotalWeightOfAllActions)
				{
					// A numerator at or above the total is held at 100, since a retry or verify
					// can report more bytes than the weight.
					progress = progressNumerator * 100 / m_Progress_TotalWeightOfAllActions;
				}
				else
				{
					progress = 100;
				}

				// Has the value really changed?
				if (m_statusBarInterface.ProgressPanel_Value != progress)
				{
					// Percent is written only when the status bar value changed, while the elapsed
					// time below is refreshed on every call.
					m_statusBarInterface.ProgressPanel_Value = progress;
					lock (FormInterface)
					{
						FormInterface.Progress.Percent = progress;
					}
				}

				lock (FormInterface)
				{
					FormInterface.Progress.Time = m_wholeOperationStopwatch.Elapsed;
				}
			}
		}

		/// <summary>
		/// Loads the file into memory blocks and queues a write action weighted by its byte count;
		/// returns false without queuing when the file cannot be read and the user declines to
		/// retry.
		/// </summary>
		protected bool SubmitWriteAction(ListOfActions listOfActions, Action.TypeOfAction typeOfAction, ProgressData.TypeOfUIState uiActionState, DeviceBase device, string filePath, MemoryType memoryType, bool eraseCpu, bool verifyData)
		{
			// Loader firmware for the ExtEE is read from a signed XML package instead of a plain
			// hex or binary file.
			bool isSignedXml = (uiActionState == ProgressData.TypeOfUIState.Running_Writing_Flash_LoaderOfExtEE);

			ListOfMemoryBlocks memoryBlocks = null;
			if (! ReadFile(filePath, isSignedXml, device, memoryType, ref memoryBlocks))
			{
				return false;
			}
			// Example: 512 words of 2-byte flash give a weight of 1024 bytes.
			uint weight = memoryBlocks.TotalWords * device.GetNativeWordSize(memoryType);
			if (verifyData)
			{
				// Doubled because the verification read reports its bytes through the same
				// progress event under the same action, e.g. 1024 becomes 2048.
				weight = weight * 2;
			}
			Action action = new Action(typeOfAction, uiActionState, weight);
			action.m_memoryBlocks = memoryBlocks;
			action.m_filePath = filePath;
			action.m_eraseCpu = eraseCpu;
			action.m_verifyData = verifyData;
			listOfActions.Add(action);

			return true;
		}

		/// <summary>
		/// Queues a read covering the device's whole address range for that memory type, whose
		/// result WriteFile later stores at filePath; always returns true.
		/// </summary>
		protected bool SubmitReadAction(ListOfActions listOfActions, Action.TypeOfAction typeOfAction, ProgressData.TypeOfUIState uiActionState, DeviceBase device, string filePath, MemoryType memoryType)
		{
			AddressRange addressRange = device.GetAddressRange(memoryType);
			uint weight = addressRange.Count * device.GetNativeWordSize(memoryType);
			Action action = new Action(typeOfAction, uiActionState, weight);
			action.m_memoryBlocks = new ListOfMemoryBlocks();
			action.m_memoryBlocks.Add(new MemoryBlock(addressRange));
			action.m_filePath = filePath;
			listOfActions.Add(action);

			return true;
		}

		/// <summary>
		/// Same as the path-based read, but stores the given hex writer on the action instead of a
		/// path, so the action's Dispose closes that writer.
		/// </summary>
		protected bool SubmitReadAction(ListOfActions listOfActions, Action.TypeOfAction typeOfAction, ProgressData.TypeOfUIState uiActionState, DeviceBase device, IntelHexWriter hexFileWriter, MemoryType memoryType)
		{
			AddressRange addressRange = device.GetAddressRange(memoryType);
			uint weight = addressRange.Count * device.GetNativeWordSize(memoryType);
			Action action = new Action(typeOfAction, uiActionState, weight);
			action.m_memoryBlocks = new ListOfMemoryBlocks();
			action.m_memoryBlocks.Add(new MemoryBlock(addressRange));
			action.m_hexFileWriter = hexFileWriter;
			listOfActions.Add(action);

			return true;
		}

		/// <summary>
		/// Runs the actions in list order and returns false at the first one that fails; later
		/// actions, including any final marker action, are then skipped.
		/// </summary>
		protected bool DoActions(ListOfActions listOfActions)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				m_Progress_CurrentAction = 0;
				m_Progress_WeightOfActionsAlreadyDone = 0;
				// Counters are reset here, so the percent always restarts at 0 for each list.
				m_Progress_TotalWeightOfAllActions = listOfActions.TotalWeight;
				bool actionResult = true;
				foreach (Action action in listOfActions)
				{
					m_currentAction = action;
					lock (FormInterface)
					{
						// The action's UI state is shown before it starts; a weight-0 None action
						// placed last therefore works as a final status that only appears when all
						// earlier actions succeeded.
						FormInterface.Progress.State = action.m_uiState;
					}
					actionResult = DoAction(action);
					if (!actionResult)
					{
						break;
					}
					// On success the partial byte count is replaced by the full weight, so an
					// action that reported fewer bytes than its weight still counts completely.
					m_Progress_CurrentAction = 0;
					m_Progress_WeightOfActionsAlreadyDone += action.m_weight;
					UpdateProgress();
				}
				// Cleared so late progress events after the list ends are ignored.
				m_currentAction = null;
				return actionResult;
			}
		}

		/// <summary>
		/// Dispatches one action to its handler and traces how long it took in seconds.
		/// </summary>
		protected bool DoAction(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				m_diagnosticRealTimeStopwatch = Stopwatch.StartNew();
				bool actionResult = false;
				switch (action.m_actionType)
				{
					case Action.TypeOfAction.None:
						actionResult = true;
						break;
					case Action.TypeOfAction.Write_Flash:
						actionResult = DoAction_Write_Flash(action);
						break;
					case Action.TypeOfAction.Write_ExtEE:
						actionResult = DoAction_Write_ExtEE(action);
						break;
					case Action.TypeOfAction.Write_IntEE:
						actionResult = DoAction_Write_IntEE(action);
						break;
					case Action.TypeOfAction.Write_Signature:
						actionResult = DoAction_Write_Signature(action);
						break;
					case Action.TypeOfAction.Write_Fuses:
						actionResult = DoAction_Write_Fuses(action);
						break;
					case Action.TypeOfAction.Locking:
						actionResult = DoAction_Lock(action);
						break;
					case Action.TypeOfAction.Read_Flash:
						actionResult = DoAction_Read_Flash(action);
						break;
					case Action.TypeOfAction.Read_ExtEE:
						actionResult = DoAction_Read_ExtEE(action);
						break;
					case Action.TypeOfAction.Read_IntEE:
						actionResult = DoAction_Read_IntEE(action);
						break;
					case Action.TypeOfAction.Read_Signature:
						actionResult = DoAction_Read_Signature(action);
						break;
					case Action.TypeOfAction.Read_Fuses:
						actionResult = DoAction_Read_Fuses(action);
						break;
					case Action.TypeOfAction.Save_HexFile:
						actionResult = DoAction_Save_HexFile(action);
						break;
					// Not caught by the retry loops; the exception leaves DoActions and the
					// operation.
					default:
						throw new Exception(String.Format("Action ({0}) is not implemented.",
							action.m_actionType));
				}
				m_diagnosticRealTimeStopwatch.Stop();
				tracer.Verbose("{0} execution time = {1} secs.", action.m_uiState,
					m_diagnosticRealTimeStopwatch.Elapsed.TotalMilliseconds / 1000);

				return actionResult;
			}
		}

		/// <summary>
		/// Checks the EEPROM signature, writes the blocks and, when asked, reads them back for
		/// comparison; there is no erase step for the external EEPROM.
		/// </summary>
		private bool DoAction_Write_ExtEE(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfExtEE == null)
				{
					tracer.Error("There is no ExtEE device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfExtEE);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				// Short-circuit order matters: no write is attempted on a card whose signature
				// check failed or was cancelled.
				if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
					WriteMemory(transportControl, deviceAlgorithms, MemoryType.Eeprom, action.m_memoryBlocks))
				{
					if (action.m_verifyData)
					{
						lock (FormInterface)
						{
							FormInterface.Progress.State = ProgressData.TypeOfUIState.Running_VerifingExtEE;
						}

						// Passing null makes ReadMemory clone the written blocks as the read
						// targets and then compare them against the written data.
						ListOfMemoryBlocks verificationMemoryBlocks = null;
						if (ReadMemory(transportControl, deviceAlgorithms, MemoryType.Eeprom, ref verificationMemoryBlocks, action.m_memoryBlocks))
						{
							result = true;
						}
					}
					else
					{
						result = true;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Same sequence as the ExtEE write but on the CPU's internal EEPROM, with an optional full
		/// erase first.
		/// </summary>
		private bool DoAction_Write_IntEE(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				// With m_eraseCpu false the erase is skipped entirely; with it set, a failed or
				// cancelled erase stops the action before any write.
				if (!action.m_eraseCpu ||
					FullEraseCPU(transportControl, deviceAlgorithms))
				{
					if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
						WriteMemory(transportControl, deviceAlgorithms, MemoryType.Eeprom, action.m_memoryBlocks))
					{
						if (action.m_verifyData)
						{
							lock (FormInterface)
							{
								FormInterface.Progress.State = ProgressData.TypeOfUIState.Running_VerifingIntEE;
							}

							ListOfMemoryBlocks verificationMemoryBlocks = null;
							if (ReadMemory(transportControl, deviceAlgorithms, MemoryType.Eeprom, ref verificationMemoryBlocks, action.m_memoryBlocks))
							{
								result = true;
							}
						}
						else
						{
							result = true;
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Erase if asked, check signature, write flash, then optionally read back and compare; the
		/// result is true only if every enabled step succeeded.
		/// </summary>
		private bool DoAction_Write_Flash(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				if (!action.m_eraseCpu ||
					FullEraseCPU(transportControl, deviceAlgorithms))
				{
					if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
						WriteMemory(transportControl, deviceAlgorithms, MemoryType.Flash, action.m_memoryBlocks))
					{
						if (action.m_verifyData)
						{
							lock (FormInterface)
							{
								FormInterface.Progress.State = ProgressData.TypeOfUIState.Running_VerifingFlash;
							}

							ListOfMemoryBlocks verificationMemoryBlocks = null;
							if (ReadMemory(transportControl, deviceAlgorithms, MemoryType.Flash, ref verificationMemoryBlocks, action.m_memoryBlocks))
							{
								result = true;
							}
						}
						else
						{
							result = true;
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Writes the Signature memory of the CPU using the same erase, check, write and verify
		/// sequence as flash.
		/// </summary>
		private bool DoAction_Write_Signature(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				if (!action.m_eraseCpu ||
					FullEraseCPU(transportControl, deviceAlgorithms))
				{
					if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
						WriteMemory(transportControl, deviceAlgorithms, MemoryType.Signature, action.m_memoryBlocks))
					{
						if (action.m_verifyData)
						{
							lock (FormInterface)
							{
								FormInterface.Progress.State = ProgressData.TypeOfUIState.Running_VerifingFlash;
							}

							ListOfMemoryBlocks verificationMemoryBlocks = null;
							if (ReadMemory(transportControl, deviceAlgorithms, MemoryType.Signature, ref verificationMemoryBlocks, action.m_memoryBlocks))
							{
								result = true;
							}
						}
						else
						{
							result = true;
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Fuse writes are never verified; m_verifyData is ignored here.
		/// </summary>
		private bool DoAction_Write_Fuses(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				if (!action.m_eraseCpu ||
					FullEraseCPU(transportControl, deviceAlgorithms))
				{
					if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
						WriteMemory(transportControl, deviceAlgorithms, MemoryType.FuseBits, action.m_memoryBlocks))
					{
						result = true;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Checks the signature, then locks the CPU through FullLock, which is also retried on
		/// failure; no erase or memory write is involved.
		/// </summary>
		private bool DoAction_Lock(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
					LockCPU(transportControl, deviceAlgorithms))
				{
					result = true;
				}

				return result;
			}
		}

		/// <summary>
		/// Reads the whole flash range into the action's block, then saves it as hex or binary
		/// depending on the file extension.
		/// </summary>
		private bool DoAction_Read_Flash(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				// ReadMemory gets null as its verification list, so no comparison is made and the
				// data read is taken as-is.
				if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
					ReadMemory(transportControl, deviceAlgorithms, MemoryType.Flash, ref action.m_memoryBlocks, null) &&
					WriteFile(action, DeviceOfCPU, MemoryType.Flash))
				{
					result = true;
				}

				return result;
			}
		}

		private bool DoAction_Read_IntEE(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
					ReadMemory(transportControl, deviceAlgorithms, MemoryType.Eeprom, ref action.m_memoryBlocks, null) &&
					WriteFile(action, DeviceOfCPU, MemoryType.Eeprom))
				{
					result = true;
				}

				return result;
			}
		}

		private bool DoAction_Read_Signature(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
					ReadMemory(transportControl, deviceAlgorithms, MemoryType.Signature, ref action.m_memoryBlocks, null) &&
					WriteFile(action, DeviceOfCPU, MemoryType.Signature))
				{
					result = true;
				}

				return result;
			}
		}

		private bool DoAction_Read_Fuses(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfCPU == null)
				{
					tracer.Error("There is no CPU device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfCPU);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
					ReadMemory(transportControl, deviceAlgorithms, MemoryType.FuseBits, ref action.m_memoryBlocks, null) &&
					WriteFile(action, DeviceOfCPU, MemoryType.FuseBits))
				{
					result = true;
				}

				return result;
			}
		}

		/// <summary>
		/// Uses the external EEPROM device for both the read and the file layout, so word size and
		/// addresses come from the EEPROM, not the CPU.
		/// </summary>
		private bool DoAction_Read_ExtEE(Action action)
		{
			using (SscContextTracer tracer = new SscContextTracer(Program.Tracer))
			{
				if (DeviceOfExtEE == null)
				{
					tracer.Error("There is no ExtEE device.");
					return false;
				}
				DeviceAlgorithms deviceAlgorithms = DeviceAlgorithms.Create(DeviceOfExtEE);
				IControl transportControl = TransportAccess.TransportState.IControl;
				bool result = false;

				if (CheckDeviceSignature(transportControl, deviceAlgorithms) &&
					ReadMemory(transportControl, deviceAlgorithms, MemoryType.Eeprom, ref action.m_memoryBlocks, null) &&
					WriteFile(action, DeviceOfExtEE, MemoryType.Eeprom))
				{
					result = true;
				}

				return result;
			}
		}

		/// <summary>
		/// Finishes a hex file assembled by earlier read actions: writes the end-of-file record,
		/// flushes and closes the shared writer.
		/// </summary>
		private bool DoAction_Save_HexFile(Action action)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					try
					{
						// If a retry follows a failure after this line, the end-of-file record can
						// be written a second time.
						action.m_hexFileWriter.WriteRecord(new IntelHexRecord(IntelHexRecord.TypeOfRecord.EndOfFile, 0, null));
						action.m_hexFileWriter.Flush();
						action.m_hexFileWriter.Close();
						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Turns an exception into a message and asks Retry or Cancel; returns true only for Retry,
		/// which each retry loop uses to decide whether to try again.
		/// </summary>
		protected bool ShowErrorMessage(Exception ex)
		{
			String text = "";
			if (ex is ControlErrorException)
			{
				ControlErrorException ctrlError = ex as ControlErrorException;
				switch (ctrlError.Error)
				{
					case ControlErrorException.ErrorCode.BadDevice:
						text = Resources.text_CardOperation_BadDevice;
						break;
					default:
						text = String.Format(Resources.text_CardOperation_FirmwareError,
							ctrlError.Error);
						break;
				}
			}
			else if (ex is ControlException)
			{
				ControlException ctrlException = ex as ControlException;
				switch (ctrlException.Reason)
				{
					// A cancel raised through IControl_CancelEvent returns false with no dialog,
					// so every retry loop ends quietly on cancel.
					case ControlException.ReasonType.Canceled:
						return false;
					case ControlException.ReasonType.NoResponse:
						text = Resources.text_CardOperation_NoResponse;
						break;
					default:
						text = String.Format(Resources.text_CardOperation_CommErrorWithFirmware,
							ctrlException.Reason);
						break;
				}
			}
			else
			{
				text = ex.Message;
			}

			// All three message kinds end up in the same failure text template with Retry and
			// Cancel buttons.
			DialogResult answer = FormInterface.ShowMessage(
				String.Format(Resources.text_CardOperation_MsgFailure, text),
				Program.ProductName, MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand);
			return (answer == DialogResult.Retry);
		}

		protected DialogResult ShowWarningMessage(string text, MessageBoxButtons buttons)
		{
			return FormInterface.ShowMessage(text, Program.ProductName,
				buttons, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Asks before a full CPU erase; any answer other than OK also calls Cancel, so the rest of
		/// the operation stops, not just the erase.
		/// </summary>
		protected DialogResult AskPermissionToEraseCpu()
		{
			PauseStopwatches();
			DialogResult answer = FormInterface.ShowMessage(
				Resources.text_CardOperation_CpuEraseWarn,
				Program.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
			ResumeStopwatches();

			// If they cancel out then cancel rest of the operations.
			if (answer != DialogResult.OK)
			{
				Cancel();
			}

			return answer;
		}

		/// <summary>
		/// Chooses the loader: signed XML for the ExtEE loader, Intel hex for a ".hex" extension in
		/// any letter case, and raw binary for anything else.
		/// </summary>
		protected virtual bool ReadFile(string filePath, bool isSignedXml, 
			DeviceBase device, MemoryType memoryType, ref ListOfMemoryBlocks memoryBlocks)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				if (isSignedXml)
				{
					return ReadIntelHexFile(filePath, true, device, memoryType, ref memoryBlocks);
				}
				else
				{
					if (String.Compare(Path.GetExtension(filePath), ".hex", true) == 0)
					{
						return ReadIntelHexFile(filePath, false, device, memoryType, ref memoryBlocks);
					}
					else
					{
						return ReadBinaryFile(filePath, device, memoryType, ref memoryBlocks);
					}
				}
			}
		}

		/// <summary>
		/// Parses an Intel hex stream into memory blocks in word addresses, collecting only blocks
		/// that lie in the device range and do not overlap earlier ones; the whole read is retried
		/// when the user asks.
		/// </summary>
		protected bool ReadIntelHexFile(string filePath, bool isSignedXml,
			DeviceBase device, MemoryType memoryType, ref ListOfMemoryBlocks memoryBlocks)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					try
					{
						// Both sources are read through one stream so the parsing below does not
						// depend on whether the hex came from a signed package.
						Stream stream = null;
						if (isSignedXml)
						{
							IFirmware firmware = FirmwareUpdate.CreateFromXmlFile(filePath);
							stream = firmware.GetStream();
						}
						else
						{
							stream = File.OpenRead(filePath);
						}
						bool sawBlockOutsideAddressRange = false;
						bool sawBlockOverlap = false;
						// A fresh list on every attempt, so a retry does not keep blocks from the
						// failed attempt.
						memoryBlocks = new ListOfMemoryBlocks();

						using (stream)
						{
							// Find out where memory is allowed to go.
							AddressRange memoryRange = device.GetAddressRange(memoryType);

							// Find out how many bytes in a word in this memory type.
							uint wordSize = device.GetNativeWordSize(memoryType);

							// We will end when we hit a line that has type Eof.
							bool sawEndOfFileRecord = false;

							// Most of the records will be just data, but some later device
							// types use this address to increase address beyond 16 bits.
							uint extendedAddress = 0;

							// Reading continues until an end-of-file record; other record types
							// such as start addresses fall through the switch and are ignored.
							IntelHexReader reader = new IntelHexReader(stream);
							while (!sawEndOfFileRecord)
							{
								IntelHexRecord record = reader.ReadRecord();

								switch (record.RecordType)
								{
									case IntelHexRecord.TypeOfRecord.DataRecord:
									{
										// Get the record's bytes.
										byte[] dataBytes = record.GetData();

										// Remember this memory chunk.
										MemoryBlock memBlock = new MemoryBlock((extendedAddress + record.Address) / wordSize,
												(uint)dataBytes.Length / wordSize);
										// Addresses are converted from bytes to words. Example:
										// after an extended linear record of 1, a data record at
										// 0x0010 with 16 bytes on a 2-byte word device gives block
										// address (0x10000 + 0x10) / 2 = 0x8008 with a count of 8
										// words.
										memBlock.AttachBuffer(dataBytes);

										// Is this location valid for this device?
										if (!memoryRange.DoesContain(memBlock.Address))
										{
											// Bad blocks are flagged and dropped, not fatal; the
											// user decides after the whole file is parsed.
											sawBlockOutsideAddressRange = true;
										}
										// Did we already see this chunk?
										else if (memoryBlocks.DoesOverlap(memBlock))
										{
											sawBlockOverlap = true;
										}
										else
										{
											// Good chuck, then copy to our list of data.
											memoryBlocks.Add(memBlock);
										}
									}
										break;
									case IntelHexRecord.TypeOfRecord.ExtendedSegmentAddress:
										// A segment record's value is shifted by 4, giving a
										// paragraph base; e.g. 0x1000 becomes byte base 0x10000.
										extendedAddress = record.ExtendedAddress << 4;
										break;
									case IntelHexRecord.TypeOfRecord.ExtendedLinearAddress:
										// A linear record gives the upper 16 bits of the byte
										// address; e.g. 0x0002 becomes 0x20000.
										extendedAddress = record.ExtendedAddress << 16;
										break;
									case IntelHexRecord.TypeOfRecord.EndOfFile:
										sawEndOfFileRecord = true;
										break;
								}
							}
						}

						// When the config allows skipping invalid blocks, no question is asked and
						// the valid blocks are used.
						if (sawBlockOutsideAddressRange || sawBlockOverlap)
						{
							if (!Program.Config.Programming_SkipInvalidBlocks)
							{
								DialogResult answer = ShowWarningMessage(
									String.Format(Resources.text_ConfirmSkipInvalidBlocks,
											PathUtilz.ShortenPathname(filePath, 80)),
										MessageBoxButtons.AbortRetryIgnore);
								// Ignore keeps the valid blocks and succeeds; Retry parses the
								// file again; Abort ends the loop with false.
								if (answer != DialogResult.Ignore)
								{
									result = false;
									retry = (answer == DialogResult.Retry);
									// Jumps to the loop test, which re-parses on Retry and leaves
									// on Abort.
									continue;
								}
							}
						}

						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Loads a raw binary file as one block starting at the beginning of the device range, cut
		/// at the device size.
		/// </summary>
		protected bool ReadBinaryFile(string filePath,
			DeviceBase device, MemoryType memoryType, ref ListOfMemoryBlocks memoryBlocks)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					try
					{
						AddressRange addressRange = device.GetAddressRange(memoryType);
						// Upper bound in bytes for the memory type, e.g. 1024 words of 2 bytes
						// allow 2048 bytes.
						uint maxLength = addressRange.Count * device.GetNativeWordSize(memoryType);
						byte[] memoryBuffer;
						uint amountToRead;
						using (FileStream stream = File.OpenRead(filePath))
						{
							// Example: a 3000-byte file against a 2048-byte limit reads only 2048
							// bytes; a 500-byte file reads all 500.
							amountToRead = Math.Min(maxLength, (uint)stream.Length);
							memoryBuffer = new byte[amountToRead];
							stream.Read(memoryBuffer, 0, (int)amountToRead);
						}
						// The range keeps its start and shrinks its word count to what was read,
						// e.g. 2048 bytes / 2 = 1024 words.
						addressRange.Count = amountToRead / device.GetNativeWordSize(memoryType);

						MemoryBlock memBlock = new MemoryBlock(addressRange);
						memBlock.AttachBuffer(memoryBuffer);

						memoryBlocks = new ListOfMemoryBlocks();
						memoryBlocks.Add(memBlock);
						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Output format follows the extension of the action's file path, case-insensitive, the
		/// same rule ReadFile uses on input.
		/// </summary>
		protected virtual bool WriteFile(Action action, DeviceBase device, MemoryType memoryType)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				if (String.Compare(Path.GetExtension(action.m_filePath), ".hex", true) == 0)
				{
					return WriteIntelHexFile(action.m_filePath, device, memoryType, action.m_memoryBlocks);
				}
				else
				{
					return WriteBinaryFile(action.m_filePath, device, memoryType, action.m_memoryBlocks);
				}
			}
		}

		/// <summary>
		/// Writes blocks as Intel hex with byte addresses: an extended linear address record
		/// whenever the upper 16 bits change, then data records of at most MaxDataLength bytes,
		/// then the end-of-file record.
		/// </summary>
		protected bool WriteIntelHexFile(string filePath,
			DeviceBase device, MemoryType memoryType, ListOfMemoryBlocks memoryBlocks)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					try
					{
						using (FileStream stream = File.Open(filePath,
							FileMode.Create, FileAccess.Write, FileShare.None))
						{
							IntelHexWriter writer = new IntelHexWriter(stream);
							// Starts at a value no real address shift can give, so the first data
							// record always gets an extended address record before it.
							uint lastExtendedAddressHigh = uint.MaxValue;
							uint wordSize = device.GetNativeWordSize(memoryType);
							foreach (MemoryBlock memoryBlock in memoryBlocks)
							{
								byte[] dataBytes = memoryBlock.GetBuffer();
								if ((memoryBlock.Address.Count > 0) &&
									(dataBytes != null))
								{
									uint recordCount = 0;
									uint baseAddress = memoryBlock.Address.Begin * wordSize;
									// Word addresses are turned back into byte addresses; e.g.
									// block start 0x8008 on a 2-byte device gives base 0x10010.
									for (uint offset = 0; offset < (uint)dataBytes.Length; offset += recordCount)
									{
										// For each 64K of data, we need to send an extended address.
										if (lastExtendedAddressHigh != ((baseAddress + offset) >> 16))
										{
											lastExtendedAddressHigh = ((baseAddress + offset) >> 16);
											byte[] extendedAddressBytes = new byte[2];
											// The upper address half is stored big-endian; e.g.
											// 0x0001 gives the bytes 0x00, 0x01.
											extendedAddressBytes[0] = (byte)(lastExtendedAddressHigh >> 8);
											extendedAddressBytes[1] = (byte)(lastExtendedAddressHigh & 0xFF);
											IntelHexRecord extendedAddressRecord = new IntelHexRecord(
												IntelHexRecord.TypeOfRecord.ExtendedLinearAddress,
												0, extendedAddressBytes);
											writer.WriteRecord(extendedAddressRecord);
										}

										// Write at most the maximum record length of data.
										recordCount = Math.Min((uint)dataBytes.Length - offset,
											IntelHexRecord.MaxDataLength);

										// Start address is truncated to 16 bits since that is what the
										// last ELA was for.
										IntelHexRecord dataRecord = new IntelHexRecord(IntelHexRecord.TypeOfRecord.DataRecord,
											((baseAddress + offset) & 0xFFFF), dataBytes, offset, recordCount);
										writer.WriteRecord(dataRecord);
									}
								}
							}

							// Written even when no block had data, so an empty read still produces
							// a valid hex file.
							writer.WriteRecord(new IntelHexRecord(IntelHexRecord.TypeOfRecord.EndOfFile, 0, null));
							writer.Flush();
						}
						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Writes each block at its byte offset in the file, so the file mirrors the device layout
		/// rather than the order of the blocks.
		/// </summary>
		protected bool WriteBinaryFile(string filePath,
			DeviceBase device, MemoryType memoryType, ListOfMemoryBlocks memoryBlocks)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					try
					{
						uint wordSize = device.GetNativeWordSize(memoryType);

						using (FileStream stream = File.Open(filePath,
							FileMode.Create, FileAccess.Write, FileShare.None))
						{
							foreach (MemoryBlock memoryBlock in memoryBlocks)
							{
								byte[] dataBytes = memoryBlock.GetBuffer();
								if ((memoryBlock.Address.Count > 0) &&
									(dataBytes != null))
								{
									// Example: a block at word address 0x100 on a 2-byte device is
									// written starting at file offset 0x200.
									stream.Seek(memoryBlock.Address.Begin * wordSize, SeekOrigin.Begin);
									stream.Write(dataBytes, 0, dataBytes.Length);
								}
							}
						}
						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
					}
				}

				return result;
			}
		}

		#region Transport Controls

		/// <summary>
		/// Reads the Signature memory and compares it with the expected value for AVR CPUs and card
		/// EEPROMs; a mismatch is reported as an incorrect card and can be retried.
		/// </summary>
		protected bool CheckDeviceSignature(IControl transportControl,
			DeviceAlgorithms deviceAlgorithms)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					try
					{
						if (deviceAlgorithms.Device is AVRDeviceBase)
						{
							AVRDeviceBase avrDevice = deviceAlgorithms.Device as AVRDeviceBase;
							ListOfMemoryBlocks memoryBlocks = new ListOfMemoryBlocks();
							memoryBlocks.Add(new MemoryBlock(avrDevice.GetAddressRange(MemoryType.Signature)));
							deviceAlgorithms.Read(transportControl, MemoryType.Signature, memoryBlocks);
							if (!avrDevice.CheckSignature(memoryBlocks[0].GetBuffer()))
							{
								throw new Exception(Resources.text_CardOperation_IncorrectCard);
							}
						}
						else if (deviceAlgorithms.Device is DeviceCardsExtEE_Base)
						{
							DeviceCardsExtEE_Base cardsExtEEDevice = deviceAlgorithms.Device as DeviceCardsExtEE_Base;
							ListOfMemoryBlocks memoryBlocks = new ListOfMemoryBlocks();
							memoryBlocks.Add(new MemoryBlock(cardsExtEEDevice.GetAddressRange(MemoryType.Signature)));
							deviceAlgorithms.Read(transportControl, MemoryType.Signature, memoryBlocks);
							if (!cardsExtEEDevice.CheckSignature(memoryBlocks[0].GetBuffer()))
							{
								throw new Exception(Resources.text_CardOperation_IncorrectCard);
							}
						}

						// Device kinds that match neither branch, such as the PIC devices, pass
						// the check without any read.
						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Erases the whole CPU through the device algorithms, asking to retry on any failure.
		/// </summary>
		protected bool FullEraseCPU(IControl transportControl,
			DeviceAlgorithms deviceAlgorithms)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					try
					{
						deviceAlgorithms.FullErase(transportControl);
						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Writes the blocks for one memory type; a null list counts as success with nothing sent.
		/// </summary>
		protected bool WriteMemory(IControl transportControl,
			DeviceAlgorithms deviceAlgorithms, MemoryType memoryType, ListOfMemoryBlocks memoryBlocks)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					// Saved before each attempt so a retried write does not add the failed
					// attempt's bytes to the progress a second time.
					uint oldProgressValue = m_Progress_CurrentAction;
					try
					{
						if (memoryBlocks != null)
						{
							deviceAlgorithms.Write(transportControl, memoryType, memoryBlocks);
						}

						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
						if (retry)
						{
							m_Progress_CurrentAction = oldProgressValue;
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Reads into memoryBlocks and, when a verification list is given, requires the read data
		/// to equal it; a mismatch throws and offers a retry like any transport error.
		/// </summary>
		protected bool ReadMemory(IControl transportControl,
			DeviceAlgorithms deviceAlgorithms, MemoryType memoryType, ref ListOfMemoryBlocks memoryBlocks,
			ListOfMemoryBlocks verificationMemoryBlocks)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					uint oldProgressValue = m_Progress_CurrentAction;
					try
					{
						// With no targets given, the verification blocks are cloned as read
						// targets, which is how the write actions' read-back gets the same
						// addresses they wrote.
						if ((memoryBlocks == null) && (verificationMemoryBlocks != null))
						{
							memoryBlocks = verificationMemoryBlocks.Clone(false);
						}

						if (memoryBlocks != null)
						{
							deviceAlgorithms.Read(transportControl, memoryType, memoryBlocks);

							if ((verificationMemoryBlocks != null) &&
								(memoryBlocks.Compare(verificationMemoryBlocks, true) != 0))
							{
								throw new Exception(Resources.text_CardOperation_VerificationFailure);
							}
						}
						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
						if (retry)
						{
							m_Progress_CurrentAction = oldProgressValue;
						}
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Locks the CPU, with the same retry and progress rollback as the memory helpers.
		/// </summary>
		protected bool LockCPU(IControl transportControl,
			DeviceAlgorithms deviceAlgorithms)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				bool retry = true;
				while (!result && retry)
				{
					uint oldProgressValue = m_Progress_CurrentAction;
					try
					{
						deviceAlgorithms.FullLock(transportControl);
						result = true;
					}
					catch (Exception ex)
					{
						retry = ShowErrorMessage(ex);
						if (retry)
						{
							m_Progress_CurrentAction = oldProgressValue;
						}
					}
				}

				return result;
			}
		}

		#endregion
		/// <summary>
		/// Asks for a target path only for enabled reads whose path is empty; returns false when
		/// the user closes a file dialog without choosing, so the caller can stop before reading.
		/// </summary>
		protected virtual bool ReadCard_CheckFilePaths()
		{
			if (FormInterface.Specification.ReadFlash &&
				(FormInterface.Specification.ReadFilePath_Flash.Length == 0))
			{
				string strFilter = Resources.text_FileDialog_Filter_CardsFlashPIC;
				// The PIC filter is the default for any family other than AVR, and for a card with
				// no CPU device.
				switch (DeviceOfCPU?.DeviceType.Family)
				{
					case ProgramDevice.DeviceFamily.AVR:
						strFilter = Resources.text_FileDialog_Filter_CardsFlashAVR;
						break;
					case ProgramDevice.DeviceFamily.PIC:
						strFilter = Resources.text_FileDialog_Filter_CardsFlashPIC;
						break;
				}
				string filePath = FormInterface.ShowFileDialog(false,
					Resources.text_OpenFileDialog_TitleFlash, strFilter,
					FormInterface.Specification.ReadFilePath_Flash);
				if (filePath == null)
				{
					return false;
				}
				FormInterface.Specification.ReadFilePath_Flash = filePath;
			}
			if (FormInterface.Specification.ReadExtEE &&
				(FormInterface.Specification.ReadFilePath_ExtEE.Length == 0))
			{
				string filePath = FormInterface.ShowFileDialog(false,
					Resources.text_OpenFileDialog_TitleExtEE,
					Resources.text_FileDialog_Filter_CardsEE,
					FormInterface.Specification.ReadFilePath_ExtEE);
				if (filePath == null)
				{
					return false;
				}
				FormInterface.Specification.ReadFilePath_ExtEE = filePath;
			}

			return true;
		}

		/// <summary>
		/// Queues a lock action worth one unit and a weight-0 marker whose state reports success,
		/// then runs them; since lock progress events are ignored, the bar goes from 0 to 100 when
		/// the lock finishes.
		/// </summary>
		private void LockCard()
		{
			using (new SscContextTracer(Program.Tracer))
			{
				bool result = false;
				using (ListOfActions listOfActions = new ListOfActions())
				{
					listOfActions.Add(new Action(Action.TypeOfAction.Locking, ProgressData.TypeOfUIState.Running_Locking, 1));
					listOfActions.Add(new Action(
						Action.TypeOfAction.None,
						ProgressData.TypeOfUIState.Stopped_LockOK, 0));

					result = DoActions(listOfActions);
				}

				// On failure the final state depends on whether the user cancelled, so a cancel is
				// not reported as a failed lock.
				if (!result)
				{
					lock (FormInterface)
					{
						FormInterface.Progress.State = 
							(IsCanceled() ?
								ProgressData.TypeOfUIState.Stopped_Canceled :
								ProgressData.TypeOfUIState.Stopped_LockFailed);
					}
				}
			}
		}
	}
}
