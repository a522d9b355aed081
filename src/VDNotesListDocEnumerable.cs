using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// The documents of a list; owns them and the database they came from. A null list, which
    /// the factory passes on after an error, gives nothing.
    /// </summary>
    public class VDNotesListDocEnumerable : IVDNotesDocEnumerable
    {
        private VDNotesDatabase m_database;
        private readonly List<VDNotesDocument> m_documents;

        public VDNotesListDocEnumerable(VDNotesDatabase a_database, List<VDNotesDocument> a_documents)
        {
            m_database = a_database;
            m_documents = a_documents ?? new List<VDNotesDocument>();
        }

        public int Count
        {
            get { return m_documents.Count; }
        }

        public IEnumerator<VDNotesDocument> GetDocEnumerator(int a_startPos)
        {
            return m_documents.Skip(a_startPos).GetEnumerator();
        }

        public void Dispose()
        {
            m_documents.ForEach(a_document => a_document.Dispose());
            MarshalEx.ReleaseComObject(ref m_database);
        }
    }
}
