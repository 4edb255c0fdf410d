/*
 * Holds the progress of one card operation: its kind, its UI state, its percent and its elapsed
 * time. Each of the four setters raises Change only when the new value differs from the stored
 * one. StateText turns the state into display text from resources. IsOperationInProgress relies on
 * the numeric order of the state enum to decide whether an operation is actively running.
 */
using System;

namespace TiProgApp.ModeForms.Cards
{
	public class ProgressData
	{
		/// <summary>
		/// Change event
		/// </summary>
		public event EventHandler Change;

		/// <summary>
		/// Operation type
		/// </summary>
		public enum TypeOfOperation
		{
			None,		// = 0
			WriteCard,	// = 1
			LockCard,	// = 2
			ReadCard,	// = 3
		};

		/// <summary>
		/// State type, for witch is UI updated
		/// </summary>
		public enum TypeOfUIState
		{
			/// <summary>
			/// The order of these members matters. IsOperationInProgress treats every value
			/// strictly between Running and Stopped as active, so any new running state must be
			/// added inside that range.
			/// </summary>
			None,		// = 0
			Idle,		// = 1
			Running,	// = 2
			Running_Writing_Flash_LoaderOfExtEE,	// = 3
			Running_Writing_Flash_User,				// = 4
			Running_Writing_ExtEE,					// = 5
			Running_Writing_IntEE,					// = 6
			Running_Reading_Flash,					// = 7
			Running_Reading_ExtEE,					// = 8
			Running_Reading_IntEE,					// = 9
			Running_VerifingFlash,					// = 10
			Running_VerifingIntEE,					// = 11
			Running_VerifingExtEE,					// = 12
			Running_Locking,						// = 13
			Stopped,			// = 14
			Stopped_WriteOK,	// = 15
			Stopped_WriteFailed,// = 16
			Stopped_LockOK,		// = 17
			Stopped_LockFailed,	// = 18
			Stopped_ReadOK,		// = 19
			Stopped_ReadFailed,	// = 20
			Stopped_Canceled,	// = 21
		};

		/// <summary>
		/// Data members
		/// </summary>
		private TypeOfOperation m_operation;
		/// <summary>
		/// A new instance starts in Idle, while the operation stays at None, the percent at 0 and
		/// the time at zero.
		/// </summary>
		private TypeOfUIState m_state = TypeOfUIState.Idle;
		private UInt32 m_percent;
		private TimeSpan m_time;

		public TypeOfOperation Operation
		{
			get { return m_operation; }
			set
			{
				// Assigning the same value again raises no event, so repeated updates with an
				// unchanged value cause no extra UI refresh. Every setter below follows this
				// pattern.
				if (m_operation != value)
				{
					m_operation = value;
					OnDataChange();
				}
			}
		}

		public TypeOfUIState State
		{
			get { return m_state; }
			set
			{
				if (m_state != value)
				{
					m_state = value;
					OnDataChange();
				}
			}
		}

		/// <summary>
		/// State as text
		/// </summary>
		public string StateText
		{
			get
			{
				// None, Running and Stopped have no text of their own: Running breaks out of the
				// switch and the other two have no case, so all three end at the "unknown"
				// fallback.
				switch (State)
				{
					case TypeOfUIState.Idle:
						{
							return Resources.text_ProgressState_Idle;
						}

					case TypeOfUIState.Running:
						{
							break;
						}

					// Both flash-writing states, the one for the external EEPROM loader and the
					// one for the user flash, show the same text.
					case TypeOfUIState.Running_Writing_Flash_LoaderOfExtEE:
					case TypeOfUIState.Running_Writing_Flash_User:
						{
							return Resources.text_ProgressState_WritingFlash;
						}

					case TypeOfUIState.Running_Writing_ExtEE:
						{
							return Resources.text_ProgressState_WritingExtEE;
						}

					case TypeOfUIState.Running_Writing_IntEE:
						{
							return Resources.text_ProgressState_WritingIntEE;
						}

					case TypeOfUIState.Running_Reading_Flash:
						{
							return Resources.text_ProgressState_ReadingFlash;
						}

					case TypeOfUIState.Running_Reading_ExtEE:
						{
							return Resources.text_ProgressState_ReadingExtEE;
						}

					case TypeOfUIState.Running_Reading_IntEE:
						{
							return Resources.text_ProgressState_ReadingIntEE;
						}

					case TypeOfUIState.Running_Locking:
						{
							return Resources.text_ProgressState_Locking;
						}

					case TypeOfUIState.Running_VerifingFlash:
						{
							return Resources.text_ProgressState_VerifyingFlash;
						}

					case TypeOfUIState.Running_VerifingIntEE:
						{
							return Resources.text_ProgressState_VerifyingIntEE;
						}

					case TypeOfUIState.Running_VerifingExtEE:
						{
							return Resources.text_ProgressState_VerifyingExtEE;
						}

					case TypeOfUIState.Stopped_WriteOK:
						{
							return Resources.text_ProgressState_WriteOK;
						}

					case TypeOfUIState.Stopped_WriteFailed:
						{
							return Resources.text_ProgressState_WriteFailed;
						}

					case TypeOfUIState.Stopped_LockOK:
						{
							return Resources.text_ProgressState_LockOK;
						}

					case TypeOfUIState.Stopped_LockFailed:
						{
							return Resources.text_ProgressState_LockFailed;
						}

					case TypeOfUIState.Stopped_ReadOK:
						{
							return Resources.text_ProgressState_ReadOK;
						}

					case TypeOfUIState.Stopped_ReadFailed:
						{
							return Resources.text_ProgressState_ReadFailed;
						}

					case TypeOfUIState.Stopped_Canceled:
						{
							return Resources.text_ProgressState_Canceled;
						}
				}

				//
				// Default state
				//
				return "unknown";
			}
		}

		/// <summary>
		/// Complete progress percent of current operation
		/// </summary>
		public UInt32 Percent
		{
			get { return m_percent; }
			set
			{
				if (m_percent != value)
				{
					m_percent = value;
					OnDataChange();
				}
			}
		}

		/// <summary>
		/// Complete progress time of current operation
		/// </summary>
		public TimeSpan Time
		{
			get { return m_time; }
			set
			{
				if (m_time != value)
				{
					m_time = value;
					OnDataChange();
				}
			}
		}

		/// <summary>
		/// The result is true only when the given operation equals Operation and State lies
		/// strictly between Running (2) and Stopped (14). For example, WriteCard with State
		/// Running_Writing_ExtEE (5) gives true. The plain Running (2), Idle (1) or Stopped_WriteOK
		/// (15) give false, as does any other operation.
		/// </summary>
		public bool IsOperationInProgress(TypeOfOperation operation)
		{
			//
			// Compare operation types
			//
			if (operation != Operation)
				return false;

			//
			// For operation type, check if operation in running
			//
			return State > TypeOfUIState.Running && State < TypeOfUIState.Stopped;
		}

		/// <summary>
		/// Change is raised with a null sender and empty arguments, so listeners must read the
		/// properties again to learn what changed. When no handler is attached, nothing happens.
		/// </summary>
		private void OnDataChange()
		{
			//
			// Fires event
			//
			if (Change != null)
				Change(null, EventArgs.Empty);
		}
	}
}
