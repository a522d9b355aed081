/*
 * Wraps a Domino COM session opened with a password and gives access to databases and views
 * through it. Create is the only way to build one: it rejects an empty password and turns a COM
 * failure into an adapter exception saying the client is not installed. Opening a session also
 * stores the Notes version and build version in NotesInfos, which the app version strategy writes
 * into records. Dispose releases the COM object, and the finalizer calls Dispose if it was not
 * called.
 */
using System;

using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public class VDNotesSession : IDisposable
    {
        public NotesSession Session { get; private set; }

        private readonly string m_nameForLog;

        #region Constructor

        private VDNotesSession(string a_password, string a_nameForLog)
        {
            m_nameForLog = a_nameForLog;

            // Needs an installed Notes client; without one the failure surfaces as a COMException,
            // which Create translates.
            Session = new NotesSessionClass();
            Session.Initialize(a_password);
            InitNotesInfos(Session);
        }

        /// <summary>
        /// A failure to read the versions is ignored, and NotesInfos keeps its earlier values.
        /// </summary>
        private void InitNotesInfos(NotesSession a_session)
        {
            try
            {
                NotesInfos.NotesBuildVersion = a_session.NotesBuildVersion;
                NotesInfos.NotesVersion = a_session.NotesVersion;
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        public static VDNotesSession Create(string a_password, string a_nameForLog = "")
        {
            if (string.IsNullOrEmpty(a_password))
                throw new VDirAdapterNotesException(ResXNotesCltExport.Ids_Exception_NoEmptyPasswordAllowedObj);

            VDNotesSession s = null;

            try
            {
                s = new VDNotesSession(a_password, a_nameForLog);
            }
            catch (System.Runtime.InteropServices.COMException comex)
            {
                // Logged at info level, prefixed with the log name, before the exception is
                // replaced.
                Log.NotesCommon.LOG_INFO(CALBEREL.Atlas.Log.ATLogEventType.No, "VDNotesSession.Create", VDFormatStringWithPrefix.GetStringWithPrefix(a_nameForLog, comex.ToString()));
                throw new VDirAdapterNotesException(ResXNotesCltExport.Ids_Exception_NotesClientNotInstalledObj(comex.Message));
            }
            catch (Exception)
            {
                if (s != null)
                    s.Dispose();
                throw;
            }

            return s;
        }
        #endregion

        #region Get
        /// <summary>
        /// Tries the database first with the last flag false; when that gives null, it tries again
        /// with true and then calls OpenWithFailover if the database is not open. A failed open
        /// sets db to null and ends in the not-available exception. An exception during the open
        /// attempt is only logged at debug level, and db keeps its value. An unopened database is
        /// opened before it is wrapped.
        /// </summary>
        public VDNotesDatabase GetDatabase(string a_servername, string a_databasename)
        {
            NotesDatabase db = null;

            if (db == null)
            {
                db = Session.GetDatabase(a_servername, a_databasename, false);
                if (db == null)
                {
                    db = Session.GetDatabase(a_servername, a_databasename, true);
                    try
                    {
                        bool isOpen = false;
                        if (db.IsOpen == false)
                        {
                            isOpen = db.OpenWithFailover(a_servername, a_databasename);
                        }
                        else
                        {
                            isOpen = true;
                        }

                        if (!isOpen)
                        {
                            Log.NotesCommon.LOG_DEBUG("VDNotesSession.GetDatabase", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, "Failed to open database with OpenWithFailover: Servername: {0} Database: {1}"), a_servername, a_databasename);
                            db = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.NotesCommon.LOG_DEBUG("VDNotesSession.GetDatabase()", VDFormatStringWithPrefix.GetStringWithPrefix(m_nameForLog, ex.ToString()));
                    }
                }
            }

            if (db == null)
                throw new VDirAdapterNotesException(ResXNotesCltExport.Ids_Exception_ServerOrDatabaseNotAvailableObj(a_servername, a_databasename));

            if (db.IsOpen == false)
                db.Open();

            return new VDNotesDatabase(db);
        }

        public VDNotesView GetView(VDNotesDatabase a_database, string a_servername, string a_databasename, string a_viewname)
        {
            // The wrapper comes back even for a missing view, so its ObjectRef is checked, and a
            // null reference throws with the view name.
            VDNotesView view = a_database.GetView(a_viewname);
            if (view.ObjectRef == null)
                throw new VDirAdapterNotesException(ResXNotesCltExport.Ids_Exception_ViewNotAvailableObj(a_viewname));

            return view;
        }
        #endregion

        #region Close
        /// <summary>
        /// Setting Session to null makes later calls, including the one from the finalizer, do
        /// nothing; errors during the release are swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Session != null)
                {
                    MarshalEx.ReleaseComObjectSafe(Session);
                }
                Session = null;
            }
            catch { }
        }

        /// <summary>
        /// Releases the COM session when the owner never called Dispose.
        /// </summary>
        ~VDNotesSession()
        {
            try { Dispose(); }
            catch { }
        }
        #endregion
    }
}
