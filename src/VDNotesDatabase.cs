using Domino;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Wrapper for a notes database.
    /// </summary>
    public class VDNotesDatabase : DisposableObject<NotesDatabase>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VDNotesDatabase"/> class.
        /// </summary>
        /// <param name="a_database">The notes database.</param>
        internal VDNotesDatabase(NotesDatabase a_database) :
            base(a_database)
        {
        }

        /// <summary>
        /// Wraps the view with the given name. This wrapper does not check for a missing view.
        /// </summary>
        public VDNotesView GetView(string a_viewname)
        {
            return new VDNotesView(ObjectRef.GetView(a_viewname));
        }
    }
}
