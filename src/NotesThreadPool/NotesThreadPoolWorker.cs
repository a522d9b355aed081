/*
 * Runs one background thread that owns a VDNotesSession and executes tasks from a
 * NotesThreadPoolQueue, one at a time, until it is stopped. The constructor starts the thread at
 * once. Running creates the session, polls the queue and hands each task to DoWork. DoWork skips
 * cancelled tasks, stores any exception on the task and always signals its CompletedEvent.
 * m_isRunning and m_currentTask are shared between the worker thread and callers of BeginStop,
 * WaitForStop and IsAlive. BeginStop only requests a stop; WaitForStop waits, then aborts.
 */
using System;
using System.Threading;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{

    //
    // Thread of the Notes Thread Pool. Receives tasks and executes them - after executing the next one - and so on. 
    //
    internal class NotesThreadPoolWorker
    {
        private readonly NotesDBConfig m_notesConfig;
        private bool m_isRunning;
        private Thread m_thread;
        private readonly string m_nameForLog;
        private NotesThreadPoolQueue m_queue;
        private NotesThreadPoolTask m_currentTask;
        private CALBEREL.Atlas.Log.IATLoggingEx m_logger;

        public NotesThreadPoolWorker(NotesThreadPoolQueue a_queue, NotesDBConfig a_notesConfig, CALBEREL.Atlas.Log.IATLoggingEx a_logger, string a_nameForLog)
        {
            m_queue = a_queue;
            m_notesConfig = a_notesConfig;
            m_logger = a_logger;
            m_nameForLog = a_nameForLog;
            if (m_logger == null)
            {
                m_logger = Log.NotesCommon;
            }
            // Called last, so the queue, config and logger are all assigned before the new thread
            // reads them.
            InitThread();   //  Jetzt gleich los
        }

        protected Atlas.Log.IATLoggingEx Logger
        {
            get
            {
                if (m_logger != null) return m_logger;
                return Log.NotesCommon;
            }
        }

        private void InitThread()
        {
            // As a background thread, it does not keep the process alive on shutdown.
            m_thread = new Thread(this.Running) { IsBackground = true };
            // Set before Start, so the loop never sees false before it has run once.
            m_isRunning = true;
            m_thread.Start();
        }

        private void Running()
        {
            VDNotesSession session = null;
            try
            {
                //
                // Initialisiere Session (Befülle Authentifizierung)
                //
                session = VDNotesSession.Create(m_notesConfig.Password,"");
                Logger.TRACE(CALBEREL.Atlas.VDir.VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesThreadPoolWorker.Running(): Worker gestartet!"));
                while (m_isRunning)
                {
                    try
                    {
                        // Because the wait is bounded, the loop re-checks m_isRunning after each
                        // wait, so an idle worker notices BeginStop within about 5 seconds.
                        var t = m_queue.WaitForNextTask(5000);  //  wartet bis zu 5 Sekunden auf eine Task
                        // Assigned even when the result is null, and it is not cleared after
                        // DoWork. BeginStop may therefore flag a task that has already finished,
                        // which has no effect.
                        m_currentTask = t;
                        if (t != null)
                        {
                            Logger.LOG_DEBUGHIGH("NotesThreadPoolWorker.Running()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Task ausführen..."));
                            DoWork(session,t);
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        Logger.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.WARN, "NotesThreadPoolWorker.Running(): ThreadAbortException => m_isRunning = false", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                        m_isRunning = false;
                        // ResetAbort stops the abort from being rethrown at the end of the catch,
                        // so the loop ends normally and the stop is logged.
                        Thread.ResetAbort();
                    }
                    catch (Exception e)
                    {
                        // Any other exception is logged and the loop keeps polling.
                        Logger.LOG_ERROR("NotesThreadPoolWorker.Running()", e);
                    }
                }
                Logger.INFO(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesThreadPoolWorker.Running(): Notes ThreadPool Worker wurde gestoppt"));
            }
            catch (Exception e)
            {
                Logger.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.WARN, "NotesThreadPoolWorker.Running()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
            }
            finally
            {
                // The session is disposed on every exit path, including when Create fails and
                // leaves it null.
                session?.Dispose();
            }
        }

        /// <summary>
        /// ist IsRunning == true?. kann auch true sein, wenn der Thread blockiert ist.
        /// </summary>
        /// <returns></returns>
        internal bool IsAlive()
        {
            // ThreadState.Running is 0, so HasFlag(Running) always holds: a thread that is waiting
            // for a task still counts as alive.
            if (!m_isRunning)
                return false;
            if (m_thread == null)
                return false;
            if (!m_thread.IsAlive)
                return false;
            var state = m_thread.ThreadState;
            if (!state.HasFlag(ThreadState.Running) && !state.HasFlag(ThreadState.Unstarted))
                return false;
            return true;
        }

        private void DoWork(VDNotesSession a_session,NotesThreadPoolTask a_task)
        {
            try
            {
                // A task cancelled before it starts is skipped, but the finally block still
                // signals CompletedEvent, so anyone waiting on it is released.
                if (a_task.IsCancel)
                    return;
                a_task.WorkMethod.Invoke(a_session, a_task.MethodParam);
            }
            catch (ThreadAbortException e)
            {
                Thread.ResetAbort();
                Logger.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.WARN, "NotesThreadPoolWorker.DoWork", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                // The waiter can read LastException to see that the task was aborted. After the
                // reset, the loop continues, and it exits if WaitForStop has already cleared
                // m_isRunning.
                a_task.LastException = e;
            }
            catch (Exception e)
            {
                // void.invoke() wirft keine Exception. Wenn doch, liegt der Fehler im NotesThreadPool-Aufrufcode der v.g. Methode
                Logger.LOG_ERROR(CALBEREL.Atlas.Log.ATLogEventType.WARN, "NotesThreadPoolWorker.DoWork", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                a_task.LastException = e;
            }
            finally
            {
                // Signalled on success, on cancel and on failure alike.
                a_task.CompletedEvent.Set();
            }
        }

        /// <summary>
        /// Does not block. IsCancel is checked only before a task's work method starts, so work
        /// that is already running is not interrupted.
        /// </summary>
        internal void BeginStop()
        {
            try
            {
                Logger.TRACE(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesThreadPoolWorker.BeginStop(): => m_isRunning = false"));
                m_isRunning = false;
                // m_currentTask is read once into a local, so the null check and the cancel act on
                // the same object while the worker may replace the field.
                var task = m_currentTask;
                if (task != null)
                    task.IsCancel = true;
            }
            catch
            {
            }
        }

        internal void WaitForStop()
        {
            try
            {
                Logger.TRACE(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesThreadPoolWorker.WaitForStop(): => m_isRunning = false"));
                m_isRunning = false;
                // Waits at most 45 seconds, then calls Abort whether or not the thread has
                // finished. Any exception from Join or Abort is swallowed.
                m_thread.Join(TimeSpan.FromSeconds(45));
                m_thread.Abort();
            }
            catch
            {
            }
        }
    }

}
