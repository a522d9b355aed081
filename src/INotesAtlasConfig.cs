/*
 * Read-only Notes settings: last error, mailbox name, trace listing mode, per-name trace check.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public interface INotesAtlasConfig
    {
        string LastError { get; }
        string MailboxName { get; }
        NotesMailboxTraceListingType ListMailboxes { get; }
        bool HasTraceMailbox(string a_name);
    }
}
