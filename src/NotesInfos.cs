/*
 * Process-wide settable holder for the Notes version string and build number.
 */
namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    public static class NotesInfos
    {
        public static int NotesBuildVersion { get; set; }
        public static string NotesVersion { get; set; }
    }
}
