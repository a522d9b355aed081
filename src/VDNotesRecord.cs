/*
 * Presents one Notes document as a record whose values are looked up by column name. TryGetValue
 * first answers the special keys UniversalID, NotesID, NotesURL and hasPhoto from document
 * properties. It then reads ordinary items through HasItem and GetItemValue and turns the returned
 * arrays into an IVDValue, trimming and filtering each string through the record filter.
 * VDNotesRecordRestricted adds a gate in front of that lookup so that only requested column names
 * are served, and AddValue only logs.
 */
using CALBEREL.Atlas.VDir.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public class VDNotesRecord : IVDRecord
    {
        #region Members
        /// <summary>
        /// Set in each constructor, which creates a filter named after the log name when none is
        /// given.
        /// </summary>
        private VDNotesRecordFilter m_recordFilter = null;
        private readonly string m_nameForLog;

        // Abstraction of the IATLog provides the possibility to test the VDirAdaper wihout Domino.
        protected readonly CALBEREL.Atlas.Log.IATLog m_logger;
        #endregion

        #region Properties

        /// <summary>
        /// Must be set before lookups give values; the first constructor leaves it null, so
        /// TryGetValue returns false until it is assigned.
        /// </summary>
        public VDNotesDocument NotesDoc { get; set; }

        public VDNotesRecordFilter RecordFilter
        {
            get { return m_recordFilter; }
            private set { m_recordFilter = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Builds a record without a document, for NotesDoc to be assigned later; a null logger
        /// falls back to the shared Notes log.
        /// </summary>
        public VDNotesRecord(VDNotesRecordFilter a_filter, Atlas.Log.IATLog a_logger, string a_nameForLog)
        {
            m_logger = a_logger;
            if (m_logger == null)
                m_logger = Log.NotesCommon;

            m_recordFilter = a_filter;
            if (m_recordFilter == null)
                m_recordFilter = new VDNotesRecordFilter(a_nameForLog) { Logger = m_logger };

            m_nameForLog = a_nameForLog;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null document; m_nameForLog is set before the default
        /// filter is built, so the filter gets the given name.
        /// </summary>
        public VDNotesRecord(VDNotesDocument a_notesDocument, VDNotesRecordFilter a_filter, Atlas.Log.IATLoggingEx a_logger, string a_nameForLog)
        {
            if (a_notesDocument == null)
                throw new ArgumentNullException("VDNotesRecord(arg VDNotesDocument==null).");
            NotesDoc = a_notesDocument;

            m_logger = a_logger;
            if (m_logger == null)
                m_logger = Log.NotesCommon;

            m_nameForLog = a_nameForLog;

            m_recordFilter = a_filter;
            if (m_recordFilter == null)
                m_recordFilter = new VDNotesRecordFilter(m_nameForLog) { Logger = m_logger };
        }

        /// <summary>
        /// An argument that is not a VDNotesDocument becomes null through the cast and so throws;
        /// the log name is empty.
        /// </summary>
        public VDNotesRecord(object a_notesDocument, VDNotesRecordFilter a_filter, Atlas.Log.IATLoggingEx a_logger)
            : this(a_notesDocument as VDNotesDocument, a_filter, a_logger, string.Empty)
        { }
        #endregion

        #region Methods

        #region IVDRecord

        #region private
        /// <summary>
        /// Returns true for string, double and object arrays even when nothing was added, and false
        /// for any other type or on an exception, which is logged; values added before the
        /// exception stay. Example: {" a ", null} adds one value, the filtered form of "a".
        /// </summary>
        private bool CreateValuesFromNotesValue(object a_value, ref IVDValue a_vdValue)
        {
            try
            {
                // string[] is tested before object[] because a string array also passes the
                // object[] test through array covariance.
                if (a_value is string[])
                {
                    foreach (string curVal in a_value as string[])
                    {
                        if (curVal != null)
                        {
                            string val = m_recordFilter.FilterString(curVal.Trim());
                            a_vdValue.AddValue(val);
                        }
                    }
                    return true;
                }

                if (a_value is double[])
                {
                    foreach (double curVal in a_value as double[])
                    {
                        // Numbers are added without filtering.
                        a_vdValue.AddValue(curVal);
                    }
                    return true;
                }

                if (a_value is object[])
                {
                    foreach (Object curVal in a_value as object[])
                    {
                        if (curVal != null)
                        {
                            string value = curVal as string;
                            if (value != null)
                            {
                                string val = m_recordFilter.FilterString(value.Trim());
                                a_vdValue.AddValue(val);
                            }
                            else
                            {
                                // Non-string entries are added as objects, without trimming or
                                // filtering.
                                a_vdValue.AddValue(curVal);
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.WARNING(ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true after adding the value when a_key names one of the four special columns,
        /// and false otherwise with a_value untouched, so TryGetValue goes on to the document's
        /// items. These names take precedence over document items with the same name.
        /// </summary>
        private bool TryGetSpecialColumn(string a_key, ref IVDValue a_value)
        {
            bool isSpecialColumn = true;
            switch (a_key)
            {
                case "UniversalID": // Special column UniversalID
                    {
                        string universalID = NotesDoc.ObjectRef.UniversalID;
                        // An empty ID is only logged; the filtered value is still added and the
                        // column counts as found.
                        if (string.IsNullOrEmpty(universalID))
                            Logger.WARNING(m_nameForLog + ", Notes.IDocument.UniversalID == null.");
                        string val = m_recordFilter.FilterUniversalID(universalID);
                        a_value.AddValue(val);
                        break;
                    }
                case "NotesID": // Special column NoteID
                    {
                        string noteID = NotesDoc.ObjectRef.NoteID;
                        if (string.IsNullOrEmpty(noteID))
                            Logger.WARNING(m_nameForLog + ", Notes.IDocument.NoteID == null.");
                        string val = m_recordFilter.FilterNotesID(noteID);
                        a_value.AddValue(val);
                        break;
                    }
                case "NotesURL": // Special column NotesURL
                    {
                        string notesURL = NotesDoc.ObjectRef.NotesURL;
                        if (string.IsNullOrEmpty(notesURL))
                            Logger.WARNING(m_nameForLog + ", Notes.IDocument.NotesURL == null.");
                        string val = m_recordFilter.FilterNotesURL(notesURL);
                        a_value.AddValue(val);
                        break;
                    }
                case "hasPhoto": // Special column Photo indicator
                    {
                        // Always reports no photo, as a boolean value.
                        a_value.AddValue(false);
                        break;
                    }
                default:
                    isSpecialColumn = false;
                    break;
            }

            return isSpecialColumn;
        }
        #endregion

        /// <summary>
        /// Returns false for a null key, a record without a document, or a document without an
        /// object reference. Otherwise a_value is a new value for the key's column: special columns
        /// always return true, and items return true only with at least one value. A missing item
        /// sets a_value to null and returns false. Any exception is logged and gives null and
        /// false.
        /// </summary>
        public virtual bool TryGetValue(object a_key, out IVDValue a_value)
        {
            a_value = null;
            if (a_key == null || NotesDoc == null)
                return false;
            if (NotesDoc.ObjectRef == null)
            {
                Logger.WARNING(m_nameForLog + ", Notes.IDocument == null.");
                return false;
            }
            string akey = a_key.ToString();
            IVDColumn realAtlasColumn = new VDColumn(akey);
            a_value = new VDValue(realAtlasColumn);
            try
            {
                if (TryGetSpecialColumn(akey, ref a_value))
                {
                    return true;
                }

                if (NotesDoc.ObjectRef.HasItem(akey))
                {
                    // An item whose value is not a recognised array type, or that yields no
                    // values, counts as absent, but a_value keeps the value created above, so
                    // callers must go by the return value.
                    if (!CreateValuesFromNotesValue(NotesDoc.ObjectRef.GetItemValue(akey), ref a_value) || a_value.ValueCount == 0)
                    {
                        realAtlasColumn = null; // RealAtlas-Issue
                        return false;
                    }
                    return true;
                }
                a_value = null;
                return false;
            }
            catch (Exception ex)
            {
                Logger.WARNING(String.Format("{0}, {1}", m_nameForLog, ex));
                a_value = null;
            }
            return false;
        }

        /// <summary>
        /// The parameter is ignored; the call goes through the two-argument overload, including any
        /// override of it.
        /// </summary>
        public virtual bool TryGetValue(object a_key, out IVDValue a_value, object a_param)
        {
            return TryGetValue(a_key, out a_value);
        }

        /// <summary>
        /// Records are read-only here, and the value is dropped after the log entry.
        /// </summary>
        public virtual void AddValue(IVDValue a_value)
        {
            Logger.INFO("AddValue(IVDValue) not supported.");
        }
        /// <summary>
        /// Falls back to the shared Notes log when no logger is held.
        /// </summary>
        protected Atlas.Log.IATLog Logger
        {
            get { return m_logger ?? Log.NotesCommon; }
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Serves only the column names in the requested set and answers every other key with false
    /// before the document is touched.
    /// </summary>
    public class VDNotesRecordRestricted : VDNotesRecord
    {
        #region members
            /// <summary>
            /// Each key is checked through its ToString(); the set must be non-null when
            /// TryGetValue runs.
            /// </summary>
            HashSet<string> m_requestedColumns = null;
        #endregion 

        #region Constructors
        public VDNotesRecordRestricted(HashSet<string> a_requestedColumns, VDNotesRecordFilter a_filter, Atlas.Log.IATLog a_logger, string a_nameForLog)
            : base(a_filter, a_logger, a_nameForLog)
        {
            m_requestedColumns = a_requestedColumns;
        }

        /// <summary>
        /// Forwards to the base constructor that takes an object, so a non-document argument throws
        /// ArgumentNullException there.
        /// </summary>
        public VDNotesRecordRestricted(HashSet<string> a_requestedColumns, object a_notesDocument, VDNotesRecordFilter a_filter, Atlas.Log.IATLoggingEx a_logger)
            : base(a_notesDocument as VDNotesDocument, a_filter, a_logger)
        {
            m_requestedColumns = a_requestedColumns;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Example: with the set {"UniversalID"}, asking for "NotesURL" returns false and null even
        /// though it is a special column.
        /// </summary>
        public override bool TryGetValue(object a_key, out IVDValue a_value)
        {
            a_value = null;
            if (a_key == null)
                return false;
            if (!m_requestedColumns.Contains(a_key.ToString()))
                return false;

            return base.TryGetValue(a_key, out a_value);
        }
        #endregion
    }
}
