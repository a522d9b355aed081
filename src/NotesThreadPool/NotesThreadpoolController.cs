using System;
using System.Collections.Generic;
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    /// <summary>
    /// Controller class of this project
    /// </summary>
    public class NotesThreadpoolController
    {
        /// <summary>
        /// The worker counts of the single-argument constructor: 1 index, 5 search, 1 job-type-all
        /// worker.
        /// </summary>
        internal const int DefaultMaxSearchWorkers = 5;
        internal const int DefaultMaxIndexWorkers = 1;
        internal const int DefaultMaxJobTypeAllWorkers = 1;

        /// <summary>
        /// The flag that indicates if this instance is disposed
        /// </summary>
        private Boolean m_disposed = false;

        /// <summary>
        /// Holds the remembered notesConfig.
        /// This is neccessary as NotesConfig can be changed during runtime
        /// </summary>
        private NotesDBConfig m_notesConfig;

        /// <summary>
        /// Holds the current Timeinterval of the watchdog timer.
        /// </summary>
        private readonly TimeSpan m_timerInterval = TimeSpan.FromSeconds(30);

        //! Caution: Always use both Locks AND in same order when using them both!
        private readonly object m_lock = new object();
        /// <summary>
        /// Guards the worker lists and the timer; when taken together with m_lock, m_lock must come
        /// first.
        /// </summary>
        private readonly object m_workerLock = new object();

        private readonly NotesJobQueue m_queue = new NotesJobQueue();

        /// <summary>
        /// Holds a reentrancelock that prevents to run the Timer with Elapsed-code multiple times after shutdown. 
        /// The lock cannot be acquired twice by the same thread. 
        /// Calling code:ExitReadLock twice from the same thread raises ex. code:SynchronizationLockException
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim m_timerElapsedReentranceLock = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// These hold the target number of live workers of each kind that the watchdog restores.
        /// </summary>
        private Int32 m_searchWorkerCount = DefaultMaxSearchWorkers;
        private Int32 m_indexWorkerCount = DefaultMaxIndexWorkers;
        private Int32 m_jobTypeAllWorkerCount = DefaultMaxJobTypeAllWorkers;

        /// <summary>
        /// Immutable Name for Logging
        /// </summary>
        private string m_nameForLog;

        private Boolean m_watchdogTimerActive = false;

        private System.Threading.Timer m_watchdogTimer = null;

        private List<NotesWorkerThread> m_searchWorkers = new List<NotesWorkerThread>();

        private List<NotesWorkerThread> m_indexWorkers = new List<NotesWorkerThread>();

        private List<NotesWorkerThread> m_jobTypeAllWorkers = new List<NotesWorkerThread>();

        /// <summary>
        /// Grows by one tick's removals only when every worker of a list was dead, and resets
        /// otherwise; it is shared by both lists.
        /// </summary>
        private int m_removedWorkersInLastCheck = 0;

        private readonly IATLoggingEx m_logger;

        #region Construction/destruction
        /// <summary>
        /// Intializes a new instance of the <see cref="NotesThreadpoolController"/> class.
        /// </summary>
        public NotesThreadpoolController(IATLoggingEx a_logger)
            : this(DefaultMaxIndexWorkers, DefaultMaxSearchWorkers, DefaultMaxJobTypeAllWorkers, a_logger)
        {
        }

        /// <summary>
        /// Intializes a new instance of the <see cref="NotesThreadpoolController"/> class.
        /// </summary>
        public NotesThreadpoolController(Int32 a_indexWorkerCount, Int32 a_searchWorkerCount, Int32 a_jobTypeAllWorkerCount, IATLoggingEx a_logger)
            : base()
        {
            m_nameForLog = string.Empty;
            m_indexWorkerCount = a_indexWorkerCount;
            m_searchWorkerCount = a_searchWorkerCount;
            m_jobTypeAllWorkerCount = a_jobTypeAllWorkerCount;
            // Created without due time, so this first timer never fires; Startup disposes it and
            // replaces it with a running one.
            m_watchdogTimer = new System.Threading.Timer(_onWatchdogTimer_Elapsed);
            m_logger = a_logger;
            if (null == m_logger)
            {
                m_logger = Log.NotesCommon;
            }
        }
        #endregion Construction/destruction
        /// <summary>
        /// Determines the current object is dispossed or not.
        /// </summary>
        private Boolean isDisposed()
        {
            return m_disposed == true;
        }

        /// <summary>
        /// Creates the timer object that handles the check and restart of worker
        /// </summary>
        private Boolean createWatchdogTimer(Object a_lock)
        {
            if (null == a_lock)
            {
                m_watchdogTimerActive = false;
                // Both branches do the same thing; the lock only orders the swap against
                // disposeTimer. The timer that is replaced is disposed, so it never fires again.
                m_watchdogTimer?.Dispose();
                m_watchdogTimer = new System.Threading.Timer(_onWatchdogTimer_Elapsed, null, m_timerInterval, m_timerInterval);
                return true;
            }

            lock (a_lock)
            {
                m_watchdogTimerActive = false;
                m_watchdogTimer?.Dispose();
                m_watchdogTimer = new System.Threading.Timer(_onWatchdogTimer_Elapsed, null, m_timerInterval, m_timerInterval);
                return true;
            }
        }

        private Boolean setTimerActive(Boolean a_active)
        {
            m_watchdogTimerActive = a_active;
            return m_watchdogTimerActive;
        }

        /// <summary>
        /// Destroys the Timer and disable it.
        /// </summary>
        private void disposeTimer(Object a_timerLock)
        {
            System.Threading.Timer keeptimer;

            if (null == a_timerLock)
            {
                m_watchdogTimerActive = false;
                // The reference is taken under the lock and disposed outside it, so the lock is
                // not held while the timer is disposed.
                keeptimer = m_watchdogTimer;
                m_watchdogTimer = null;
            }
            else
            {
                lock (a_timerLock)
                {
                    m_watchdogTimerActive = false;
                    keeptimer = m_watchdogTimer;
                    m_watchdogTimer = null;
                }
            }

            try
            {
                if (null != keeptimer)
                {
                    keeptimer.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes dead workers and fills up the worker lists.
        /// </summary>
        /// <param name="a_state">Der Zustandstyp ist nicht spezifiziert.</param>
        private void _onWatchdogTimer_Elapsed(object a_state)
        {
            //http://msdn.microsoft.com/en-us/library/dxk51904.aspx
            //http://msdn.microsoft.com/en-us/library/system.threading.timer.aspx

            if (m_timerElapsedReentranceLock.TryEnterWriteLock(100))
            {
                // TryEnterWriteLock skips this tick if another tick is still running longer than
                // 100 ms, so ticks never overlap.
                try
                {
                    // Under m_lock, which Shutdown sets m_disposed under: a tick either ends
                    // before Shutdown stops the workers or does nothing.
                    lock (m_lock)
                    {
                        if (isDisposed())
                        {
                            return;
                        }
                        removeWorkersIfNecessary();

                        // Uses the config saved by Startup, so later changes to the caller's object
                        // do not affect new workers.
                        fillupWorkersIfNeccessarySynced(m_notesConfig);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LOG_WARNING(ATLogEventType.IGNORE, "NotesThreadpoolController._onWatchdogTimer_Elapsed", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
                }
                finally
                {
                    m_timerElapsedReentranceLock.ExitWriteLock();
                }
            }
        }

        private Boolean isWorkerThreadAlive(NotesWorkerThread a_notesThreadPoolWorker)
        {
            return null != a_notesThreadPoolWorker && a_notesThreadPoolWorker.IsAlive();
        }

        #region Methods
        /// <summary>
        /// Add a job to the jobqueue.
        /// This queue is processed by a concurrent controller.
        /// </summary>
        /// <remarks> Absolutely use try+catch</remarks>
        public void AddJob(NotesSearchJob a_job)
        {
            try
            {
                lock (m_lock)
                {
                    // Checked under m_lock, the same lock Shutdown uses to set m_disposed, so a
                    // job cannot slip into a closed queue.
                    if (isDisposed())
                    {
                        //needs to be called within lock
                        a_job.SetSignalFinished();
                        return;
                    }
                    // Any failed add, including a failed signal, finishes the job so its waiter is
                    // released.
                    if (!m_queue.AddJob(a_job))
                    {
                        //needs to be called within lock
                        a_job.SetSignalFinished();
                    }
                }
            }
            catch
            {
                //Nothing to do
                try
                {
                    // Also releases the waiter after an exception; SetSignalFinished does nothing
                    // if it already ran.
                    a_job.SetSignalFinished();
                }
                catch
                {
                    //Nothing to do
                }
            }
        }


        /// <summary>
        /// Clones the configuration and starts the threadpool
        /// </summary>
        public void Startup(NotesDBConfig a_notesConfig, string a_nameForLog)
        {
            NotesDBConfig notesconfig = null;
            if (null != a_notesConfig)
            {
                // Cloned so runtime changes to the caller's config cannot reach the workers.
                notesconfig = a_notesConfig.Clone();
            }

            m_nameForLog = a_nameForLog;

            lock (m_lock)
            {
                if (isDisposed())
                {
                    return;
                }
                m_notesConfig = notesconfig;

                // Workers are started under m_lock, so a parallel Shutdown either sees them all or
                // runs before any start.
                fillupWorkersIfNeccessarySynced(notesconfig);

                // The timer is created after the workers exist, so the first tick only replaces
                // dead ones; under m_lock too, so a parallel Shutdown disposes it.
                if (createWatchdogTimer(m_workerLock))
                {
                    setTimerActive(true);
                }
            }
        }
        /// <summary>
        /// Stops all worker threads and the timer
        /// </summary>
        ///<remarks>Do not use lock to that may end in a deadlock</remarks>
        public void Shutdown()
        {
            try
            {
                Logger.LOG_DEBUGHIGH("NotesThreadpoolController.Shutdown", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Stopping..."));

                // Quick check outside the lock, repeated inside so only one caller performs the
                // shutdown.
                if (m_disposed)
                {
                    //Do nothing.
                    return;
                }

                lock (m_lock)
                {
                    if (m_disposed)
                    {
                        //Do nothing.
                        return;
                    }

                    m_disposed = true;

                    // Closing the queue finishes pending jobs and wakes workers before they are
                    // told to stop.
                    m_queue.Close();
                }

                // The timer is disposed before the workers are joined, so the watchdog does not
                // start new workers during shutdown.
                disposeTimer(m_workerLock);

                shutdownWorkersSynced();

                Logger.LOG_DEBUGHIGH("NotesThreadpoolController.Shutdown", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Stopped!"));
            }
            catch (Exception ex)
            {
                Logger.LOG_WARNING(ATLogEventType.IGNORE, "NotesThreadpoolController.Shutdown", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
            }
        }

        #endregion Methods

        #region gets/sets
        /// <summary>
        /// Gives the number of jobs in the queue
        /// </summary>
        public Int32 QueueCount
        {
            get
            {
                try
                {
                    return m_queue.Count;
                }
                catch
                {
                }

                return 0;
            }
        }
        #endregion gets/sets

        private void shutdownWorkersSynced()
        {
            shutdownIndexWorkersSynced();
            shutdownSearchWorkersSynced();
            shutdownJobTypeAllWorkersSynced();
        }

        private void fillupWorkersIfNeccessarySynced(NotesDBConfig a_config)
        {
            fillupIndexWorkersIfNeccessarySynced(a_config);
            fillupSearchWorkersIfNeccessarySynced(a_config);
            fillupJobTypeAllWorkersIfNeccessarySynced(a_config);
        }

        private void removeWorkersIfNecessary()
        {
            removeIndexWorkersIfNecessary();
            removeSearchWorkersIfNecessary();
            removeJobTypeAllWorkersIfNecessarySynced();
        }

        private void shutdownIndexWorkersSynced()
        {
            shutdownWorkersSynced(ref m_indexWorkers);
        }

        private void fillupIndexWorkersIfNeccessarySynced(NotesDBConfig a_config)
        {
            fillupWorkersIfNecessarySynced(NotesJobType.IndexSearch, ref m_indexWorkers, m_indexWorkerCount, a_config);
        }

        private void removeIndexWorkersIfNecessary()
        {
            removeWorkersIfNecessarySynced(ref m_indexWorkers);
        }

        private void shutdownSearchWorkersSynced()
        {
            shutdownWorkersSynced(ref m_searchWorkers);
        }

        private void fillupSearchWorkersIfNeccessarySynced(NotesDBConfig a_config)
        {
            fillupWorkersIfNecessarySynced(NotesJobType.Search, ref m_searchWorkers, m_searchWorkerCount, a_config);
        }

        private void removeSearchWorkersIfNecessary()
        {
            removeWorkersIfNecessarySynced(ref m_searchWorkers);
        }

        private void shutdownJobTypeAllWorkersSynced()
        {
            shutdownWorkersSynced(ref m_jobTypeAllWorkers);
        }

        private void fillupJobTypeAllWorkersIfNeccessarySynced(NotesDBConfig a_config)
        {
            fillupWorkersIfNecessarySynced(NotesJobType.None, ref m_jobTypeAllWorkers, m_jobTypeAllWorkerCount, a_config);
        }

        private void removeJobTypeAllWorkersIfNecessarySynced()
        {
            removeWorkersIfNecessarySynced(ref m_jobTypeAllWorkers);
        }

        /// <summary>
        /// Extends the given thread pool with further threads to the designated number requested.
        /// </summary>
        /// <param name="workers">the worker collection</param>
        /// <param name="a_workerCount">the number of workers to be active</param>
        private void fillupWorkersIfNecessarySynced(NotesJobType jobType, ref List<NotesWorkerThread> workers, Int32 a_workerCount, NotesDBConfig a_config)
        {
            lock (m_workerLock)
            {
                if (null == workers)
                {
                    workers = new List<NotesWorkerThread>();
                }

                //Start additional Threads if wanted
                while (workers.Count < a_workerCount)
                {
                    // Workers are only added here, never trimmed; a list above a_workerCount keeps
                    // its extras.
                    workers.Add(new NotesWorkerThread(jobType, m_queue, a_config, m_logger, m_nameForLog));
                }
            }
        }

        /// <summary>
        /// Checks the workers thread state and removes dead threads
        /// </summary>
        private void removeWorkersIfNecessarySynced(ref List<NotesWorkerThread> workers)
        {
            lock (m_workerLock)
            {

                if (null == workers)
                {
                    workers = new List<NotesWorkerThread>();
                    return;
                }                

                int workerCount = workers.Count;
                if (workerCount < 1)
                {
                    return;
                }

                Int32 removed = 0;
                // Rebuilds the list from living workers instead of removing in place during
                // iteration.
                List<NotesWorkerThread> workerCopy = workers;
                workers = new List<NotesWorkerThread>();
                foreach (NotesWorkerThread tableEntity in workerCopy)
                {
                    if (!isWorkerThreadAlive(tableEntity))
                    {
                        tableEntity.Close();
                        removed++;
                    }
                    else
                    {
                        workers.Add(tableEntity);
                    }
                }

                if (removed > 0)
                {
                    Logger.TRACE(() =>
                    {
                        string traceMsg = $"NotesThreadpoolController.removeWorkersIfNecessary: workers removed({removed})";
                        return VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, traceMsg);
                    });
                }


                // If at least one worker survived, the session counts as working again and the
                // counter restarts.
                if (removed < workerCount)
                {
                    //reset
                    m_removedWorkersInLastCheck = 0;
                }
                else
                {
                    m_removedWorkersInLastCheck += removed;
                }

                // With 5 search workers, dead on every 30 s tick, the sum passes 150 at the 31st
                // straight tick, after about 15 minutes.
                if (m_removedWorkersInLastCheck > 30 * workerCount)
                {
                    // unstable notes session -> exit
                    Logger.ERROR(VDFormatStringWithPrefix.GetStringWithPrefix(
                            m_nameForLog,@"NotesThreadpoolController.checkWorkerThreads: " +
                                          @"Unreliable Notes session and workers. " +
                                          @"Please check your notes configuration. " +
                                          @"Closing data source for restart."));
                    // Ends the whole process, not just this pool, inside the worker lock.
                    Environment.Exit(0);
                }
            }

        }

        private void shutdownWorkersSynced(ref List<NotesWorkerThread> workers)
        {
            if (null == workers)
            {
                return;
            }

            lock (m_workerLock)
            {
                //all threads should be closed
                workers.ForEach((NotesWorkerThread a_worker) =>
                {
                    // All workers are told to stop first, then joined, so they shut down in
                    // parallel instead of one after another.
                    a_worker.BeginShutdown();
                });
            }

            lock (m_workerLock)
            {
                workers.ForEach((NotesWorkerThread a_worker) =>
                {
                    a_worker.Join();
                });
            }
            // Outside the lock, so the list must not be changed by the watchdog at the same time.
            workers.Clear();
        }

        /// <summary>
        /// Gets the Logger
        /// </summary>
        protected IATLoggingEx Logger
        {
            get
            {
                return m_logger ?? Log.NotesCommon;
            }
        }
    }
}
