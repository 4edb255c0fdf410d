using System.Collections.Generic;
using System.Threading;

namespace TiProgApp
{
	/// <summary>
	/// Queue of commands for dedicated worker thread of transport container
	/// </summary>
	public class QueueOfTransportCommands
	{
		/// <summary>
		/// Queue is internal
		/// </summary>
		private Queue<CommandBase> m_queueOfCommands = new Queue<CommandBase>();

		/// <summary>
		/// Event object when a new command comes
		/// </summary>
		private AutoResetEvent m_newCommandEvent = new AutoResetEvent(false);
		/// <summary>
		/// It is an auto-reset event: one wait releases a single waiter, which should then drain
		/// the queue with DequeueCommand until it returns null, since several enqueues may share
		/// one signal.
		/// </summary>
		public WaitHandle NewCommandWaitHandle
		{
			get { return m_newCommandEvent; }
		}

		/// <summary>
		/// Enqueues a new command and set the wait handle event
		/// </summary>
		/// <param name="command">Commands to be added</param>
		public void EnqueueCommand(CommandBase command)
		{
			//
			// Critical section
			//
			lock (m_queueOfCommands)
			{
				//
				// Enqueue new command
				//
				m_queueOfCommands.Enqueue(command);

				//
				// Set wait handle
				//
				m_newCommandEvent.Set();
			}
		}

		/// <summary>
		/// Dequeues one command
		/// </summary>
		/// <returns>Command dequeued, or null if no command is in queue</returns>
		public CommandBase DequeueCommand()
		{
			CommandBase command;

			//
			// Critical section
			//
			lock (m_queueOfCommands)
			{
				//
				// Check if there's a command
				//
				if (m_queueOfCommands.Count > 0)
				{
					// Commands are handed out in the order they were enqueued.
					command = m_queueOfCommands.Dequeue();
				}
				else
				{
					// An empty queue returns null instead of throwing, so callers can loop until
					// null.
					command = null;
				}
			}

			return command;
		}
	}

	/// <summary>
	/// Command base class
	/// </summary>
	public abstract class CommandBase
	{
		public enum CommandId
		{
			Offline,
			Online,
			OperationInProgress,
		};

		private readonly CommandId m_id;
		public CommandId Id
		{
			get { return m_id; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="id">Id of command</param>
		public CommandBase(CommandId id)
		{
			m_id = id;
		}
	}

	/// <summary>
	/// Go offline command
	/// </summary>
	public class CommandOffline : CommandBase
	{
		public CommandOffline()
			: base(CommandId.Offline)
		{
		}
	}

	/// <summary>
	/// Go online command
	/// </summary>
	public class CommandOnline : CommandBase
	{
		/// <summary>
		/// The port name is stored as given; null is not replaced by the empty default.
		/// </summary>
		private readonly string m_comPortName = "";
		public string COMPortName
		{
			get { return m_comPortName; }
		}

		public CommandOnline(string comPortName)
			: base(CommandId.Online)
		{
			m_comPortName = comPortName;
		}
	}

	/// <summary>
	/// Operation in progress command
	/// </summary>
	public class CommandOperationInProgress : CommandBase
	{
		private readonly bool m_isInProgress;
		public bool IsInProgress
		{
			get { return m_isInProgress; }
		}

		public CommandOperationInProgress(bool isInProgress)
			: base(CommandId.OperationInProgress)
		{
			m_isInProgress = isInProgress;
		}
	}
}
