using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Wrapper for a notes view; the wrapped view is null for a view the database doesn't hold.
    /// </summary>
    public class VDNotesView : DisposableObject<NotesView>
    {
        internal VDNotesView(NotesView a_view) :
            base(a_view)
        {
        }
    }
}
