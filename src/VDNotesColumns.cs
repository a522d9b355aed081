using System.Collections.Generic;
using CALBEREL.Atlas.VDir;
using System;
using System.Linq;
using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Helper for Notes columns
    /// </summary>
    public static class VDNotesColumns
    {
        /// <summary>
        /// Adds the notes document columns.
        /// </summary>
        /// <param name="a_notesDocument">The notes document.</param>
        /// <param name="a_columnSet">The column set.</param>
        private static void AddNotesDocColumns(VDNotesDocument a_notesDocument, HashSet<string> a_columnSet)
        {
            // Any failure while reading a document's items is logged at debug level and swallowed,
            // so one bad document only leaves its fields out of the set.
            try
            {
                // get columns
                object itemArray = a_notesDocument.ObjectRef.Items;

                // Items comes back as a COM variant; anything other than an object array means
                // there is nothing to add.
                if (!(itemArray is object[] columnArray))
                {
                    return;
                }
                foreach (object columnObject in columnArray)
                {
                    NotesItem column = null;
                    try
                    {
                        // Entries that are not NotesItem stay null here and are skipped, but the
                        // finally block still runs for them.
                        column = columnObject as NotesItem;
                        if (column != null && column.Name != null)
                        {
                            // The set ignores duplicates, so a field present in many documents is
                            // listed once.
                            a_columnSet.Add(column.Name);
                        }
                    }
                    finally
                    {
                        // Each item is released right after its name is read, so COM references do
                        // not pile up over many documents.
                        MarshalEx.ReleaseComObject(ref column);
                    }
                }
                MarshalEx.ReleaseComObjectSafe(columnArray);
            }
            catch (Exception e)
            {
                Log.NotesCommon.LOG_DEBUG("VDNotesColumns.AddNotesDocColumns", e);
            }
        }

        /// <summary>
        /// Adds the notes doc coll.
        /// </summary>
        /// <param name="a_notesEnumerable">The notes enumerable.</param>
        /// <param name="a_start">The start.</param>
        /// <param name="a_laenge">The laenge.</param>
        /// <param name="a_columnSet">The column set.</param>
        private static void AddNotesDocColl(IVDNotesDocEnumerable a_notesEnumerable, int a_start, int a_laenge, HashSet<string> a_columnSet)
        {
            int idx = 0;
            // MoveNext is called before the count is checked, so one document past the limit is
            // still fetched but never read.
            for (IEnumerator<VDNotesDocument> docEnumerator = a_notesEnumerable.GetDocEnumerator(a_start); docEnumerator.MoveNext() && idx < a_laenge; idx++)
            {
                AddNotesDocColumns(docEnumerator.Current, a_columnSet);
            }
        }

        /// <summary>
        /// Adds the static columns.
        /// </summary>
        /// <param name="a_columnSet">The column set.</param>
        private static void AddStaticColumnsToSet(HashSet<string> a_columnSet)
        {
            // These names are produced by the adapter itself rather than read from the document,
            // so they are always offered even when the sample documents are empty.
            a_columnSet.Add("adapter");
            a_columnSet.Add("distinguishedName");
            a_columnSet.Add("objectClass");
            a_columnSet.Add("vdir");
            a_columnSet.Add("docref");

            a_columnSet.Add("UniversalID");
            a_columnSet.Add("NotesID");
            a_columnSet.Add("NotesURL");
        }

        /// <summary>
        /// New columns from a string array.
        /// </summary>
        /// <param name="a_columnSet">The column set.</param>
        /// <returns></returns>
        public static List<VDColumn> CreateVDColumnListFromStringArray(HashSet<string> a_columnSet)
        {
            var columnList = new List<VDColumn>();
            foreach (var column in a_columnSet)
            {
                // The set can hold a null entry, which cannot become a column, so it is left out.
                if(column != null)
                {
                    columnList.Add(new VDColumn(column));
                }
            }
            return columnList;
        }

        /// <summary>
        /// Creates the column list as string.
        /// </summary>
        /// <param name="a_notesEnumerable">The notes enumerable.</param>
        /// <returns></returns>
        public static HashSet<string> CreateColumnListAsString(IVDNotesDocEnumerable a_notesEnumerable)
        {
            // Fields are taken from at most the first 40 documents; a field that only appears in
            // later documents will not be listed.
            HashSet<string> columnList = new HashSet<string>();
            // add notes doc columns
            AddNotesDocColl(a_notesEnumerable, 0, 40, columnList);
            // add adapter columns
            AddStaticColumnsToSet(columnList);

            return columnList;
        }

        /// <summary>
        /// Creates columns from view.
        /// </summary>
        /// <param name="a_database">The database.</param>
        /// <param name="a_session">The notes session.</param>
        /// <param name="a_servername">The server name.</param>
        /// <param name="a_databaseName">The database name.</param>
        /// <param name="a_viewName">The view name.</param>
        /// <returns></returns>
        public static HashSet<string> CreateColumnListFromViewAsString(VDNotesDatabase a_database, VDNotesSession a_session, string a_servername, string a_databaseName, string a_viewName)
        {
            HashSet<string> columnList = new HashSet<string>();
            using (VDNotesView view = a_session.GetView(a_database, a_servername, a_databaseName, a_viewName))
            {
                // ColumnNames is cast with "as"; a result that is not an object array, as for a
                // view without columns, gives no columns.
                object[] columnArray = view.ObjectRef.ColumnNames as object[];
                foreach (object column in columnArray ?? new object[0])
                {
                    // fill list
                    if (column != null)
                    {
                        // Null names are skipped, but every entry is still passed on for release.
                        columnList.Add(column.ToString());
                    }

                    // release/destroy column
                    MarshalEx.ReleaseComObjectSafe(column);
                }
            }

            return columnList;
        }

        /// <summary>
        /// Creates the columns from view.
        /// </summary>
        /// <param name="a_session">The session.</param>
        /// <param name="a_servername">The servername.</param>
        /// <param name="a_databaseName">Name of the database.</param>
        /// <param name="a_viewName">Name of the view.</param>
        /// <returns></returns>
        public static List<VDColumn> CreateColumnListFromView(VDNotesSession a_session, string a_servername, string a_databaseName, string a_viewName)
        {
            // The database wrapper is disposed on return, after the view's column names have been
            // copied into the list.
            using (VDNotesDatabase database = a_session.GetDatabase(a_servername, a_databaseName))
            {
                return VDNotesColumns.CreateVDColumnListFromStringArray(CreateColumnListFromViewAsString(database, a_session, a_servername, a_databaseName, a_viewName));
            }
        }

    }
}
