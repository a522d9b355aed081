/*
 * Holds two FIFO lists of search jobs, one for IndexSearch jobs and one for every other job type,
 * each paired with an auto-reset event that is set whenever a job is added. Worker threads call
 * WaitNextJob, which waits on the shared close event and on that type's event, then takes the head
 * job under m_lock. Close marks the queue disposed, detaches both lists under the lock, and
 * finishes every queued job with a closing exception. It then sets the manual-reset close event,
 * which releases all current and later waiters. Adding a Shutdown job closes the queue instead of
 * queuing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    /// <summary>
    /// Describes the collection of jobs that are processed using this class instance
    /// </summary>
    internal class NotesJobQueue
    {
        #region fields

        /// <summary>
        /// A synchronizing object for operations
        /// </summary>
        private readonly Object m_lock = new Object();

        /// <summary>
        /// Manual-reset, so once Close sets it, it stays set and every later WaitAny returns index
        /// 0 at once.
        /// </summary>
        protected ManualResetEvent m_evClose = new ManualResetEvent(false);

        /// <summary>
        /// The flag that indicates if this instance is disposed
        /// </summary>
        private Boolean m_disposed = false;

        /// <summary>
        /// Auto-reset: one Set releases one waiter. Several adds before a wait can collapse into
        /// one signal, which getNextJob makes up for by setting the event again while jobs remain.
        /// </summary>
        protected AutoResetEvent m_evSearch = new AutoResetEvent(false);

        protected AutoResetEvent m_evIndex = new AutoResetEvent(false);

        /// <summary>
        /// Set to null by clearQueue on Close or Clear, and recreated by addJob while the queue is
        /// not disposed.
        /// </summary>
        protected List<NotesSearchJob> m_searchJobs = new List<NotesSearchJob>();

        /// <summary>
        /// Receives only IndexSearch jobs; m_searchJobs takes every other type, None included.
        /// </summary>
        protected List<NotesSearchJob> m_indexJobs = new List<NotesSearchJob>();

        #endregion fields

        #region Construction/destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="NotesJobQueue"/> class that contains search jobs 
        /// </summary> 
        public NotesJobQueue()
        {
        }

        #endregion Construction/destruction

        #region Methods

        /// <summary>
        /// Not locked; concurrent callers may both pass the disposed check, and clearing twice is
        /// harmless because the second pass finds null queues, before or under the lock.
        /// </summary>
        public void Close()
        {
            if (m_disposed)
            {
                return;
            }

            m_disposed = true;

            clearIndexQueue();
            clearSearchQueue();

            try
            {
                m_evClose.Set();
            }
            catch
            {
            }
        }

        public Boolean IsDisposed()
        {
            return m_disposed == true;
        }

        public Boolean IsClosed()
        {
            return m_disposed == true;
        }

        /// <summary>
        /// Routes by the job's own JobType; a null job is refused with false.
        /// </summary>
        public Boolean AddJob(NotesSearchJob a_job)
        {
            if (null == a_job)
            {
                return false;
            }

            return addJob(a_job.JobType, a_job);
        }

        /// <summary>
        /// Returns null on timeout or wait failure. For example, with a timeout of 500 and no add,
        /// WaitAny returns WaitTimeout and this returns null. After Close the close event wakes the
        /// caller, and getNextJob finds null lists and returns null.
        /// </summary>
        public NotesSearchJob WaitNextJob(NotesJobType what, Int32 a_timeout)
        {
            int waitResult = waitNextJob(what, a_timeout);
            if (NotesWaitResult.WaitFailed == waitResult)
            {
                // An error occurred
                return null;
            }

            if (NotesWaitResult.WaitTimeout == waitResult)
            {
                // No data available
                return null;
            }

            //Get a job 
            return getNextJob(what);
        }

        /// <summary>
        /// Sums two separately locked reads, so concurrent adds or takes can fall between them.
        /// </summary>
        public Int32 Count { get { return getIndexCount() + getSearchCount(); } }

        /// <summary>
        /// Any type other than IndexSearch is counted against the search list.
        /// </summary>
        public Int32 GetCount(NotesJobType what)
        {
            if (NotesJobType.IndexSearch == what)
            {
                return getIndexCount();
            }
            return getSearchCount();
        }

        /// <summary>
        /// Unlike Close this leaves m_disposed false, so addJob recreates the lists afterwards;
        /// queued jobs are still finished with the closing exception.
        /// </summary>
        public void Clear()
        {
            clearIndexQueue();
            clearSearchQueue();
        }
        #endregion Methods

        private Int32 getSearchCount()
        {
            return getCount(m_searchJobs);
        }

        private Int32 getIndexCount()
        {
            return getCount(m_indexJobs);
        }

        private Boolean setSearchSignal()
        {
            return setSignal(m_evSearch);
        }

        private Boolean setIndexSignal()
        {
            return setSignal(m_evIndex);
        }

        private Boolean clearSearchQueue()
        {
            return clearQueue(ref m_searchJobs);
        }

        private Boolean clearIndexQueue()
        {
            return clearQueue(ref m_indexJobs);
        }

        private static Boolean setSignal(AutoResetEvent signal)
        {
            if (null == signal)
            {
                return false;
            }

            try
            {
                return signal.Set();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The list is detached under the lock, but its jobs are finished outside it, so
        /// SetSignalFinished and CompleteOperation run without holding m_lock. The ref parameter
        /// lets the null reach the field itself.
        /// </summary>
        private Boolean clearQueue(ref List<NotesSearchJob> a_queue)
        {
            if (null == a_queue)
            {
                return true;
            }

            List<NotesSearchJob> saveCopy;
            lock (m_lock)
            {
                saveCopy = a_queue;
                a_queue = null;
            }
            // Another caller may have detached the list between the unlocked check and the lock.
            if (null == saveCopy)
            {
                return true;
            }
            foreach (NotesSearchJob job in saveCopy)
            {
                try
                {
                    //Indicate waithandle, VDirAdapterNotesException
                    job.LastException = new VDirAdapterNotesException(
                                                ResXNotesCommon.Ids_Exception_ThreadPoolClosingObj);

                    // Sets the job's completion event, if it has one, so a caller waiting on it
                    // stops waiting.
                    job.SetSignalFinished();
                }
                catch
                {
                    //For-each
                }
            }

            saveCopy.Clear();

            return true;
        }

        private Int32 getCount(List<NotesSearchJob> a_queue)
        {
            lock (m_lock)
            {
                if (null == a_queue)
                {
                    return 0;
                }

                return a_queue.Count;
            }
        }

        /// <summary>
        /// Takes jobs first in, first out, from the head.
        /// </summary>
        private NotesSearchJob getNextJob(AutoResetEvent signal, List<NotesSearchJob> queue)
        {
            NotesSearchJob job = null;
            lock (m_lock)
            {
                if (null == queue)
                {
                    return null;
                }

                if (queue.Count < 1)
                {
                    return null;
                }

                job = queue.First();
                queue.RemoveAt(0);

                // Sets the event again so another waiting worker wakes for the remaining jobs.
                if (queue.Count > 0)
                {
                    setSignal(signal);
                }
            }

            return job;
        }

        private Boolean addJob(NotesSearchJob job, AutoResetEvent signal, ref List<NotesSearchJob> queue)
        {
            if (null == job)
            {
                return false;
            }

            if (null == signal)
            {
                return false;
            }

            Boolean success = false;
            lock (m_lock)
            {
                // A queue closed meanwhile takes no job: Close has finished its jobs already, so
                // the caller finishes this one.
                if (m_disposed)
                {
                    return false;
                }
                if (null == queue)
                {
                    queue = new List<NotesSearchJob>();
                }

                queue.Add(job);

                // The add reports the result of setting the event; the job stays queued even if
                // that fails.
                success = setSignal(signal);
            }

            return success;
        }

        /// <summary>
        /// A Shutdown job is finished here and closes the queue, returning true. A job refused
        /// because the queue is disposed is also finished here, so its waiter is released.
        /// </summary>
        private Boolean addJob(NotesJobType what, NotesSearchJob job)
        {
            if (NotesJobType.Shutdown == what)
            {
                finishJob(job);
                Close();
                return true;
            }

            // This unlocked check is repeated under the lock in the three-argument addJob.
            if (m_disposed)
            {
                finishJob(job);
                return false;
            }

            if (NotesJobType.IndexSearch == what)
            {
                return addJob(job, m_evIndex, ref m_indexJobs);
            }

            return addJob(job, m_evSearch, ref m_searchJobs);
        }

        private NotesSearchJob getNextJob(NotesJobType what)
        {
            try
            {
                // Get next job from queue 
                if (NotesJobType.IndexSearch == what)
                {
                    return getNextJob(m_evIndex, m_indexJobs);
                }

                return getNextJob(m_evSearch, m_searchJobs);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Int32 waitNextJob(NotesJobType what, Int32 nMilliSeconds)
        {
            Int32 waitResult;

            if (NotesJobType.IndexSearch == what)
            {
                waitResult = waitNextJob(m_evClose, m_evIndex, nMilliSeconds);
            }
            else
            {
                waitResult = waitNextJob(m_evClose, m_evSearch, nMilliSeconds);
            }

            return waitResult;
        }

        /// <summary>
        /// WaitAny returns the index of a signaled handle: 0 for close, 1 for the job event. When
        /// both are set, the lower index wins, so close takes priority.
        /// </summary>
        private static Int32 waitNextJob(ManualResetEvent evClose, AutoResetEvent ev, Int32 nMilliSeconds)
        {
            if (null == ev)
            {
                return NotesWaitResult.WaitFailed;
            }

            try
            {
                return WaitHandle.WaitAny(new WaitHandle[] { evClose, ev }, nMilliSeconds);
            }
            catch
            {
                return NotesWaitResult.WaitFailed;
            }
        }

        /// <summary>
        /// Exceptions from finishing are swallowed so that adding or closing still proceeds.
        /// </summary>
        private static void finishJob(NotesSearchJob job)
        {
            if (null == job)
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
