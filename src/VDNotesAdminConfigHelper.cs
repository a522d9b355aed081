/*
 * Answers admin-configuration questions about Notes (password check, database and view names,
 * default server, source columns) by opening a new VDNotesSession with the given password for each
 * call and disposing it before returning. The list and name methods catch every exception, log it
 * and return an empty or partial result. CheckPassword, GetSourceColumns and
 * GetSourceColumnsFromViewAsString let a failure to create the session reach the caller. COM
 * objects met while iterating are released as soon as their name has been copied out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino;
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Mapping;
using Log = CALBEREL.Atlas.VDir.Adapter.Notes.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Helper for the notes adapter admin configuration.
    /// </summary>
    public static class VDNotesAdminConfigHelper
    {
        /// <summary>
        /// Checks the password.
        /// </summary>
        /// <param name="a_password">The password.</param>
        public static void CheckPassword(string a_password)
        {
            // The empty using block only opens and closes a session, so a password that Create
            // rejects reaches the caller as that exception, and success returns nothing.
            using (VDNotesSession.Create(a_password, ""))
            {
            }
        }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <returns></returns>
        public static string[] GetDatabaseNames(string a_password, string a_servername)
        {
            // Names collected before an exception are kept: if the third database throws, the
            // catch falls through and the first two are still returned.
            List<string> dbNames = new List<string>();
            try
            {
                using (VDNotesSession session = VDNotesSession.Create(a_password, ""))
                {
                    NotesDbDirectory dbDirectory = session.Session.GetDbDirectory(a_servername);
                    NotesDatabase dbOne = null;
                    try
                    {
                        // Only entries of type DATABASE are enumerated from the server's
                        // directory.
                        dbOne = dbDirectory.GetFirstDatabase(DB_TYPES.DATABASE);
                        while (dbOne != null)
                        {
                            dbNames.Add(dbOne.FilePath);
                            // Each database handle is released before the directory moves on, so
                            // at most one is held at a time.
                            MarshalEx.ReleaseComObject(ref dbOne);
                            dbOne = dbDirectory.GetNextDatabase();
                        }
                    }
                    finally
                    {
                        // Releases the handle held when an exception interrupts the loop, then the
                        // directory itself.
                        MarshalEx.ReleaseComObject(ref dbOne);
                        MarshalEx.ReleaseComObjectSafe(dbDirectory);
                    }
                }
            }
            catch (Exception e)
            {
                Log.NotesCommon.LOG_DEBUG("VDNotesAdminConfigHelper.GetDatabaseNames", e);
            }
            // Entries whose FilePath came back null are dropped here.
            return CreateArrayWithoutNull(dbNames.ToArray());
        }

        /// <summary>
        /// Gets the names of all views of the specified notes database.
        /// </summary>
        /// <param name="a_password">The password.</param>
        /// <param name="a_serverName">Name of the server.</param>
        /// <param name="a_databaseName">Name of the database.</param>
        /// <returns></returns>
        public static string[] GetViewNames(string a_password, string a_serverName, string a_databaseName)
        {
            try
            {
                using (VDNotesSession session = VDNotesSession.Create(a_password, ""))
                {
                    // The session overload catches its own errors; this catch covers failures from
                    // creating the session.
                    return CreateArrayWithoutNull(GetViewNames(session, a_serverName, a_databaseName));
                }
            }
            catch (Exception e)
            {
                Log.NotesCommon.LOG_DEBUG("VDNotesAdminConfigHelper.GetDatabaseNames", e);
                return new string[] { };
            }
        }

        /// <summary>
        /// Creates the array without null.
        /// </summary>
        /// <param name="a_array">a_array.</param>
        private static string[] CreateArrayWithoutNull(IEnumerable<string> a_array)
        {
            // Keeps input order; a null sequence throws.
            return a_array.Where((a_str) => a_str != null).ToArray();
        }

        /// <summary>
        /// Gets the names of all views of the specified notes database.
        /// </summary>
        /// <param name="a_session">The notes session.</param>
        /// <param name="a_serverName">Name of the server.</param>
        /// <param name="a_databaseName">Name of the database.</param>
        /// <returns></returns>
        public static string[] GetViewNames(VDNotesSession a_session, string a_serverName, string a_databaseName)
        {
            List<string> viewNames = new List<string>();
            try
            {
                using (VDNotesDatabase database = a_session.GetDatabase(a_serverName, a_databaseName))
                {
                    // Views comes back as an object and is cast to object[]; a failure anywhere in
                    // this loop returns an empty array, discarding names already collected, unlike
                    // GetDatabaseNames.
                    foreach (NotesView notesView in (object[])database.ObjectRef.Views)
                    {
                        viewNames.Add(notesView.Name);
                        // Each view object is released right after its name is read.
                        MarshalEx.ReleaseComObjectSafe(notesView);
                    }
                }
            }
            catch (Exception e)
            {
                Log.NotesCommon.LOG_DEBUG("VDNotesAdminConfigHelper.GetDatabaseNames", e);
                return new string[] { };
            }

            return viewNames.ToArray();
        }

        /// <summary>
        /// Reads the MailServer environment value through a fresh session, as a system variable;
        /// any failure is logged as a warning and gives an empty string.
        /// </summary>
        public static string GetDefaultServername(string a_password)
        {
            string servername = string.Empty;
            try
            {
                using (VDNotesSession session = VDNotesSession.Create(a_password, ""))
                {
                    servername = session.Session.GetEnvironmentString("MailServer", true);
                }
            }
            catch (Exception e)
            {
                Log.NotesCommon.LOG_WARNING("VDNotesAdminConfigHelper.GetDefaultServername", e);
            }
            // Guarantees a non-null result even when the environment value is missing.
            return servername ?? string.Empty;
        }

        /// <summary>
        /// Gets the columns. If view is selected the view columns are added.
        /// </summary>
        /// <param name="a_notesConfig">The notes config.</param>
        /// <returns></returns>
        public static VDColumn[] GetSourceColumns(NotesDBConfig a_notesConfig)
        {
            // Session and enumerator creation sit outside the try, so errors there reach the
            // caller.
            using (VDNotesSession session = VDNotesSession.Create(a_notesConfig.Password, ""))
            {
                using (IVDNotesDocEnumerable notesEnumerable = VDNotesEnumeratorFactory.CreateDocumentEnumerator(session, a_notesConfig, null))
                {
                    // Starts from item names of up to the first 40 documents plus the fixed
                    // adapter columns such as UniversalID and NotesURL.
                    HashSet<string> columnSet = VDNotesColumns.CreateColumnListAsString(notesEnumerable);
                    try
                    {
                        // View columns are merged only when the configuration uses a view; an
                        // error while reading them is logged and the document columns are still
                        // returned.
                        if (a_notesConfig.UseView)
                        {
                            using (VDNotesDatabase database = session.GetDatabase(a_notesConfig.Servername, a_notesConfig.DatabaseFilename))
                            {
                                // The database opened here is disposed right after its column
                                // names are read, independent of the one the enumerator holds.
                                HashSet<string> viewColumnSet = VDNotesColumns.CreateColumnListFromViewAsString(
                                    database,
                                    session,
                                    a_notesConfig.Servername,
                                    a_notesConfig.DatabaseFilename,
                                    a_notesConfig.Viewname);
                                foreach (string viewColumn in viewColumnSet)
                                {
                                    if (!columnSet.Contains(viewColumn))
                                    {
                                        columnSet.Add(viewColumn);
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception error)
                    {
                        Log.NotesCommon.LOG_WARNING("VDNotesAdminConfigHelper.GetSourceColumns", error);
                    }

                    // Null names are skipped while each remaining name becomes a VDColumn.
                    List<VDColumn> columnList = VDNotesColumns.CreateVDColumnListFromStringArray(columnSet);
                    return columnList?.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the column of a view as string array.
        /// </summary>
        /// <param name="a_password">The password.</param>
        /// <param name="a_serverName">Name of the server.</param>
        /// <param name="a_databaseName">Name of the database.</param>
        /// <param name="a_viewName">Name of the view.</param>
        /// <returns></returns>
        public static string[] GetSourceColumnsFromViewAsString(string a_password, string a_serverName, string a_databaseName, string a_viewName)
        {
            // Starts empty so a failed view lookup yields an empty array rather than an exception.
            HashSet<string> columnSet = new HashSet<string>();
            using (VDNotesSession session = VDNotesSession.Create(a_password, ""))
            {
                try
                {
                    using (VDNotesDatabase database = session.GetDatabase(a_serverName, a_databaseName))
                    {
                        columnSet = VDNotesColumns.CreateColumnListFromViewAsString(
                            database,
                            session,
                            a_serverName,
                            a_databaseName,
                            a_viewName);
                    }
                }
                catch (Exception e)
                {
                    // Only the exception message is logged, wrapped in the view-not-available
                    // text.
                    Log.NotesCommon.LOG_DEBUG("VDNotesAdminConfigHelper.GetSourceColumnsFromViewAsString", ResXNotesCltExport.Ids_Exception_ViewNotAvailableObj(e.Message));
                }
            }

            // Column names come from a HashSet, so duplicates are already gone and the order is
            // not defined.
            return CreateArrayWithoutNull(columnSet.ToArray());
        }

        /// <summary>
        /// Converts the columns to an IVDColumn array.
        /// </summary>
        /// <param name="a_columns">The columns.</param>
        /// <returns></returns>
        public static IVDColumn[] ConvertToIvdColumnArray(IVDColumn[] a_columns)
        {
            // Returns a new array holding the same column references; a null argument throws.
            return a_columns.Select(a_col => a_col).ToArray();
        }
    }
}
