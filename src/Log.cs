using CALBEREL.Atlas.Log;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// The library's own loggers.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Warnings and errors of the category NotesCommonDefines.LogCategory, to standard error.
        /// </summary>
        public static IATLoggingEx NotesCommon { get; } = new ATTextLogger(NotesCommonDefines.LogCategory);
    }
}
