namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    public enum NotesJobType
    {
        /// <summary>
        /// Job types handled by the Notes thread pool.
        /// </summary>
        None,
        Search,
        IndexSearch,
        Shutdown
    }
}
