using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Brivovo.HW.Shared.CommonLib;

namespace TiProgApp.ModeForms
{
	/// <summary>Класс реализует абстрактный поток действий.</summary>
    public abstract class OperationThread
    {
        // Поток.
        private Thread m_thread;
        /// <summary>Определяет действия выполняемые внутри потока.</summary>
        protected abstract void ThreadProc();

        // Признак, определяющий была ли приостановлена работа потока (идёт работа/пауза)
        private ManualResetEvent m_notPausedEvent = new ManualResetEvent(true);

        // Секундомеры.
        protected Stopwatch m_wholeOperationStopwatch = new Stopwatch();
        /// <summary>
        /// Both stopwatches stop during a pause, so the time they report leaves out time spent
        /// paused.
        /// </summary>
        protected Stopwatch m_diagnosticRealTimeStopwatch = new Stopwatch();

        // Признак, определяющий была ли отменена работа потока (неактивно/отмена).
        protected ManualResetEvent m_abortEvent = new ManualResetEvent(false);
        /// <summary>Инициализирует класс.</summary>
        public OperationThread() {

        }
        /// <summary>Запускает поток.</summary>
        public void Start()
        {
            using (new SscContextTracer(Program.Tracer)) {
                // The events are reset before the thread starts, so a cancel or pause left over
                // from an earlier run cannot stop the new one.
                m_abortEvent.Reset();
                m_notPausedEvent.Set();
                m_thread = new Thread(ThreadProc);
                m_thread.Start();
            }
        }
        /// <summary>Прерывает и завершает поток.</summary>
        public void Stop()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                if (IsRunning) {
                    Cancel();
                    // The thread gets two seconds to see the cancel signal and exit on its own;
                    // only after that is it aborted.
                    if (!m_thread.Join(2000)) {
                        m_thread.Abort();
                    }
                }
                // The reference is cleared even when the thread was not running, so IsRunning
                // reads false afterwards.
                m_thread = null;
            }
        }
        //
        /// <summary>Сигнализирует потоку о необходимости прекращения действий.</summary>
        public void Cancel()
        {
            using (new SscContextTracer(Program.Tracer))
            {
                // A cancel sent before Start or after the thread ends is ignored, since Start
                // resets the event anyway.
                if (IsRunning)
                {
                        // Cancel only raises the signal; ThreadProc has to poll IsCanceled and
                        // return on its own.
                        m_abortEvent.Set();
                }
            }
        }
        /// <summary>Определяет запущен ли поток.</summary>
        public bool IsRunning {
            get { return m_thread != null && m_thread.IsAlive; }
        }
        //
        /// <summary>Приостанавливает работу потока.</summary>
        public void Pause()
        {
            m_notPausedEvent.Reset();
        }
        /// <summary>Возобновляет работу потока.</summary>
        public void Resume()
        {
            m_notPausedEvent.Set();
        }
        /// <summary>Проверяет был ли отменён поток.</summary>
        protected bool IsCanceled()
        {
            // A zero timeout makes this a non-blocking poll of the cancel signal.
            return m_abortEvent.WaitOne(0, false);
        }
        /// <summary>Проверяет была ли приостановлена работа потока.</summary>
		/// <param name="waitNotPaused">Если истина, то поток будет ожидать возобновления работы. Если ложь - функция вернёт истину.</param>
        protected bool IsPaused(bool waitNotPaused)
        {
            // In waiting mode the call blocks for the whole pause and always returns false, so the
            // caller then just goes on working.
            if (waitNotPaused)
            {
                // проверяем была ли приостановлена работа потока
                if (!m_notPausedEvent.WaitOne(0, false))
                {
                    // приостанавливаем секундомер, чтобы реальное время не перескакивало
                    PauseStopwatches();

                    // если была пауза - ждём её окончания (или отмены)
                    WaitHandle.WaitAny(new WaitHandle[] { m_notPausedEvent, m_abortEvent });

                    // продолжаем счёт секундомера
                    ResumeStopwatches();
                }
                // A cancel also ends the wait, so the caller sees it at its next IsCanceled.
                return false;
            }
            // In non-waiting mode this only reports whether a pause is in effect.
            return !m_notPausedEvent.WaitOne(0, false);
        }
        /// <summary>Приостановка работы всех секундомеров, которая включает ожидание в паузе.</summary>
        protected void PauseStopwatches()
        {
            m_diagnosticRealTimeStopwatch.Stop();
            m_wholeOperationStopwatch.Stop();
        }
        /// <summary>Возобновление работы всех секундомеров, которая включает ожидание в паузе.</summary>
        protected void ResumeStopwatches()
        {
            m_wholeOperationStopwatch.Start();
            m_diagnosticRealTimeStopwatch.Start();
        }
    }
}
