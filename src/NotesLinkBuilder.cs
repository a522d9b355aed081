/*
 * Builds address strings for a Notes document from a NotesDBConfig and a universal ID, after
 * reducing the configured server name to its plain common name. ExtractServername is used by
 * CreateLink here and also directly by the server transfer strategy, so its output feeds both the
 * links and the server column.
 */
using CALBEREL.Atlas.VDir;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public static class NotesLinkBuilder
    {
        #region extract

        /// <summary>
        /// The prefix is compared against the lower-cased input, so "CN=" and "cn=" both match.
        /// </summary>
        const string ExtractServername_Start = "cn=";
        /// <summary>
        /// The common name ends at the first slash or comma after the prefix.
        /// </summary>
        static char[] ExtractServername_EndChar = new char[] { '/', ','};
    

        /// <summary>
        /// Example: "CN=Server1/O=Org" lower-cases to start with "cn=", the first '/' is at index
        /// 10, so Substring(3, 7) gives "Server1". Input without the prefix is only trimmed, and
        /// null or empty input gives String.Empty.
        /// </summary>
        public  static string ExtractServername(string a_servername)
        {
            if (String.IsNullOrEmpty(a_servername))
                return String.Empty;

            String lower = a_servername.ToLower();

            if (lower.StartsWith(ExtractServername_Start))
            {
                int endIndex = lower.IndexOfAny(ExtractServername_EndChar, 0);

                if (a_servername.Length >= ExtractServername_Start.Length)
                {
                    // With no separator, everything after the prefix is taken.
                    if (endIndex < 0)
                        a_servername = a_servername.Substring(ExtractServername_Start.Length);
                    else
                        a_servername = a_servername.Substring(ExtractServername_Start.Length, endIndex - ExtractServername_Start.Length);
                }
            }
            return a_servername.Trim();
        }
        #endregion

        #region CreateXXX
        const string WebLinkCommand = "OpenDocument";
        const string WebLinkBase = "http://{0}/{1}/0/{2}?";
        const string RecordInfoBase = "TABLE=NOTES;SERVER={0};DBS={1};ID={2}";

        /// <summary>
        /// Fills the template's {0} with the extracted server name, {1} with the database file name
        /// and {2} with the universal ID.
        /// </summary>
        private static string CreateLink(string a_templateString, CALBEREL.Atlas.VDir.Adapter.Notes.NotesDBConfig a_notesConfig, string a_universalID)
        {
            string servername = ExtractServername(a_notesConfig.Servername);
            return String.Format(a_templateString, servername, a_notesConfig.DatabaseFilename, a_universalID);
        }

        /// <summary>
        /// erstellt Web LInk  ...
        /// </summary>
        /// <param name="a_notesConfig">Config</param>
        /// <param name="a_universalID">Universal ID</param>
        /// <returns></returns>        
        public static string CreateNotesPublicWebLink(CALBEREL.Atlas.VDir.Adapter.Notes.NotesDBConfig a_notesConfig, string a_universalID)
        {
            // The command is appended after the template's trailing '?', so the result opens the
            // document by its universal ID on the extracted server.
            return CreateLink(WebLinkBase, a_notesConfig, a_universalID) + WebLinkCommand;
        }

        /// <summary>
        /// Notes Record Info für Web View
        /// </summary>
        /// <param name="a_notesConfig">Config</param>
        /// <param name="a_universalID">UniversalID</param>
        /// <returns></returns>        
        public static string CreateRecordInfo(CALBEREL.Atlas.VDir.Adapter.Notes.NotesDBConfig a_notesConfig, string a_universalID)
        {
            // Produces "TABLE=NOTES;SERVER=...;DBS=...;ID=..." from the same three values.
            return CreateLink(RecordInfoBase, a_notesConfig, a_universalID);
        }
        #endregion
    }
}
