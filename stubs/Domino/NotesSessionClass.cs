// Stand-in for the Notes client: the session. Everything it reaches comes from one XML file,
// named by the environment variable NOTES_DATA_FILE and read when the session is created:
//
// <notes password="ID password" version="Release 9.0.1" build="405">
//   <environment name="MailServer">CN=Alpha/O=Example</environment>
//   <server name="CN=Alpha/O=Example">
//     <database file="names.nsf">
//       <document unid="32 hex digits" noteid="8F6">
//         <item name="LastName"><text>Smith</text></item>
//         <item name="Phone"><text>1</text><text>2</text></item>
//         <item name="Age"><number>42</number></item>
//       </document>
//       <view name="People" selection='SELECT Form = "Person"'><column>LastName</column></view>
//     </database>
//   </server>
// </notes>
//
// Server names, file paths, view and item names are matched without regard to case.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Domino
{
    public class NotesSessionClass : NotesSession
    {
        public const string DataFileVariable = "NOTES_DATA_FILE";

        /// <summary>
        /// REGDB_E_CLASSNOTREG, as COM reports a class whose program is not installed.
        /// </summary>
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        private readonly XElement m_data;

        /// <summary>
        /// Throws a COMException when no data file is set or found: no Notes client here.
        /// </summary>
        public NotesSessionClass()
        {
            string path = Environment.GetEnvironmentVariable(DataFileVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new COMException("Notes client not found: " + DataFileVariable + " names no data file.", ClassNotRegistered);
            m_data = XElement.Load(path);
        }

        public void Initialize(string a_password)
        {
            if (a_password != (string)m_data.Attribute("password"))
                throw new COMException("The password does not match the Notes ID's password.");
        }

        public string NotesVersion
        {
            get { return (string)m_data.Attribute("version"); }
        }

        public int NotesBuildVersion
        {
            get { return (int)m_data.Attribute("build"); }
        }

        /// <summary>
        /// Null for a database the data doesn't hold, unless createOnFail asks for a database
        /// object that isn't open.
        /// </summary>
        public NotesDatabase GetDatabase(string a_server, string a_file, bool a_createOnFail)
        {
            XElement database = FindDatabase(FindServer(a_server), a_file);
            if (database == null && !a_createOnFail)
                return null;
            return new DataDatabase(this, a_file, database);
        }

        public NotesDbDirectory GetDbDirectory(string a_server)
        {
            return new DataDbDirectory(this, a_server);
        }

        public string GetEnvironmentString(string a_name, bool a_isSystem)
        {
            XElement value = m_data.Elements("environment").FirstOrDefault(a_env => Matches(a_env, "name", a_name));
            return value == null ? string.Empty : value.Value;
        }

        internal XElement FindServer(string a_server)
        {
            return m_data.Elements("server").FirstOrDefault(a_srv => Matches(a_srv, "name", a_server));
        }

        internal static XElement FindDatabase(XElement a_server, string a_file)
        {
            return a_server?.Elements("database").FirstOrDefault(a_db => Matches(a_db, "file", a_file));
        }

        /// <summary>
        /// Failover: the named server's database, else a replica with the same file path on
        /// another server.
        /// </summary>
        internal XElement FindDatabaseWithFailover(string a_server, string a_file)
        {
            return FindDatabase(FindServer(a_server), a_file)
                ?? m_data.Elements("server").Select(a_srv => FindDatabase(a_srv, a_file)).FirstOrDefault(a_db => a_db != null);
        }

        internal static bool Matches(XElement a_element, string a_attribute, string a_value)
        {
            return string.Equals((string)a_element.Attribute(a_attribute), a_value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
