/*
 * Runs one background thread that opens a single Notes session for its whole life and uses it to
 * execute search jobs taken from a shared job queue. The constructor starts the thread at once.
 * The loop waits with a timeout for a job of its type, runs the job's work method with the
 * session, and signals each taken job finished, whether it ran, failed, was cancelled or arrived
 * during shutdown. Stopping is cooperative through m_continue: BeginShutdown only clears the flag,
 * while Join also waits up to 45 seconds for the thread to end. IsAlive turns false once a stop
 * was asked for or the thread has ended.
 */
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir;
using System;
using System.Threading;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    internal class NotesWorkerThread
    {
        public const string LogThreadMain = "NotesWorkerThread.threadMain";

        #region private members

        private readonly NotesDBConfig m_notesConfig = null;
        /// <summary>
        /// Set before the thread starts; cleared by Close, BeginShutdown and Join. The loop only
        /// sees the change after its current wait or job ends, so stopping can lag by up to the
        /// 5000 ms wait plus one job.
        /// </summary>
        private bool m_continue = false;
        private Thread m_thread = null;
        /// <summary>
        /// The job type the loop waits for; None selects the loop that serves both Search and
        /// IndexSearch.
        /// </summary>
        private NotesJobType m_jobType = NotesJobType.IndexSearch;
        private NotesJobQueue m_refQueue = null;

        private readonly IATLoggingEx m_logger = null;
        private readonly string m_nameForLog = "";
        #endregion

        #region private properties

        /// <summary>
        /// logger which should be used for logging
        /// </summary>
        protected IATLoggingEx Logger
        {
            get
            {
                return m_logger ?? Log.NotesCommon;
            }
        }
        #endregion

        #region public mthods

        /// <summary>
        /// The thread starts inside the constructor, so the worker is running as soon as it exists
        /// and needs no separate start call; a null logger falls back to the shared Notes logger.
        /// </summary>
        public NotesWorkerThread(NotesJobType jobType, NotesJobQueue a_queue, NotesDBConfig a_notesConfig, IATLoggingEx a_logger, string a_nameForLog)
        {

            this.m_jobType = jobType;
            this.m_refQueue = a_queue;
            this.m_notesConfig = a_notesConfig;
            this.m_nameForLog = a_nameForLog;
            this.m_logger = a_logger;
            if (this.m_logger == null)
            {
                this.m_logger = Log.NotesCommon;
            }
            startThread();
        }

        /// <summary>
        /// Clears the flag without logging or waiting; the thread ends after its current wait or
        /// job.
        /// </summary>
        public void Close()
        {
            this.m_continue = false;
        }
        #endregion

        #region private/internal methods


        void startThread()
        {
            this.m_thread = new Thread(new ThreadStart(threadMain));
            // As a background thread it does not keep the process alive at exit.
            this.m_thread.IsBackground = true;
            // Set before Start, so a stop asked for right after construction is not undone.
            m_continue = true;
            this.m_thread.Start();
        }

        /// <summary>
        /// A worker of NotesJobType.None serves both job types.
        /// </summary>
        void threadMain()
        {
            if (this.m_jobType == NotesJobType.None)
                this.threadMainJobTypeBoth();
            else
                this.threadMainDefault();
        }

        void threadMainDefault()
        {
            string message = null;
            VDNotesSession session = null;
            try
            {
                // The session is opened on this thread and reused for every job. If opening fails,
                // the outer catch logs it and the thread ends without taking a job, so IsAlive
                // turns false.
                session = VDNotesSession.Create(this.m_notesConfig.Password);

                Logger.TRACE(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesWorkerThread.threadMainDefault(): worker started..."));
                while (this.m_continue)
                {
                    try
                    {
                        // Waits at most 5000 ms and then loops to recheck the flag; null means
                        // nothing arrived in that time.
                        NotesSearchJob job = this.m_refQueue.WaitNextJob(this.m_jobType, 5000);

                        if (job != null)
                        {
                            // A job taken after a stop request is not run, but it is still
                            // signalled finished so its waiter is not left blocked.
                            if (this.m_continue == false)
                            {
                                finishJob(job);
                                break;
                            }

                            message = "execute " + m_jobType.ToString() + " job...";
                            Logger.LOG_DEBUGHIGH(NotesWorkerThread.LogThreadMain, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, message));
                            executeJob(session, job);
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        Logger.LOG_ERROR(ATLogEventType.ERROR, NotesWorkerThread.LogThreadMain, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                        this.m_continue = false;
                        // ResetAbort cancels the abort so that the break and the finally that
                        // disposes the session can run; the thread then ends normally.
                        Thread.ResetAbort();
                        break;
                    }
                    catch (Exception e)
                    {
                        // Only logged, so one failure does not end the loop.
                        Logger.LOG_ERROR(ATLogEventType.ERROR, NotesWorkerThread.LogThreadMain, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                    }
                }
                Logger.INFO(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesWorkerThread.threadMainDefault(): Notes worker thread is beiing stopped"));
            }
            catch (Exception ex)
            {
                Logger.LOG_ERROR(ATLogEventType.ERROR, NotesWorkerThread.LogThreadMain, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
            finally
            {
                // Runs however the loop ended, so the session is disposed on the same thread that
                // created it.
                if (session != null)
                {
                    session.Dispose();
                }
            }
        }

        void threadMainJobTypeBoth()
        {
            string message = null;
            VDNotesSession session = null;
            try
            {
                session = VDNotesSession.Create(this.m_notesConfig.Password);

                Logger.TRACE(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesWorkerThread.threadMainJobTypeBoth(): worker started..."));
                while (this.m_continue)
                {
                    try
                    {
                        // Search is asked for first, and IndexSearch only after the Search wait
                        // came back empty, so Search jobs take priority. An idle round waits 2000
                        // + 2000 = 4000 ms before the flag is rechecked.
                        NotesSearchJob job = this.m_refQueue.WaitNextJob(NotesJobType.Search, 2000);
                        if (job == null)
                        {
                            job = this.m_refQueue.WaitNextJob(NotesJobType.IndexSearch, 2000);
                        }

                        if (job != null)
                        {
                            if (this.m_continue == false)
                            {
                                finishJob(job);
                                break;
                            }

                            // m_jobType is None in this loop, so the message shows None rather
                            // than the type of the job taken.
                            message = "execute " + m_jobType.ToString() + " job...";
                            Logger.LOG_DEBUGHIGH(NotesWorkerThread.LogThreadMain, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, message));
                            executeJob(session, job);
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                        Logger.LOG_ERROR(ATLogEventType.ERROR, NotesWorkerThread.LogThreadMain, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                        this.m_continue = false;
                        Thread.ResetAbort();
                        break;
                    }
                    catch (Exception e)
                    {
                        Logger.LOG_ERROR(ATLogEventType.ERROR, NotesWorkerThread.LogThreadMain, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                    }
                }
                Logger.INFO(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesWorkerThread.threadMainJobTypeBoth(): Notes worker thread is beiing stopped"));
            }
            catch (Exception ex)
            {
                Logger.LOG_ERROR(ATLogEventType.ERROR, NotesWorkerThread.LogThreadMain, VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
            finally
            {
                if (session != null)
                {
                    session.Dispose();
                }
            }
        }

        /// <summary>
        /// Used by the watchdog; a worker that was asked to stop, or whose thread ended, counts as
        /// dead and is replaced.
        /// </summary>
        internal bool IsAlive()
        {

            if (m_continue == false)
            {
                return false;
            }
            Thread t = m_thread;
            if (t == null)
            {
                return false;
            }
            if (t.IsAlive == false)
            {
                return false;
            }

            // ThreadState.Running is 0, so HasFlag(Running) always holds: a worker that is idle in
            // the queue wait still counts as alive.
            if (t.ThreadState.HasFlag(ThreadState.Running) == false && t.ThreadState.HasFlag(ThreadState.Unstarted) == false)
            {
                return false;
            }
            return true;
        }

        void executeJob(VDNotesSession a_session, NotesSearchJob a_job)
        {
            try
            {
                // On these early returns finishJob runs here and again in the finally below, so a
                // skipped or cancelled job is signalled twice.
                if (this.m_continue == false)
                {
                    finishJob(a_job);
                    return;
                }
                if (a_job.IsCancelled)
                {
                    finishJob(a_job);
                    return;
                }

                // Runs on this worker's thread with its long-lived session.
                a_job.WorkMethod(a_session, a_job.WorkMethodParam);

            }
            catch (ThreadAbortException te)
            {
                // Unlike the loop's handler, this resets the abort and keeps the thread serving;
                // the abort is recorded on the job as its LastException.
                Thread.ResetAbort();
                Logger.LOG_ERROR(ATLogEventType.ERROR, "NotesWorkerThread.doWork", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, te.ToString()));
                a_job.LastException = te;
            }
            catch (Exception e)
            {
                Logger.LOG_ERROR(ATLogEventType.ERROR, "NotesWorkerThread.doWork", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, e.ToString()));
                a_job.LastException = e;
            }
            finally
            {
                // Signals on success and on failure alike, after LastException has been set, so a
                // released waiter can read it.
                finishJob(a_job);
            }
        }
        #endregion

        #region internal methods


        internal void BeginShutdown()
        {
            try
            {
                // Only clears the flag; call Join afterwards to wait for the thread to end.
                m_continue = false;

                Logger.TRACE(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesWorkerThread.BeginStop(): => m_continue = false"));
            }
            catch
            {
            }
        }

        internal void Join()
        {
            try
            {
                // Clearing the flag again here lets Join work on its own without a prior
                // BeginShutdown.
                m_continue = false;

                // The thread gets up to 45 seconds; if it has not ended by then, Join returns
                // anyway and the thread keeps running in the background.
                Logger.TRACE(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesWorkerThread.WaitForStop(): => m_continue = false"));

                //timeout bis alle searches vom thread abgearbeitet sind
                m_thread.Join(TimeSpan.FromSeconds(45));

            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Static and null-tolerant; any exception from signalling is swallowed, so the cleanup
        /// paths that call it cannot throw.
        /// </summary>
        private static void finishJob(NotesSearchJob job)
        {
            if (job == null)
            {
                return;
            }
            try
            {
                job.SetSignalFinished();
            }
            catch
            {

            }
        }
    }
}
