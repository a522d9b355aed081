// Stand-in for the host framework (CALBEREL.Atlas.*): the loader's services and the document
// reference entry.
using System;

namespace CALBEREL.Atlas.Loader
{
    public static class ATLoaderServices
    {
        public const string ConfigFileVariable = "ATLAS_CONFIG_FILE";

        /// <summary>
        /// The path of Atlas.xml, from the environment; throws while it is unset.
        /// </summary>
        public static string ConfigFilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(ConfigFileVariable);
                if (string.IsNullOrEmpty(path))
                    throw new InvalidOperationException(ConfigFileVariable + " is not set: the path of Atlas.xml is unknown.");
                return path;
            }
        }
    }
}

namespace CALBEREL.Atlas.Document
{
    public class ATDocumentRefEntry
    {
        public string Type { get; private set; }
        public string Link { get; private set; }

        public ATDocumentRefEntry(string a_type, string a_link)
        {
            Type = a_type;
            Link = a_link;
        }
    }
}
