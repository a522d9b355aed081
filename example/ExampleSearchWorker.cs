/*
 * Runs one search on the session it is given. It casts the request, refuses one outside the
 * adapter's DN, builds the default Notes mapping and a transferer for ExampleAdapter, opens the
 * documents the request names and prints each entry it gets back. The document enumerable is
 * disposed when printing ends or throws. Completed is set only by CompleteOperation, never by
 * ExecuteSearch, so a thread waiting on it depends on that call.
 */
using System;
using System.Threading;
using CALBEREL.Atlas.VDir.Adapter.Notes;
using CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;

namespace NotesSearchExample
{
    /// <summary>
    /// The caller's search worker: ExecuteSearch runs on a pool worker's own session and prints
    /// the entries; the pool calls CompleteOperation when the job is done.
    /// </summary>
    public class ExampleSearchWorker : INotesSearchWorkerProcess
    {
        private readonly NotesDBConfig m_config;

        public ExampleSearchWorker(NotesDBConfig a_config)
        {
            m_config = a_config;
        }

        public ManualResetEvent Completed { get; } = new ManualResetEvent(false);

        public bool ExecuteSearch(VDNotesSession a_notesSession, object objRequest)
        {
            // Any other request type throws InvalidCastException here.
            var request = (RfcSearchRequest)objRequest;
            var adapterDN = new RfcLdapDN(ExampleAdapter.AdapterDN);
            if (!VDNotesFilterHelper.IsValid(request, adapterDN))
            {
                Console.Error.WriteLine("The request asks for entries the adapter doesn't hold.");
                return false;
            }
            VDMapping mapping = MappingHelper.CreateDefaultMappingForNotesPrivate();
            var transferer = new VDNotesSearchResultTransferer(new NotesTransferStrategyFactory(), new ExampleAdapter(), "example");
            // AdapterType is the same string as ExampleAdapter's adapterType constant column.
            var data = new NotesTransferStrategyData { NotesConfig = m_config, AdapterType = "NOTES" };
            using (IVDNotesDocEnumerable documents = VDNotesEnumeratorFactory.CreateDocumentCollection(adapterDN, a_notesSession, m_config, request, "example"))
            {
                foreach (RfcSearchResultEntry entry in VDNotesEnumeratorFactory.CreateEnumerator(mapping, documents, request, transferer, data, null, "example"))
                    Console.WriteLine(entry);
            }
            return true;
        }

        public void CompleteOperation()
        {
            Completed.Set();
        }
    }
}
