/*
 * Owns the link to the programmer on a COM port and tracks the state of that link.
 * TransportContainer guards one TransportState with a mutex handed out as exclusive access, and it
 * caches the state and port name from every state-change event so UI code can read them without
 * locking. TransportState runs a background thread that waits for queued commands or a 5-second
 * timeout. Commands move the state and post events, while the periodic check opens the USART
 * control, reads firmware info and classifies the result. Start must be called once to launch that
 * thread, and Dispose stops it and closes the control.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brivovo.HW.Shared.CommonLib;
using Brivovo.TiProg.Transport.Interop;
using Brivovo.TiProg.Transport.Control;
using Brivovo.D2XX;

namespace TiProgApp
{
    #region TransportContainer
    public class TransportContainer : IDisposable
    {
        public TransportContainer()
        {
            // The container subscribes here, so its cached state and port name follow every event
            // that TransportState posts.
            m_transportState = new TransportState(this);

            m_transportState.ConnectionStateChanged += OnTransportConnectionStateChanged;
        }


        public void Dispose()
        {
            // Waits on the mutex with no timeout, so Dispose blocks until any current exclusive
            // holder releases it, then stops the ping thread while holding the mutex.
            m_accessMutex.WaitOne();

            m_transportState.Dispose();

            m_accessMutex.ReleaseMutex();
        }


        private void OnTransportConnectionStateChanged(object sender,
            ConnectionStateChangedEventArgs connectionStateArgs)
        {
            // Runs on the thread that posts the event; later readers see these values without
            // taking the mutex.
            m_cachedConnectionState = connectionStateArgs.ConnectionState;
            m_cachedCOMPortName = connectionStateArgs.COMPortName;
        }


        /// <summary>
        /// Guards the single TransportState; a Mutex belongs to the thread that acquired it, and
        /// that same thread must release it.
        /// </summary>
        private Mutex m_accessMutex = new Mutex();

        /// <summary>
        /// Returns a holder of the mutex, or null on timeout or when the abort handle fires first.
        /// WaitAny reports the lowest signalled index, so a free mutex wins over an abort event
        /// that is already set. For example, GetExclusiveAccess(null, 100) waits up to 100 ms and
        /// returns null if another thread holds the mutex.
        /// </summary>
        public TransportExclusiveAccess GetExclusiveAccess(WaitHandle abortHandle, int millisecondsTimeout)
        {
            TransportExclusiveAccess exclusiveAccess = null;

            List<WaitHandle> waitHandles = new List<WaitHandle>();
            waitHandles.Add(m_accessMutex);
            if (abortHandle != null)
                waitHandles.Add(abortHandle);

            int resWait = WaitHandle.WaitAny(waitHandles.ToArray(), millisecondsTimeout, false);
            switch (resWait)
            {
                // Index 1 (abort) and WaitTimeout both leave exclusiveAccess null.
                case 0:
                    exclusiveAccess = new TransportExclusiveAccess(m_accessMutex, m_transportState);
                    break;
            }

            return exclusiveAccess;
        }

        public TransportSharedAccess GetSharedAccess()
        {
            return new TransportSharedAccess(m_transportState);
        }

        public void AddCommand(CommandBase command)
        {
            m_transportState.QueueOfCommands.EnqueueCommand(command);
        }


        /// <summary>
        /// Firmware info is exposed only while the cached state implies a working link; None,
        /// Offline, Connecting, NoResponse and Error yield null, while the stored value is kept.
        /// </summary>
        public FirmwareInfo CachedFirmwareInfo
        {
            get
            {
                switch (GetCachedConnectionState())
                {
                    case TransportState.TypeOfConnectionState.OperationInProgress:
                    case TransportState.TypeOfConnectionState.Ready:
                    case TransportState.TypeOfConnectionState.UpgradeFirmware:
                        return m_cachedFirmwareInfo;
                    default:
                        return null;
                }
            }
            set
            {
                m_cachedFirmwareInfo = value;
            }
        }

        /// <summary>
        /// Call this once: Thread.Start on a thread that has already been started throws
        /// ThreadStateException.
        /// </summary>
        public void StartTransport()
        {
            TransportExclusiveAccess transportAccess =
                GetExclusiveAccess(Program.GlobalAbortEvent, Timeout.Infinite);
            if (null != transportAccess)
                using (transportAccess)
                    transportAccess.TransportState.Start();
        }

        public TransportState.TypeOfConnectionState GetCachedConnectionState()
        {
            return m_cachedConnectionState;
        }
        public string GetCachedCOMPortName()
        {
            return m_cachedCOMPortName;
        }

        private TransportState m_transportState;


        private FirmwareInfo m_cachedFirmwareInfo = null;
        /// <summary>
        /// The cache reads as Offline until the first event arrives.
        /// </summary>
        private TransportState.TypeOfConnectionState m_cachedConnectionState =
            TransportState.TypeOfConnectionState.Offline;
        private string m_cachedCOMPortName = "";
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(TransportState.TypeOfConnectionState stateOfConnection,
                                                string comPortName)
        {
            m_stateOfConnection = stateOfConnection;
            m_comPortName = comPortName;
        }

        public TransportState.TypeOfConnectionState ConnectionState
        {
            get { return m_stateOfConnection; }
        }
        public string COMPortName
        {
            get { return m_comPortName; }
        }

        private readonly TransportState.TypeOfConnectionState m_stateOfConnection;
        private readonly string m_comPortName = "";
    }

    #endregion

    #region TransportState
    public class TransportState : IDisposable
    {
        /// <summary>
        /// Offline means no port is in use; Connecting means a port was just chosen; NoResponse is
        /// retried on every check; Error and UpgradeFirmware are left alone by the periodic check
        /// until a command changes the state.
        /// </summary>
        public enum TypeOfConnectionState
        {
            None = 0,
            Offline = 1,
            Connecting = 2,
            Ready = 3,
            OperationInProgress = 4,
            NoResponse = 5,
            Error = 6,
            UpgradeFirmware = 7,
        }

        public TransportState(TransportContainer transportContainer)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                m_transportContainer = transportContainer;
                // The thread is created here but only started by Start, so Dispose before Start
                // skips the join.
                m_connectionPingThread = new Thread(new ThreadStart(ConnectionPingThread));
            }
        }

        public void Dispose()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                StopConnectionPingThread();
                CloseIControl();
                m_transportContainer = null;
            }
        }


        public QueueOfTransportCommands QueueOfCommands
        {
            get { return m_queueOfCommands; }
        }

        public TypeOfConnectionState ConnectionState
        {
            get { return m_stateOfConnection; }
        }

        public IControl IControl
        {
            get { return m_iControl; }
            set { m_iControl = value; }
        }

        public bool Online
        {
            // Every state except Offline counts as online, including None, Error and NoResponse.
            get { return ConnectionState != TypeOfConnectionState.Offline; }
        }

        public string COMPortName
        {
            get { return m_comPortName; }
        }

        public static int COMPortBaudrate
        {
            // Fixed rate for every ControlUSART opened by the connection check.
            get { return 115200; }
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;


        /// <summary>
        /// Disposal errors are only traced; IControl is cleared either way, so the next connect
        /// attempt builds a new object.
        /// </summary>
        private void CloseIControl()
        {
            if (IControl == null)
                return;

            using (new SscContextTracer(Program.Tracer))
            {
                try
                {
                    ((IDisposable)IControl).Dispose();
                }
                catch (Exception)
                {
                    Program.Tracer.Error("Error disposing IControl.");
                }
                IControl = null;
            }
        }

        private void PostConnectionStateChangeEvent()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                ConnectionStateChangedEventArgs connectionStateArgs =
                    new ConnectionStateChangedEventArgs(m_stateOfConnection, m_comPortName);
                // Handlers run synchronously on the calling thread; command handlers post while
                // holding exclusive access, whereas ProcessConnectionState posts only after
                // releasing it.
                ConnectionStateChanged(this, connectionStateArgs);
            }
        }


        public void Start()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                StartConnectionPingThread();
            }
        }

        private void StartConnectionPingThread()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                m_connectionPingThread.Start();
            }
        }

        private void StopConnectionPingThread()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                if (m_connectionPingThread.IsAlive)
                {
                    m_connectionPingAbortEvent.Set();
                    // The thread gets 2 s to leave its loop after the abort event is set, and is
                    // aborted after that.
                    if (!m_connectionPingThread.Join(2000))
                        m_connectionPingThread.Abort();
                }
            }
        }

        private void ConnectionPingThread()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                WaitHandle[] waitHandles = new WaitHandle[]
                {
                    m_connectionPingAbortEvent,
                    QueueOfCommands.NewCommandWaitHandle
                };

                bool running = true;
                while (running)
                {
                    // Index 0 ends the loop and 1 means commands were queued; a 5000 ms timeout
                    // triggers a connection check, so a live link is re-verified about every 5 s.
                    int resWait = WaitHandle.WaitAny(waitHandles, 5000, false);
                    switch (resWait)
                    {
                        case 0:
                            running = false;
                            break;
                        case 1:
                            // After commands, the check runs only if one of them asked for it, for
                            // example Online, so the port is opened at once rather than up to 5 s
                            // later.
                            if (ProcessCommands())
                                ProcessConnectionState();
                            break;
                        case WaitHandle.WaitTimeout:
                            ProcessConnectionState();
                            break;
                    }
                }
            }
        }


        private void ProcessConnectionState()
        {
            // Waits only 100 ms and ignores the global abort event; if another thread holds the
            // transport, this check is skipped and retried on the next timeout.
            TransportExclusiveAccess transportAccess = Program.TransportContainer.GetExclusiveAccess(null, 100);
            if (null == transportAccess)
                return;

            bool stateChanged = false;
            using (transportAccess)
            {
                // None and OperationInProgress are not listed and Error and UpgradeFirmware do
                // nothing, so a running operation is never probed.
                switch (ConnectionState)
                {
                    case TypeOfConnectionState.Offline:
                        stateChanged = ProcessConnectionState_Offline();
                        break;
                    case TypeOfConnectionState.Connecting:
                    case TypeOfConnectionState.NoResponse:
                        stateChanged = ProcessConnectionState_ConnectingOrNoResponse();
                        break;
                    case TypeOfConnectionState.Ready:
                        stateChanged = ProcessConnectionState_OK();
                        break;
                    case TypeOfConnectionState.Error:
                        break;
                    case TypeOfConnectionState.UpgradeFirmware:
                        break;
                }
            }

            if (stateChanged)
                PostConnectionStateChangeEvent();
        }

        private bool ProcessConnectionState_Offline()
        {
            // Offline only makes sure the port is closed; it reports no change because the Offline
            // command already posted its event.
            CloseIControl();
            return false;
        }

        private bool ProcessConnectionState_ConnectingOrNoResponse()
        {
            // Each attempt closes any earlier control and reopens the port, so a NoResponse state
            // retries with a fresh connection on every check.
            CloseIControl();

            TypeOfConnectionState previousState = ConnectionState;
            try
            {
                // Open messages are traced only on the first attempt, not on each NoResponse
                // retry.
                if (ConnectionState == TypeOfConnectionState.Connecting)
                    Program.Tracer.Info("Openning '{0}' port at {1} bod...", COMPortName, COMPortBaudrate);

                IControl = new ControlUSART(COMPortName, COMPortBaudrate);

                if (ConnectionState == TypeOfConnectionState.Connecting)
                    Program.Tracer.Info("'{0}' port is successfully opened.", COMPortName);

                // Its return value is ignored, and the change is judged by comparing states below;
                // for example, Connecting to Ready returns true and posts an event, while
                // NoResponse to NoResponse returns false.
                ProcessConnectionState_OK();
            }
            catch
            {
                Program.Tracer.Error("Error opening '{0}' port.", COMPortName);
                // Any failure while opening becomes Error, which the periodic check does not
                // retry.
                m_stateOfConnection = TypeOfConnectionState.Error;
            }

            return previousState != ConnectionState;
        }

        private bool ProcessConnectionState_OK()
        {
            try
            {
                FirmwareInfo firmwareInfo = IControl.ReadFirmwareInfo();
                // Versions are compared by their Combined values; a value below the required one
                // sets UpgradeFirmware.
                if (firmwareInfo.Version.Combined >= Program.RequiredFirmwareVersion.Combined)
                {
                    // The version is traced only on entering Ready, not on every 5 s check.
                    if (ConnectionState != TypeOfConnectionState.Ready)
                        Program.Tracer.Info("Firmware version = {0}.", firmwareInfo.Version.ToString());
                    m_stateOfConnection = TypeOfConnectionState.Ready;
                }
                else
                {
                    Program.Tracer.Warning("Firmware version ({0}) less than required ({1}).",
                                           firmwareInfo.Version.ToString(),
                                           Program.RequiredFirmwareVersion.ToString());
                    m_stateOfConnection = TypeOfConnectionState.UpgradeFirmware;
                }
                // Firmware info is cached for both Ready and UpgradeFirmware; an exception skips
                // this line and keeps the previous value.
                m_transportContainer.CachedFirmwareInfo = firmwareInfo;
            }
            catch (ControlErrorException controlErrorException)
            {
                // BadFormat is treated as an incompatible protocol and mapped to UpgradeFirmware
                // rather than Error.
                if (controlErrorException.Error == ControlErrorException.ErrorCode.BadFormat)
                {
                    Program.Tracer.Warning("Firmware protocol is uncompatible.");
                    m_stateOfConnection = TypeOfConnectionState.UpgradeFirmware;
                }
                else
                {
                    Program.Tracer.Warning("Firmware protocol has returned error ({0}).", controlErrorException.Error);
                    m_stateOfConnection = TypeOfConnectionState.Error;
                }
            }
            catch (ControlException controlException)
            {
                if (controlException.Reason == ControlException.ReasonType.NoResponse)
                {
                    Program.Tracer.Warning("No responce from firmware protocol.");
                    m_stateOfConnection = TypeOfConnectionState.NoResponse;
                }
                else
                {
                    Program.Tracer.Error("Error communication with firmware ({0}).", controlException.Reason);
                    m_stateOfConnection = TypeOfConnectionState.Error;
                }
            }
            catch
            {
                Program.Tracer.Error("Unknown error communication with firmware.");
                m_stateOfConnection = TypeOfConnectionState.Error;
            }

            // Reports a change whenever the result is not Ready, so Ready to Ready returns false
            // and posts nothing, while Ready to NoResponse returns true.
            return m_stateOfConnection != TypeOfConnectionState.Ready;
        }


        private bool ProcessCommands()
        {
            bool checkConnectionState = false;

            // Waits with no timeout, so commands run only after any current holder releases the
            // transport; on a global abort, nothing is dequeued.
            TransportExclusiveAccess transportAccess =
                Program.TransportContainer.GetExclusiveAccess(Program.GlobalAbortEvent, Timeout.Infinite);
            if (null != transportAccess)
                using (transportAccess)
                {
                    // Drains the whole queue under one acquisition; the call comes before the OR
                    // so that every command runs and any command asking for a check sets the flag.
                    for (CommandBase command = QueueOfCommands.DequeueCommand();
                         command != null;
                         command = QueueOfCommands.DequeueCommand())
                    {
                        checkConnectionState = ProcessCommandSync(command, transportAccess) || checkConnectionState;
                    }
                }

            return checkConnectionState;
        }

        /// <summary>
        /// Expects the caller to hold exclusive access, which ProcessCommands passes in; command
        /// ids not listed do nothing and return false.
        /// </summary>
        public bool ProcessCommandSync(CommandBase command, TransportExclusiveAccess transportAccess)
        {
            bool checkConnectionState = false;

            switch (command.Id)
            {
                case CommandBase.CommandId.Offline:
                    Program.Tracer.Info("'Offline' command received.");
                    checkConnectionState = ProcessOfflineCommand(transportAccess);
                    break;
                case CommandBase.CommandId.Online:
                    CommandOnline commandOnline = (CommandOnline)command;
                    Program.Tracer.Info("'Online({0})' command received.", commandOnline.COMPortName);
                    checkConnectionState = ProcessOnlineCommand(commandOnline, transportAccess);
                    break;
                case CommandBase.CommandId.OperationInProgress:
                    CommandOperationInProgress commandOperationInProgress = (CommandOperationInProgress)command;
                    Program.Tracer.Info("'OperInProg({0})' command received.", commandOperationInProgress.IsInProgress);
                    checkConnectionState = ProcessOperationInProgressCommand(commandOperationInProgress, transportAccess);
                    break;
            }

            return checkConnectionState;
        }

        private bool ProcessOfflineCommand(TransportExclusiveAccess transportAccess)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                // Returns true so the check that follows closes the control.
                m_stateOfConnection = TypeOfConnectionState.Offline;
                PostConnectionStateChangeEvent();
                return true;
            }
        }

        private bool ProcessOnlineCommand(CommandOnline commandOnline, TransportExclusiveAccess transportAccess)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                // The port name is stored before the state becomes Connecting, so both the event
                // and the next open attempt use the new port.
                m_comPortName = commandOnline.COMPortName;
                m_stateOfConnection = TypeOfConnectionState.Connecting;
                PostConnectionStateChangeEvent();
                return true;
            }
        }

        private bool ProcessOperationInProgressCommand(CommandOperationInProgress commandOperationInProgress,
                                                       TransportExclusiveAccess transportAccess)
        {
            using (new SscContextTracer(Program.Tracer))
            {
                // Ending an operation returns to Ready and asks for a check that re-reads the
                // firmware; starting one asks for no check, and the periodic check then leaves
                // OperationInProgress alone.
                m_stateOfConnection = commandOperationInProgress.IsInProgress ?
                                        TypeOfConnectionState.OperationInProgress :
                                        TypeOfConnectionState.Ready;
                PostConnectionStateChangeEvent();
                return !commandOperationInProgress.IsInProgress;
            }
        }


        private TransportContainer m_transportContainer;
        private Thread m_connectionPingThread;
        private TypeOfConnectionState m_stateOfConnection;
        private IControl m_iControl;

        private AutoResetEvent m_connectionPingAbortEvent = new AutoResetEvent(false);
        private readonly QueueOfTransportCommands m_queueOfCommands = new QueueOfTransportCommands();
        private string m_comPortName = "";
    }
    #endregion
}
