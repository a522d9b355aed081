/*
 * Walks the documents of one view through VDNotesDocument.Walk from a zero-based position and
 * counts them by the view's EntryCount. Dispose releases the view before the database it came
 * from. Both Count and GetDocEnumerator need a view the database holds: a VDNotesView with a null
 * ObjectRef makes them throw NullReferenceException.
 */
using System.Collections.Generic;
using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// The documents of a view, in the view's order; owns the view and its database.
    /// </summary>
    public class VDNotesViewDocEnumerable : IVDNotesDocEnumerable
    {
        private VDNotesDatabase m_database;
        private VDNotesView m_view;

        public VDNotesViewDocEnumerable(VDNotesDatabase a_database, VDNotesView a_view)
        {
            m_database = a_database;
            m_view = a_view;
        }

        public int Count
        {
            get { return m_view.ObjectRef.EntryCount; }
        }

        public IEnumerator<VDNotesDocument> GetDocEnumerator(int a_startPos)
        {
            NotesView view = m_view.ObjectRef;
            return VDNotesDocument.Walk(a_startPos, view.GetFirstDocument, view.GetNthDocument, view.GetNextDocument);
        }

        public void Dispose()
        {
            MarshalEx.ReleaseComObject(ref m_view);
            MarshalEx.ReleaseComObject(ref m_database);
        }
    }
}
