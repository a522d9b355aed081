using System.Collections.Generic;
using CALBEREL.Atlas.Log;
using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// The documents of a collection; owns the collection. A null collection, which the factory
    /// passes on after an error, gives nothing, as an empty one does: Current stays null.
    /// </summary>
    public class VDNotesDocCollectionDocEnumerable : IVDNotesDocEnumerable
    {
        private VDNotesDocumentCollection m_collection;
        private readonly IATLog m_log;

        public VDNotesDocCollectionDocEnumerable(VDNotesDocumentCollection a_collection, IATLog a_log)
        {
            m_collection = a_collection;
            m_log = a_log ?? Log.NotesCommon;
        }

        public int Count
        {
            get { return m_collection?.ObjectRef?.Count ?? 0; }
        }

        public IEnumerator<VDNotesDocument> GetDocEnumerator(int a_startPos)
        {
            NotesDocumentCollection collection = m_collection?.ObjectRef;
            if (collection == null)
            {
                m_log.TRACE("VDNotesDocCollectionDocEnumerable: no collection, no documents.");
                return new List<VDNotesDocument>().GetEnumerator();
            }
            return VDNotesDocument.Walk(a_startPos, collection.GetFirstDocument, collection.GetNthDocument, collection.GetNextDocument);
        }

        public void Dispose()
        {
            MarshalEx.ReleaseComObject(ref m_collection);
        }
    }
}
