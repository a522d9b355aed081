/*
 * Adds a completion call and a search on a given Notes session, with an untyped request and a bool
 * result.
 */
using CALBEREL.Atlas.VDir.ExternalProcess.Process;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.NotesThreadPool
{
    public interface INotesSearchWorkerProcess : IVDSearchWorkerProcessEx
    {
        void CompleteOperation();
        bool ExecuteSearch(VDNotesSession a_notesSession, object objRequest);
    }
}
