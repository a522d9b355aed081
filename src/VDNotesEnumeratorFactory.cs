using System;
using System.Collections.Generic;
using CALBEREL.Atlas.Log;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using Novell.Directory.Ldap.Utilclass;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Factory for notes document enumerators.
    /// </summary>
    public class VDNotesEnumeratorFactory
    {
        /// <summary>
        /// Gets the doc collection all.
        /// </summary>
        /// <param name="a_notesSession">The notes session.</param>
        /// <param name="a_notesConfig">The notes config.</param>
        /// <param name="a_log">The a_log.</param>
        /// <returns></returns>
        private static VDNotesDocumentCollection GetDocCollectionAll(VDNotesSession a_notesSession, NotesDBConfig a_notesConfig, IATLog a_log)
        {
            IATLog log = GetLogger(a_log);
            try
            {
                // The database wrapper is handed to the collection wrapper and is not disposed
                // here.
                VDNotesDatabase database = a_notesSession.GetDatabase(a_notesConfig.Servername, a_notesConfig.DatabaseFilename);
                Domino.NotesDocumentCollection docCol;
                if (a_notesConfig.UseFilter)
                {
                    // With a filter configured, only matching documents are returned; int.MaxValue
                    // sets no practical limit on how many.
                    docCol = database.ObjectRef.Search(a_notesConfig.Filter, null, int.MaxValue);
                }
                else
                {
                    docCol = database.ObjectRef.AllDocuments;
                }
                return new VDNotesDocumentCollection(database, docCol);
            }
            catch (Exception e)
            {
                log.ERROR(e);
            }
            // Any error gives null, and callers wrap that null collection without checking it.
            return null;
        }

        /// <summary>
        /// Gets the notes view all.
        /// </summary>
        /// <param name="a_database">The a_database.</param>
        /// <param name="a_notesSession">The notes session.</param>
        /// <param name="a_notesConfig">The notes config.</param>
        /// <returns></returns>
        private static VDNotesView GetNotesViewAll(VDNotesDatabase a_database, VDNotesSession a_notesSession, NotesDBConfig a_notesConfig)
        {
            return a_notesSession.GetView(
                a_database,
                a_notesConfig.Servername,
                a_notesConfig.DatabaseFilename,
                a_notesConfig.Viewname);
        }

        /// <summary>
        /// Gets the loadable document collection.
        /// </summary>
        /// <param name="a_database">The database.</param>
        /// <param name="a_notesConfig">The notes config.</param>
        /// <param name="a_universalID">The universal ID.</param>
        /// <param name="a_log">The log.</param>
        /// <returns></returns>
        private static List<VDNotesDocument> GetDocCollectionSingle(VDNotesDatabase a_database, NotesDBConfig a_notesConfig, string a_universalID, IATLog a_log)
        {
            IATLog log = GetLogger(a_log);
            try
            {
                var notesCollection = new List<VDNotesDocument>();
                // The document is looked up by the RDN value used as its universal ID; one outside
                // the configured view or filter is not found. A lookup that throws is logged and
                // gives null instead of a list.
                if (!IsInScope(a_database, a_notesConfig, a_universalID, log))
                {
                    return notesCollection;
                }
                var onlyOneDocument = new VDNotesDocument(a_database.ObjectRef.GetDocumentByUNID(a_universalID));
                notesCollection.Add(onlyOneDocument);
                return notesCollection;
            }
            catch (Exception e)
            {
                log.ERROR(e);
            }
            return null;
        }

        /// <summary>
        /// Determines whether the document is one of the configured view's or filter's documents,
        /// which limit what the adapter reads; without either, every document of the database is.
        /// </summary>
        private static bool IsInScope(VDNotesDatabase a_database, NotesDBConfig a_notesConfig, string a_universalID, IATLog a_log)
        {
            IVDNotesDocEnumerable scope;
            if (a_notesConfig.UseView)
            {
                scope = new VDNotesViewDocEnumerable(null, a_database.GetView(a_notesConfig.Viewname));
            }
            else if (a_notesConfig.UseFilter)
            {
                scope = new VDNotesDocCollectionDocEnumerable(new VDNotesDocumentCollection(null, a_database.ObjectRef.Search(a_notesConfig.Filter, null, int.MaxValue)), a_log);
            }
            else
            {
                return true;
            }
            // The database stays open: the scope is handed no database to release.
            using (scope)
            {
                IEnumerator<VDNotesDocument> documents = scope.GetDocEnumerator(0);
                while (documents.MoveNext())
                {
                    using (VDNotesDocument document = documents.Current)
                    {
                        if (string.Equals(document.ObjectRef.UniversalID, a_universalID, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is specific ldap request]. e.g. uid=id,ou=Mitarbeiter,o=Institution
        /// </summary>
        /// <param name="a_request">The request.</param>
        /// <param name="a_specificEntryID">The specific entry id.</param>
        /// <param name="a_baseDN">The base dn.</param>
        /// <returns>
        ///   <c>true</c> if [is specific ldap request] [the specified a_request]; otherwise, <c>false</c>.
        /// </returns>
        private static bool? IsSpecificLdapRequest(RfcSearchRequest a_request, RfcLdapDN a_baseDN, out string a_specificEntryID, IATLog a_log)
        {
            // Callers receive an empty ID for every result except true.
            a_specificEntryID = string.Empty;

            IATLog log = GetLogger(a_log);
            try
            {
                List<RDN> rDNValues = a_request.baseObject.GetRelativeRDNList(a_baseDN);
                // The base DN itself (no relative RDN) or an empty value counts as a search over
                // all documents.
                if (rDNValues.Count == 0 || string.IsNullOrEmpty(rDNValues[0].Value))
                {
                    return false;
                }
                else if (rDNValues.Count == 1)
                {
                    // Exactly one RDN below the adapter DN names a single document, as in uid=id
                    // under the base.
                    a_specificEntryID = rDNValues[0].Value;
                    return true;
                }
            }
            catch (Exception e)
            {
                log.WARNING(e);
            }
            // Two or more relative RDNs also end up here and are treated as a full search. Null is
            // never returned, so the caller's null branch cannot be reached.
            return false;
        }

        /// <summary>
        /// Create IVDNotesDocEnumerable .
        /// </summary>
        /// <param name="a_notesConfig">The notes config.</param>
        /// <returns></returns>
        public static IVDNotesDocEnumerable CreateDocumentEnumerator(VDNotesSession a_notesSession, NotesDBConfig a_notesConfig, IATLog a_log = null)
        {
            IATLog log = GetLogger(a_log);
            try
            {
                // A configured view decides the source; otherwise all documents, or the filter's
                // search results, are used.
                if (a_notesConfig.UseView)
                {
                    string server = a_notesConfig.Servername;
                    string database = a_notesConfig.DatabaseFilename;
                    VDNotesDatabase notesDb = a_notesSession.GetDatabase(server, database);
                    log.TRACE("CreateDocumentEnumerator(ViewAll). Args(" + server + " " + database + ")");
                    VDNotesView notesView = GetNotesViewAll(notesDb, a_notesSession, a_notesConfig);
                    return new VDNotesViewDocEnumerable(notesDb, notesView);
                }
                else
                {
                    log.TRACE("CreateDocumentEnumerator(CollectionAll).");
                    VDNotesDocumentCollection notesCollection = GetDocCollectionAll(a_notesSession, a_notesConfig, log);
                    return new VDNotesDocCollectionDocEnumerable(notesCollection, log);
                }
            }
            catch (Exception e)
            {
                log.ERROR(e);
            }
            return null;
        }

        /// <summary>
        /// Creates this instance.
        /// </summary>
        /// <returns></returns>
        public static IVDNotesDocEnumerable CreateDocumentCollection(
            RfcLdapDN a_adapterDN,
            VDNotesSession a_notesSession,
            NotesDBConfig a_notesConfig,
            RfcSearchRequest a_request,
            string a_nameForLog,
            IATLog a_log = null)
        {
            IATLog log = GetLogger(a_log);
            try
            {
                string uniqueId = string.Empty;
                // The adapter DN is used as the base for the relative RDNs.
                bool? specific = IsSpecificLdapRequest(a_request, a_adapterDN, out uniqueId, log);
                IVDNotesDocEnumerable enumerable = null;
                if (specific == null)
                {
                    log.TRACE("CreateDocumentCollection(" + a_nameForLog + ") isSpecific == null.");
                    enumerable = new VDNotesListDocEnumerable(null, new List<VDNotesDocument>());
                }
                else if (specific == true)
                {
                    string server = a_notesConfig.Servername;
                    string database = a_notesConfig.DatabaseFilename;
                    log.TRACE("CreateDocumentCollection(" + a_nameForLog + ") isSpecific(true) Args(" + server + " " + database + ") Id(" + uniqueId + ").");
                    VDNotesDatabase databaseNotes = a_notesSession.GetDatabase(server, database);
                    List<VDNotesDocument> enumerableNotes = GetDocCollectionSingle(databaseNotes, a_notesConfig, uniqueId, log);
                    enumerable = new VDNotesListDocEnumerable(databaseNotes, enumerableNotes);
                }
                else
                {
                    log.TRACE("CreateDocumentCollection(" + a_nameForLog + ") isSpecific(false).");
                    // The caller's log is not passed on, so this path logs to the common notes
                    // logger.
                    enumerable = CreateDocumentEnumerator(a_notesSession, a_notesConfig);
                }
                return enumerable;
            }
            catch (Exception e)
            {
                log.ERROR(e);
            }
            return null;
        }

        /// <summary>
        /// Creates the enumerator.
        /// </summary>
        /// <param name="a_enumerable">The enumerable.</param>
        /// <returns></returns>
        public static IEnumerable<RfcSearchResultEntry> CreateEnumerator(VDMapping a_mapping, IVDNotesDocEnumerable a_enumerable, RfcSearchRequest a_request, VDAdapterSearchResultTransferer a_transferer, object a_transfererParamObject, INotesAtlasConfig a_debugConfig, string a_nameForLog, IATLog a_log = null)
        {
            IATLog log = GetLogger(a_log);
            // The fields to read are worked out once for the whole search, before any entry is
            // transferred.
            HashSet<string> requestAttributes = VDNotesFilterHelper.GetRequestedAttributes(a_request, a_mapping);
            return new VDNotesTransferEnumerable(a_mapping, a_enumerable, a_transferer, a_transfererParamObject, requestAttributes, a_debugConfig, log, a_nameForLog);
        }

        /// <summary>
        /// Gets the given logger or the common notes logger.
        /// </summary>
        protected static IATLog GetLogger(IATLog a_log)
        {
            if (a_log == null)
            {
                return Log.NotesCommon;
            }
            return a_log;
        }
    }
}
