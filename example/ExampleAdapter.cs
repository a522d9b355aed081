/*
 * Serves a fixed base DN and a static table of constant column values; no Notes data is read, so
 * every instance gives the same answers and GetConstColumnValue is a plain dictionary lookup.
 */
using System.Collections.Generic;
using CALBEREL.Atlas.VDir.Adapter;

namespace NotesSearchExample
{
    /// <summary>
    /// What the example's adapter tells the transferer: its base DN and its constant columns.
    /// </summary>
    public class ExampleAdapter : IVDAdapterSupportTransferer
    {
        /// <summary>
        /// Also the DN that ExampleSearchWorker checks requests against and that Program builds
        /// search bases from.
        /// </summary>
        public const string AdapterDN = "ou=Notes,o=Example";

        private static readonly Dictionary<string, object> s_constValues = new Dictionary<string, object>
        {
            { "adapter", "NotesExample" },
            { "vdir", "example" },
            { "objectClass", "person" },
            { "adapterDisplayName", "Notes example" },
            { "adapterType", "NOTES" },
            { "adapterId", "1" },
        };

        public string BaseDN
        {
            get { return AdapterDN; }
        }

        public object GetConstColumnValue(string a_columnId)
        {
            object value;
            // Keys match case-sensitively, so "ObjectClass" gives null.
            return s_constValues.TryGetValue(a_columnId, out value) ? value : null;
        }
    }
}
