/*
 * Gives the tests shared constants and points the process-wide environment variables
 * NOTES_DATA_FILE and ATLAS_CONFIG_FILE at notes-data.xml and Atlas.xml beside the test assembly.
 * It also builds NotesDBConfig and ATTextLogger objects. NamesDatabaseTest calls Reset before it
 * opens a VDNotesSession and the names database, so every derived test starts from the same files,
 * and it disposes both after the test. TestConfig and TestAdapter give the config and transferer
 * tests the small subclass and interface implementation they need. Test parallelization is off for
 * the whole assembly, so one test's environment changes never overlap another test.
 */
using System;
using System.IO;
using CALBEREL.Atlas.Log;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    /// <summary>
    /// The tests' own Notes data and Atlas.xml, set as the stand-ins read them.
    /// </summary>
    public static class TestData
    {
        public const string Password = "secret";
        public const string Server = "CN=Alpha/O=Test";
        public const string Names = "names.nsf";
        /// <summary>
        /// Document UNIDs in the test data; Alice is the document that alice() and the transfer
        /// tests read.
        /// </summary>
        public const string Alice = "AAAA0000000000000000000000000001";
        public const string Group = "AAAA0000000000000000000000000003";
        /// <summary>
        /// Becomes the suffix of every search result DN that TestAdapter produces.
        /// </summary>
        public const string AdapterDN = "ou=Notes,o=Test";

        /// <summary>
        /// Both paths are built from the test output directory, not the working directory; tests
        /// that clear NOTES_DATA_FILE call this again to restore it.
        /// </summary>
        public static void Reset()
        {
            Environment.SetEnvironmentVariable("NOTES_DATA_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "notes-data.xml"));
            Environment.SetEnvironmentVariable("ATLAS_CONFIG_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Atlas.xml"));
        }

        /// <summary>
        /// UseView and UseFilter are each true exactly when their value is non-null, so Config()
        /// with no arguments gives a plain names.nsf config with neither view nor filter.
        /// </summary>
        public static NotesDBConfig Config(string a_view = null, string a_filter = null, string a_database = Names)
        {
            return new NotesDBConfig
            {
                Servername = Server,
                DatabaseFilename = a_database,
                Password = Password,
                UseView = a_view != null,
                Viewname = a_view,
                UseFilter = a_filter != null,
                Filter = a_filter,
            };
        }

        public static ATTextLogger Logger(StringWriter a_writer)
        {
            // Writes into a_writer at level TRACE, so tests can read the logged lines back from
            // the StringWriter as text.
            return new ATTextLogger("Test", ATLogLevel.TRACE, a_writer);
        }
    }
}

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    /// <summary>
    /// A session on the tests' data with names.nsf open, disposed after each test.
    /// </summary>
    public abstract class NamesDatabaseTest : IDisposable
    {
        protected readonly VDNotesSession m_session;
        protected readonly VDNotesDatabase m_database;

        /// <summary>
        /// Reset runs before the session is created, so the session reads the test data file; the
        /// database is then opened on TestData.Server.
        /// </summary>
        protected NamesDatabaseTest()
        {
            TestData.Reset();
            m_session = VDNotesSession.Create(TestData.Password);
            m_database = m_session.GetDatabase(TestData.Server, TestData.Names);
        }

        /// <summary>
        /// The database is disposed before the session that opened it.
        /// </summary>
        public void Dispose()
        {
            m_database.Dispose();
            m_session.Dispose();
        }

        /// <summary>
        /// Looks the document up by its UNID on every call and wraps it in a new VDNotesDocument
        /// each time.
        /// </summary>
        protected VDNotesDocument alice()
        {
            return new VDNotesDocument(m_database.ObjectRef.GetDocumentByUNID(TestData.Alice));
        }
    }

    /// <summary>
    /// A derived adapter config, as an adapter writes one; the adapter node it reads is chosen
    /// per test.
    /// </summary>
    public class TestConfig : NotesAtlasConfig<TestConfig>
    {
        /// <summary>
        /// Being static, a change to this name applies to every TestConfig instance that reads its
        /// adapter node afterwards.
        /// </summary>
        public static string AdapterName = "listed";

        public string MailAddress;
        public int TraceLevel;

        protected override string getAdapterName()
        {
            return AdapterName;
        }

        /// <summary>
        /// Fills MailAddress from the mailbox node named by NodeAdapterMail and TraceLevel from the
        /// debug node "level".
        /// </summary>
        protected override bool addAdapterInitialization(System.Xml.XPath.XPathNavigator navigator)
        {
            getValue(selectMailboxNode(navigator, NodeAdapterMail), out MailAddress);
            getValue(selectDebugNode(navigator, "level"), out TraceLevel);
            return true;
        }
    }

    /// <summary>
    /// The adapter's part that the transferer needs.
    /// </summary>
    public class TestAdapter : CALBEREL.Atlas.VDir.Adapter.IVDAdapterSupportTransferer
    {
        public string BaseDN
        {
            get { return TestData.AdapterDN; }
        }

        /// <summary>
        /// Only the column id "adapter" has a constant value, which the search result test expects
        /// as the "adapter" attribute; every other id gets null.
        /// </summary>
        public object GetConstColumnValue(string a_columnId)
        {
            return a_columnId == "adapter" ? "TestAdapter" : null;
        }
    }
}
