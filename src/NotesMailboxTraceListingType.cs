/*
 * Mailbox trace listing modes: None (default), All, or List.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public enum NotesMailboxTraceListingType
    {
        None, All, List
    }
}
