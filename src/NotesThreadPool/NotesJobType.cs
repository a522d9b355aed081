/*
 * Notes job kinds; None is the default value.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    public enum NotesJobType
    {
        None,
        Search,
        IndexSearch,
        Shutdown
    }
}
