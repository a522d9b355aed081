namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public enum NotesMailboxTraceListingType
    {
        /// <summary>
        /// Selects which mailboxes get traced: none, all of them, or those in a list.
        /// </summary>
        None, All, List
    }
}
