/*
 * Signature for work that receives a Notes session and an untyped parameter, returning nothing.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    public delegate void NotesTPTaskWorkDel(VDNotesSession a_notesSession, object a_methodParam);
}
