/*
 * Holds the one ResourceManager that both message classes read, built from
 * NotesCommonDefines.ResourceBaseName in this assembly; the property returns the raw resource
 * string, or null if it is absent.
 */
using System.Resources;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
    /// <summary>
    /// Messages of the library's thread pools, from VDirAdapterNotesCommon.resx.
    /// </summary>
    public static class ResXNotesCommon
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager(NotesCommonDefines.ResourceBaseName, typeof(ResXNotesCommon).Assembly);

        public static string Ids_Exception_ThreadPoolClosingObj
        {
            get { return ResourceManager.GetString(nameof(Ids_Exception_ThreadPoolClosingObj)); }
        }
    }
}
