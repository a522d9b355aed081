/*
 * Signature for job work on a Notes session with an untyped parameter, returning bool.
 */
using CALBEREL.Atlas.VDir.Adapter.Notes;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    public delegate bool notesJobWorkerDelegate(VDNotesSession a_notesSession, object a_methodParam);
}
