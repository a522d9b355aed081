using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Wrapper for a notes document collection; it owns the database it came from and disposes
    /// it with the collection.
    /// </summary>
    public class VDNotesDocumentCollection : DisposableObject<NotesDocumentCollection>
    {
        private VDNotesDatabase m_database;

        internal VDNotesDocumentCollection(VDNotesDatabase a_database, NotesDocumentCollection a_collection) :
            base(a_collection)
        {
            m_database = a_database;
        }

        public override void Dispose()
        {
            base.Dispose();
            MarshalEx.ReleaseComObject(ref m_database);
        }
    }
}
