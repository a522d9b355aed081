namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Filter for notes record values.
    /// </summary>
    public class VDNotesRecordFilter
    {
        /// <summary>
        /// The logger.
        /// </summary>
        protected Atlas.Log.IATLog m_logger;


        /// <summary>
        /// This is the name the owner gave for logging; it is kept as given, even when null.
        /// </summary>
        protected readonly string m_nameForLog;

        /// <summary>
        /// Initializes a new instance of the <see cref="VDNotesRecordFilter"/> class.
        /// </summary>
        /// <param name="a_nameForLog"></param>
        public VDNotesRecordFilter(string a_nameForLog)
            : this(Log.NotesCommon, a_nameForLog)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VDNotesRecordFilter"/> class.
        /// </summary>
        /// <param name="a_logger"></param>
        /// <param name="a_nameForLog"></param>
        public VDNotesRecordFilter(CALBEREL.Atlas.Log.IATLoggingEx a_logger, string a_nameForLog)
        {
            // A null logger falls back to the common notes logger, so m_logger is not null after
            // construction.
            this.m_logger = a_logger;
            if (m_logger == null)
            {
                m_logger = CALBEREL.Atlas.VDir.Adapter.Notes.Log.NotesCommon;
            }
            m_nameForLog = a_nameForLog;
        }

        /// <summary>
        /// Filters a string.
        /// </summary>
        /// <param name="a_notesValue">The string to filter.</param>
        /// <returns></returns>
        public virtual string FilterString(string a_notesValue)
        {
            // The base filter returns every value unchanged; subclasses override these methods to
            // rewrite values.
            return a_notesValue;
        }

        /// <summary>
        /// Filters the universal ID.
        /// </summary>
        /// <param name="a_universalID">The notes universal ID.</param>
        /// <returns></returns>
        public virtual string FilterUniversalID(string a_universalID)
        {
            return a_universalID;
        }

        /// <summary>
        /// Filters the notes ID.
        /// </summary>
        /// <param name="a_notesID">The notes ID.</param>
        /// <returns></returns>
        public virtual string FilterNotesID(string a_notesID)
        {
            return a_notesID;
        }

        /// <summary>
        /// Filters the notes URL.
        /// </summary>
        /// <param name="a_notesURL">The notes URL.</param>
        /// <returns></returns>
        public virtual string FilterNotesURL(string a_notesURL)
        {
            return a_notesURL;
        }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        public Atlas.Log.IATLog Logger
        {
            get
            {
                // The setter accepts null, so the getter falls back to the common logger again.
                return m_logger ?? Log.NotesCommon;
            }
            set
            {
                m_logger = value;
            }
        }
    }
}
