using System;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Thrown by the library with one of its resource messages.
    /// </summary>
    public class VDirAdapterNotesException : Exception
    {
        public VDirAdapterNotesException(string a_message)
            : base(a_message)
        {
        }
    }
}
