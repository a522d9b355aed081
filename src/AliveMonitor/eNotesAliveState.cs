/*
 * Three alive states; NotChecked is the default value.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes.AliveMonitor
{
    public enum eNotesAliveState
    {
        NotChecked,
        Alive,
        Error
    }
}
