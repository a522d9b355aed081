using System;
using System.Collections.Generic;
using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Wrapper for a notes document.
    /// </summary>
    public class VDNotesDocument : DisposableObject<NotesDocument>
    {
        public VDNotesDocument(NotesDocument a_document) :
            base(a_document)
        {
        }

        /// <summary>
        /// Walks a view or a collection from the zero-based a_startPos on. The next document is
        /// fetched before the current one is handed out, so a caller may dispose it at once.
        /// </summary>
        internal static IEnumerator<VDNotesDocument> Walk(int a_startPos, Func<NotesDocument> a_first, Func<int, NotesDocument> a_nth, Func<NotesDocument, NotesDocument> a_next)
        {
            NotesDocument document = a_startPos == 0 ? a_first() : a_nth(a_startPos + 1);
            while (document != null)
            {
                NotesDocument next = a_next(document);
                yield return new VDNotesDocument(document);
                document = next;
            }
        }
    }
}
