/*
 * Builds the messages by looking up the resource named after each member in ResXNotesCommon's
 * resource manager and passing it through string.Format. Methods pass their arguments as {0}, {1}
 * in order, for example the server and then the database.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Messages that reach the adapter's callers, from VDirAdapterNotesCommon.resx.
    /// </summary>
    public static class ResXNotesCltExport
    {
        private static string getString(string a_name, params object[] a_args)
        {
            // Properties also pass through string.Format, so a literal brace in their resource
            // text must be doubled. A missing resource gives a null format, on which string.Format
            // throws ArgumentNullException.
            return string.Format(ResXNotesCommon.ResourceManager.GetString(a_name), a_args);
        }

        public static string Ids_Exception_MappingInvalidObj
        {
            get { return getString(nameof(Ids_Exception_MappingInvalidObj)); }
        }

        public static string Ids_Exception_NoEmptyPasswordAllowedObj
        {
            get { return getString(nameof(Ids_Exception_NoEmptyPasswordAllowedObj)); }
        }

        public static string Ids_Exception_ContainsNoDocumentsObj
        {
            get { return getString(nameof(Ids_Exception_ContainsNoDocumentsObj)); }
        }

        public static string Ids_Exception_NotesClientNotInstalledObj(string a_message)
        {
            return getString(nameof(Ids_Exception_NotesClientNotInstalledObj), a_message);
        }

        public static string Ids_Exception_ServerOrDatabaseNotAvailableObj(string a_servername, string a_databasename)
        {
            return getString(nameof(Ids_Exception_ServerOrDatabaseNotAvailableObj), a_servername, a_databasename);
        }

        public static string Ids_Exception_ViewNotAvailableObj(string a_viewname)
        {
            return getString(nameof(Ids_Exception_ViewNotAvailableObj), a_viewname);
        }
    }
}
