using System;
using System.Threading;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    /// <summary>
    /// Represents a generic search job to start on a worker thread using a <see cref="NotesThreadpoolController"/>.
    /// </summary>
    public class NotesSearchJob
    {
        /// <summary>
        /// Holds a flag that indicates that this search job is cancelled.
        /// </summary>
        private Boolean m_cancelled = false;

        /// <summary>
        /// Holds the type of job describing in which session the work is done
        /// </summary>
        private NotesJobType m_jobType;

        /// <summary>
        /// Holds the wait handle to set when the job has finished.
        /// </summary>
        private ManualResetEvent m_evCompleted = null;

        /// <summary>
        /// Holds the object that provides the methods to do the work
        /// </summary>
        private INotesSearchWorkerProcess m_searchWorker;

        /// <summary>
        /// Gets the job type
        /// </summary>
        public NotesJobType JobType
        {
            get
            {
                return m_jobType;
            }
        }
        #region Fields
        /// <summary>
        /// A synchronizing object for operations
        /// </summary>
        private readonly Object m_lock = new Object();
        #endregion Fields

        #region Construction/destruction
        /// <summary>
        /// Intializes a new instance of the <see cref="NotesSearchJob"/> class.
        /// </summary>
        /// <param name="a_workMethod">The method that must be executed by this job.</param>
        /// <param name="a_methodParam">The parameter pass to the method that must be executed by this job.</param>
        public NotesSearchJob(NotesJobType jobType,
                         INotesSearchWorkerProcess searchWorker,
                         notesJobWorkerDelegate a_workMethod,
                         Object a_methodParam,
                         Boolean bUseCompletetEvent
                         )
        {
            m_jobType = jobType;
            m_searchWorker = searchWorker;
            WorkMethod = a_workMethod;
            m_cancelled = false;
            // The completed event exists only on request; without it, completion is reported only
            // through the worker.
            if (bUseCompletetEvent)
            {
                m_evCompleted = new System.Threading.ManualResetEvent(false);
            }
            else
            {
                m_evCompleted = null;
            }
            LastException = null;
            WorkMethodParam = a_methodParam;
        }

        public NotesSearchJob(NotesJobType jobType,
                         INotesSearchWorkerProcess searchWorker,
                         notesJobWorkerDelegate a_workMethod,
                         Object a_methodParam
                         )
            : this(jobType, searchWorker, a_workMethod, a_methodParam, false)
        {

        }
        #endregion Construction/destruction

        #region Methods
        /// <summary>
        /// Runs its completion at most once: the first caller marks the job cancelled, sets the
        /// event and completes the worker; later calls just return true.
        /// </summary>
        public Boolean SetSignalFinished()
        {
            // Lock-free check first; it is repeated inside the lock so two racing callers cannot
            // both complete the job.
            if (m_cancelled)
            {
                return true;
            }

            lock (m_lock)
            {
                if (m_cancelled)
                {
                    return true;
                }
                m_cancelled = true;
            }

            Boolean success = true;
            try
            {
                if (null != m_evCompleted)
                {
                    success = m_evCompleted.Set();
                }
            }
            catch
            {
                success = false;
            }


            try
            {
                // Also called when the event was not created, so the worker is always completed;
                // its outcome overwrites the event result.
                m_searchWorker.CompleteOperation();

                success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }
        #endregion Methods

        /// <summary>
        /// Gets a flag that indicates that this search job is cancelled.
        /// </summary>
        public Boolean IsCancelled { get { lock (m_lock) { return m_cancelled; } } }

        /// <summary>
        /// Gets or sets the last exception thrown by this search job.
        /// <para/>
        /// Can be set by code indecating that exception occurred in thread.
        /// </summary>
        public Exception LastException { get; internal set; }

        /// <summary>
        /// Gets a reference of method pointer that should be executed by the threadpool.
        /// </summary>
        internal notesJobWorkerDelegate WorkMethod { get; private set; }

        /// <summary>
        /// Gets or sets the parameter that should be handed over to the job method. 
        /// </summary>
        public Object WorkMethodParam { get; set; }
    }
}
