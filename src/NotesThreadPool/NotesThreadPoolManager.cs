/*
 * Keeps a configured number of pool workers serving one shared task queue, and replaces workers
 * that have died. Init stores the config, creates workers up to the count and arms a one-shot
 * watchdog timer. Fifteen seconds after each run, the watchdog drops dead workers, tops the list
 * back up and rearms itself. AddTask feeds the queue only between Init and DeInit. DeInit rejects
 * new tasks, releases queued ones, disarms the watchdog and stops every worker. Wherever both
 * locks are held, m_lock is taken first and m_lockWorker second.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    public class NotesThreadPoolManager
    {
        #region private members

        private readonly int m_workerCount = DefaultMax_Workers;

        private const int DefaultMax_Workers = 5;

        /// <summary>
        /// Starts true, so tasks are rejected until Init. It is read and written under m_lock by
        /// AddTask, Init, DeInit and the watchdog, which makes it their shared on/off switch.
        /// </summary>
        private bool IsStoppingOrStopped = true;
        private readonly object m_lock = new object();
        /// <summary>
        /// Guards m_workerList; DeInit stops the workers under this lock alone, after it has
        /// released m_lock.
        /// </summary>
        private readonly object m_lockWorker = new object();
        private readonly List<NotesThreadPoolWorker> m_workerList = new List<NotesThreadPoolWorker>();
        private readonly NotesThreadPoolQueue m_queue = new NotesThreadPoolQueue();
        private NotesDBConfig m_notesConfig = null;

        private readonly Timer m_watchDogtimer;

        private static readonly TimeSpan WatchDogTimerIntervall = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Running total of workers removed across consecutive checks that each left the list
        /// empty; removeDeadWorkers uses it to decide when to exit the process.
        /// </summary>
        private int m_removedWorkersInLastCheck = 0;

        private string m_nameForLog = "";

        private readonly IATLoggingEx m_logger = null;
        #endregion

        #region public methods

        public NotesThreadPoolManager(IATLoggingEx a_logger)
            : this(NotesThreadPoolManager.DefaultMax_Workers, a_logger)
        {
        }
        public NotesThreadPoolManager(int a_workerCount, IATLoggingEx a_logger)
        {
            this.m_workerCount = a_workerCount;
            // Created with no due time, so the callback does not run until InitWatchDog arms it.
            this.m_watchDogtimer = new Timer(new TimerCallback(CheckWorkerThreads));
            this.m_nameForLog = string.Empty;
            this.m_logger = a_logger;
            if (this.m_logger == null)
            {
                this.m_logger = Log.NotesCommon;
            }

        }

        /// <summary>
        /// While stopped or stopping, the task is rejected. The rejection is caught here rather
        /// than passed on, and the caller is released through CompletedEvent instead, with
        /// LastException left as it was.
        /// </summary>
        public void AddTask(NotesThreadPoolTask a_task)
        {
            try
            {
                lock (this.m_lock)
                {
                    if (this.IsStoppingOrStopped)
                    {
                        throw new VDirAdapterNotesException(ResXNotesCommon.Ids_Exception_ThreadPoolClosingObj);
                    }

              
                    // The flag check and the enqueue happen under the same lock DeInit uses. So
                    // every task is either queued before DeInit's Clear, which then releases it,
                    // or rejected; none lands in the queue afterwards.
                    this.m_queue.AddTask(a_task);
              
                }
            }
            catch
            {
                try
                {
                    a_task.CompletedEvent.Set();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A second Init while running returns at once and keeps the first config and log name. An
        /// Init after DeInit builds a fresh set of workers, because DeInit emptied the list.
        /// </summary>
        public void Init(NotesDBConfig a_notesConfig, string a_nameForLog)
        {
            lock (this.m_lock)
            {
                if (IsStoppingOrStopped == false)
                {
                    return;
                }

                m_notesConfig = a_notesConfig;
                this.m_nameForLog = a_nameForLog;

                InitOrRefreshWorkers(m_notesConfig, m_workerCount);
                InitWatchDog();

                // Cleared last and still inside the lock, so AddTask and a watchdog run only see
                // the running state once the workers and the timer are in place.
                this.IsStoppingOrStopped = false;
            }
        }

        public void DeInit()
        {
            try
            {

                Log.NotesCommon.LOG_DEBUGHIGH("NotesThreadPoolManager.Stop", VDFormatStringWithPrefix.GetStringWithPrefix(this.m_nameForLog, "Stopping..."));
                lock (this.m_lock)
                {
                    // Setting the flag and clearing the queue under one lock means AddTask rejects
                    // from here on and the watchdog neither refreshes nor rearms. Clear signals
                    // each queued task with a closing exception.
                    this.IsStoppingOrStopped = true;
                    this.m_queue.Clear();
                }

                // A watchdog run in progress held m_lock until it was done, and later runs see the
                // flag and do not rearm, so disarming here leaves the watchdog off.
                DeinitWatchDog();

                lock (this.m_lockWorker)
                {
                    // Every worker is told to stop before any is waited on, so they wind down in
                    // parallel and the total wait is about that of the slowest worker, not the
                    // sum.
                    m_workerList.ForEach(a_worker => a_worker.BeginStop());
                    m_workerList.ForEach(a_worker => a_worker.WaitForStop());
                    m_workerList.Clear();
                }

                Logger.LOG_DEBUGHIGH("NotesThreadPoolManager.Stop", VDFormatStringWithPrefix.GetStringWithPrefix(this.m_nameForLog, "Stopped!"));
            }
            catch (Exception ex)
            {
                Logger.LOG_WARNING("NotesThreadPoolManager.Stop", ex);
            }
        }

        public int QueueCount
        {
            get
            {
                try
                {
                    // Any exception from the queue is swallowed and reported as 0.
                    return this.m_queue.Count;
                }
                catch
                {
                }
                return 0;
            }
        }

        #endregion

        #region private methods

        void InitWatchDog()
        {
            // One-shot: with an infinite period the timer fires once, and CheckWorkerThreads
            // rearms it after each run.
            this.m_watchDogtimer.Change(NotesThreadPoolManager.WatchDogTimerIntervall, Timeout.InfiniteTimeSpan);
        }

        void DeinitWatchDog()
        {
            this.m_watchDogtimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Runs once per arm and rearms itself in finally, so a failing check never stops the
        /// watchdog. It checks and rearms under the lock that DeInit stops under, so after DeInit
        /// it neither starts workers nor rearms.
        /// </summary>
        void CheckWorkerThreads(object a_state)
        {
            try
            {
                lock (this.m_lock)
                {
                    if (this.IsStoppingOrStopped)
                    {
                        return;
                    }
                    removeDeadWorkers();

                    InitOrRefreshWorkers(m_notesConfig, this.m_workerCount);
                }
            }
            catch (Exception ex)
            {
                this.Logger.LOG_WARNING(ATLogEventType.WARNING, "NotesThreadPoolManager.CheckWorkerThreads", VDFormatStringWithPrefix.GetStringWithPrefix(this.m_nameForLog, ex.ToString()));
            }
            finally
            {
                lock (this.m_lock)
                {
                    if (this.IsStoppingOrStopped == false)
                    {
                        this.m_watchDogtimer.Change(NotesThreadPoolManager.WatchDogTimerIntervall, Timeout.InfiniteTimeSpan);
                    }
                }
            }
        }

        bool IsWorkerThreadAlive(NotesThreadPoolWorker a_notesThreadPoolWorker)
        {
            // A null entry counts as dead, so removeDeadWorkers drops it too.
            if (a_notesThreadPoolWorker == null)
            {
                return false;
            }
            if (a_notesThreadPoolWorker.IsAlive() == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only grows the list up to the target count and never removes extra workers; each new
        /// worker is given the shared queue, the config, the logger and the log name.
        /// </summary>
        void InitOrRefreshWorkers(NotesDBConfig a_config, int a_workerCount)
        {
            lock (m_lockWorker)
            {
                while (this.m_workerList.Count < a_workerCount)
                {
                    m_workerList.Add(new NotesThreadPoolWorker(this.m_queue, a_config, this.m_logger, this.m_nameForLog));
                }
            }
        }

        void removeDeadWorkers()
        {
            lock (m_lockWorker)
            {
                int removed = 0;

                // Walking backwards keeps the indexes not yet visited valid while RemoveAt shifts
                // later entries down.
                for (int i = m_workerList.Count - 1; i >= 0; i--)
                {
                    if (IsWorkerThreadAlive(m_workerList[i]) == false)
                    {
                        m_workerList.RemoveAt(i);
                        removed++;
                    }
                }

                if (removed > 0)
                {
                    this.Logger.TRACE(() =>
                    {
                        string s = $"NotesThreadPoolManager.removeDeadWorkers workers removed({removed})";
                        return VDFormatStringWithPrefix.GetStringWithPrefix(this.m_nameForLog, s);
                    });
                }

                // The running total resets whenever some workers are still alive after removal and
                // only grows when every worker was removed.
                if (m_workerList.Count > 0)
                {
                    m_removedWorkersInLastCheck = 0;
                }
                else
                {
                    m_removedWorkersInLastCheck += removed;
                }

                // Exits the process once more than 30 times the worker count were removed in checks
                // that left no worker alive; with 5 workers that means more than 150.
                if (m_removedWorkersInLastCheck > 30 * m_workerCount)
                {
                    Logger.ERROR(VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "NotesThreadPoolManager.CheckWorkerThreads: "
                                                                                    + "Unreliable Notes session and workers. "
                                                                                    + "Please check your notes configuration. Closing data source for restart."));

                    System.Environment.Exit(0);

                }
            }
        }
        #endregion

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
    }
}
