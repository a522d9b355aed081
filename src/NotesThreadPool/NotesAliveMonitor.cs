/*
 * Periodically probes a Notes database by opening a session and reading its first document, then
 * publishes the result as an alive state together with the time and the exception of the last
 * check. A one-shot timer drives the probes. Start arms it, and each elapsed callback runs
 * CheckState and then rearms the timer for the check interval while the running flag is set. As a
 * result probes never overlap, and the gap between two probe starts is the probe's duration plus
 * the interval. State changes are raised through NotesAliveStateChanged on the timer's callback
 * thread. Start must come first, because it supplies the config the probe reads.
 */
using System;
using System.Timers;
using CALBEREL.Atlas.VDir.Adapter.Notes.AliveMonitor;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{


    public class NotesAliveMonitor : IDisposable
    {
        private const int Default_CheckTimeInMs = 60000;
        private const int First_CheckTimeInMs = 2000;

        #region Private Members

        private Timer m_timer;

		/// <summary>
		/// Stays NotChecked until the first probe finishes; from then on CheckState only ever sets
		/// Alive or Error.
		/// </summary>
		private eNotesAliveState m_state = eNotesAliveState.NotChecked;

        private bool m_isRunning = false;

        NotesDBConfig m_notesConfig = null;



        #endregion

        #region Public Properties

        public eNotesAliveState State
        {
            get
            {
                return this.m_state;
            }

            // Raises the event only when the value actually changes, passing the old and new
            // state; a handler exception is swallowed so it cannot disturb the probe that set the
            // state.
            private set
            {
                eNotesAliveState old = this.m_state;
                m_state = value;
                if (old != this.m_state)
                {
                    try
                    {
                        if (null != this.NotesAliveStateChanged)
                        {
                            this.NotesAliveStateChanged(this, new NotesAliveStateChangedEventArgs(old, this.m_state));
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        public Exception LastException
        {
            get;
            private set;
        }

        public DateTime LastCheckTime
        {
            get;
            private set;
        }

        #endregion

        #region Public Events

        public event EventHandler<NotesAliveStateChangedEventArgs> NotesAliveStateChanged;

        #endregion

        #region CTOR / finalize

        /// <summary>
        /// Pause in ms between the end of one probe and the next; the default constructor passes
        /// 60000.
        /// </summary>
        int m_checkTimeInMs = 30000;

        public NotesAliveMonitor(int a_checkTimeInMs)
        {
            this.m_checkTimeInMs = a_checkTimeInMs;
            this.InitTimer();

        }

        public NotesAliveMonitor()
            : this(Default_CheckTimeInMs)
        {
        }

        #endregion

        #region private methods


        /// <summary>
        /// AutoReset is off, so each arm fires once. The 2000 ms first interval is replaced by the
        /// check interval after the first probe, and since this runs only from the constructor, a
        /// later Start does not restore it.
        /// </summary>
        void InitTimer()
        {
            this.m_timer = new Timer();
            this.m_timer.Interval = First_CheckTimeInMs;
            this.m_timer.Elapsed += new ElapsedEventHandler(m_timer_Elapsed);
            this.m_timer.AutoReset = false;
        }

        void m_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                CheckState();
            }
            catch (Exception)
            {

            }
            finally
            {
                // Rearming in finally keeps probing alive after a failed probe; once Stop has
                // cleared the flag the timer is not restarted.
                if (this.m_isRunning)
                {
                    this.m_timer.Interval = this.m_checkTimeInMs;
                    this.m_timer.Start();
                }
            }
        }

        void CheckState()
        {
            eNotesAliveState state = eNotesAliveState.Error;
            Exception lastException = null;
            try
            {
                // A failing attempt is retried at once with no delay. Attempts 1 and 2 are
                // swallowed and attempt 3 rethrows, so three failures in a row give Error.
                int retryCount = 0;
                while (true)
                {
                    try
                    {
                        retryCount++;


                        using (VDNotesSession session = VDNotesSession.Create(this.m_notesConfig.Password))
                        {
                            using (IVDNotesDocEnumerable enumerable = VDNotesEnumeratorFactory.CreateDocumentEnumerator(session, m_notesConfig, null))
                            {
                                var enumerator = enumerable.GetDocEnumerator(0);
                                enumerator.MoveNext();
                                var doc = enumerator.Current;
                                // An empty database counts as a failure, so Alive means documents
                                // could actually be read, not just that a session opened.
                                if (doc == null)
                                {
                                    throw new VDirAdapterNotesException(ResXNotesCltExport.Ids_Exception_ContainsNoDocumentsObj);
                                }
                            }
                        }

                        state = eNotesAliveState.Alive;

                        break;
                    }
                    catch
                    {
                        if (retryCount > 2)
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lastException = ex;
                Log.NotesCommon.LOG_ERROR("NotesAliveMonitor.CheckState()", ex);
                state = eNotesAliveState.Error;
            }
            finally
            {
                // State is assigned last so that change handlers already see the matching
                // LastCheckTime and LastException; after a success LastException goes back to
                // null.
                this.LastCheckTime = DateTime.Now;
                this.LastException = lastException;
                this.State = state;
            }
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Stopping first lets Start act as a restart with a new config. If the monitor has run
        /// before, the first probe comes after the check interval rather than after 2000 ms.
        /// </summary>
        public void Start(NotesDBConfig a_config)
        {
            this.Stop();
            this.m_notesConfig = a_config;
            this.m_isRunning = true;
            this.m_timer.Start();

        }

        /// <summary>
        /// A probe already in progress is not interrupted by this.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.m_timer.Stop();
                this.m_isRunning = false;
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            try
            {
                this.Stop();
                this.m_timer.Dispose();
            }
            catch
            {
            }
        }
        #endregion

    }
}
