/*
 * Wraps a shared TransportState in two disposable handles. The exclusive handle holds a mutex that
 * the caller has already acquired, and disposing it releases that mutex. The shared handle only
 * forwards ConnectionStateChanged subscriptions to the state, and its Dispose does nothing.
 */
using System.Threading;

namespace TiProgApp
{
    public class TransportExclusiveAccess : System.IDisposable
    {
        private readonly System.Threading.Mutex m_accessMutex;
        private readonly TransportState m_transportState;

        public TransportState TransportState
        {
            get { return m_transportState; }
        }

        public TransportExclusiveAccess(System.Threading.Mutex accessMutex, TransportState transportState)
        {
            m_transportState = transportState;
            m_accessMutex = accessMutex;
        }
        
        public void Dispose()
        {
            // Mutex.ReleaseMutex throws if the calling thread does not own the mutex, so dispose
            // once, on the thread that acquired it.
            m_accessMutex.ReleaseMutex();
        }
    }

    public class TransportSharedAccess : System.IDisposable
    {
        private readonly TransportState m_transportState;

        public event System.EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged
        {
            add { m_transportState.ConnectionStateChanged += value;  }
            remove { m_transportState.ConnectionStateChanged -= value;  }
        }

        public TransportSharedAccess(TransportState transportState)
        {
            m_transportState = transportState;
        }

        public void Dispose()
        {}
    }
}
