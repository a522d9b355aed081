using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using Xunit;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    public class AdminTests
    {
        public AdminTests()
        {
            TestData.Reset();
        }

        [Fact]
        public void CheckPassword_ThrowsForAWrongPassword()
        {
            VDNotesAdminConfigHelper.CheckPassword(TestData.Password);
            Assert.Throws<VDirAdapterNotesException>(() => VDNotesAdminConfigHelper.CheckPassword("wrong"));
        }

        [Fact]
        public void DatabaseNames_OfAServer_NoneForAnUnknownOne()
        {
            Assert.Equal(new[] { "names.nsf", "empty.nsf" }, VDNotesAdminConfigHelper.GetDatabaseNames(TestData.Password, TestData.Server));
            Assert.Empty(VDNotesAdminConfigHelper.GetDatabaseNames(TestData.Password, "CN=Nowhere/O=Test"));
        }

        [Fact]
        public void ViewNames_OfADatabase_NoneForAMissingOne()
        {
            Assert.Equal(new[] { "People" }, VDNotesAdminConfigHelper.GetViewNames(TestData.Password, TestData.Server, TestData.Names));
            using (VDNotesSession session = VDNotesSession.Create(TestData.Password))
            {
                Assert.Empty(VDNotesAdminConfigHelper.GetViewNames(session, TestData.Server, "missing.nsf"));
            }
        }

        [Fact]
        public void DefaultServername_IsTheMailServer()
        {
            Assert.Equal(TestData.Server, VDNotesAdminConfigHelper.GetDefaultServername(TestData.Password));
            Assert.Equal("", VDNotesAdminConfigHelper.GetDefaultServername("wrong"));
        }

        [Fact]
        public void SourceColumns_AreItemsFixedColumnsAndTheViewsColumns()
        {
            var viewColumns = VDNotesAdminConfigHelper.GetSourceColumns(TestData.Config("People")).Select(a_col => a_col.ID).ToList();
            var allColumns = VDNotesAdminConfigHelper.GetSourceColumns(TestData.Config()).Select(a_col => a_col.ID).ToList();

            Assert.Contains("CellPhoneNumber", viewColumns);
            Assert.Contains("docref", viewColumns);
            Assert.Contains("NotesURL", viewColumns);
            Assert.Contains("Title", viewColumns);
            Assert.DoesNotContain("ListName", viewColumns);
            Assert.Contains("ListName", allColumns);
            Assert.DoesNotContain("Title", allColumns);
        }

        [Fact]
        public void ViewColumns_AsStringsAndAsColumns()
        {
            Assert.Equal(new[] { "LastName", "Title" }, VDNotesAdminConfigHelper.GetSourceColumnsFromViewAsString(TestData.Password, TestData.Server, TestData.Names, "People"));
            Assert.Empty(VDNotesAdminConfigHelper.GetSourceColumnsFromViewAsString(TestData.Password, TestData.Server, TestData.Names, "Nope"));
            using (VDNotesSession session = VDNotesSession.Create(TestData.Password))
            {
                List<VDColumn> columns = VDNotesColumns.CreateColumnListFromView(session, TestData.Server, TestData.Names, "People");
                IVDColumn[] converted = VDNotesAdminConfigHelper.ConvertToIvdColumnArray(columns.ToArray());

                Assert.Equal(new[] { "LastName", "Title" }, converted.Select(a_col => a_col.ID));
            }
        }
    }

    public class SearchTests : System.IDisposable
    {
        private readonly VDNotesSession m_session;
        private readonly RfcLdapDN m_adapterDN = new RfcLdapDN(TestData.AdapterDN);

        public SearchTests()
        {
            TestData.Reset();
            m_session = VDNotesSession.Create(TestData.Password);
        }

        public void Dispose()
        {
            m_session.Dispose();
        }

        private static RfcSearchRequest request(string a_baseDN, int a_scope, params string[] a_attributes)
        {
            return new RfcSearchRequest(new RfcLdapDN(a_baseDN), a_scope, a_attributes);
        }

        private static List<string> unids(IVDNotesDocEnumerable a_documents, int a_startPos = 0)
        {
            var result = new List<string>();
            IEnumerator<VDNotesDocument> enumerator = a_documents.GetDocEnumerator(a_startPos);
            while (enumerator.MoveNext())
                result.Add(enumerator.Current.ObjectRef.UniversalID);
            return result;
        }

        [Theory]
        [InlineData("People", null, 2)]
        [InlineData(null, null, 3)]
        [InlineData(null, "SELECT Form = \"Group\" | FirstName = \"Bob\" & Form = \"Person\"", 2)]
        public void DocumentEnumerator_OverAViewAllDocumentsOrAFilter(string a_view, string a_filter, int a_count)
        {
            using (IVDNotesDocEnumerable documents = VDNotesEnumeratorFactory.CreateDocumentEnumerator(m_session, TestData.Config(a_view, a_filter)))
            {
                Assert.Equal(a_count, documents.Count);
                Assert.Equal(a_count, unids(documents).Count);
                Assert.Equal(unids(documents).Skip(1), unids(documents, 1));
            }
        }

        [Fact]
        public void DocumentEnumerator_FormulaThatDoesNotCompile_GivesNothing()
        {
            using (IVDNotesDocEnumerable documents = VDNotesEnumeratorFactory.CreateDocumentEnumerator(m_session, TestData.Config(null, "@Unknown(1)")))
            {
                Assert.Equal(0, documents.Count);
                Assert.Empty(unids(documents));
            }
        }

        [Fact]
        public void DocumentCollection_OneUidBelowTheAdapter_OrAll()
        {
            using (IVDNotesDocEnumerable one = VDNotesEnumeratorFactory.CreateDocumentCollection(m_adapterDN, m_session, TestData.Config(), request("uid=" + TestData.Group + "," + TestData.AdapterDN, 0), "test"))
            using (IVDNotesDocEnumerable unknown = VDNotesEnumeratorFactory.CreateDocumentCollection(m_adapterDN, m_session, TestData.Config(), request("uid=NOPE," + TestData.AdapterDN, 0), "test"))
            using (IVDNotesDocEnumerable all = VDNotesEnumeratorFactory.CreateDocumentCollection(m_adapterDN, m_session, TestData.Config(), request(TestData.AdapterDN, 1), "test"))
            {
                Assert.Equal(new[] { TestData.Group }, unids(one));
                Assert.Empty(unids(unknown));
                Assert.Equal(3, unids(all).Count);
            }
        }

        [Theory]
        [InlineData("People", null, TestData.Alice, 1)]
        [InlineData("People", null, TestData.Group, 0)]
        [InlineData(null, "SELECT Form = \"Person\"", TestData.Group, 0)]
        public void DocumentCollection_OneUid_OnlyInsideTheViewOrFilter(string a_view, string a_filter, string a_uid, int a_count)
        {
            using (IVDNotesDocEnumerable one = VDNotesEnumeratorFactory.CreateDocumentCollection(m_adapterDN, m_session, TestData.Config(a_view, a_filter), request("uid=" + a_uid + "," + TestData.AdapterDN, 0), "test"))
            {
                Assert.Equal(a_count, unids(one).Count);
            }
        }

        private List<RfcSearchResultEntry> search(RfcSearchRequest a_request, NotesTransferStrategyData a_data, INotesAtlasConfig a_debugConfig = null, CALBEREL.Atlas.Log.IATLog a_log = null)
        {
            var transferer = new VDNotesSearchResultTransferer(new NotesTransferStrategyFactory(), new TestAdapter(), "test");
            using (IVDNotesDocEnumerable documents = VDNotesEnumeratorFactory.CreateDocumentEnumerator(m_session, TestData.Config("People")))
            {
                return VDNotesEnumeratorFactory.CreateEnumerator(MappingHelper.CreateDefaultMappingForNotesPrivate(), documents, a_request, transferer, a_data, a_debugConfig, "test", a_log).ToList();
            }
        }

        [Fact]
        public void Enumerator_GivesTheEntriesWithTheRequestedAttributes()
        {
            var data = new NotesTransferStrategyData { NotesConfig = TestData.Config(), AdapterType = "NOTES" };
            List<RfcSearchResultEntry> entries = search(request(TestData.AdapterDN, 1, "mail", "sn"), data);

            Assert.Equal(new[] { "uid=" + TestData.Alice + "," + TestData.AdapterDN, "uid=AAAA0000000000000000000000000002," + TestData.AdapterDN }, entries.Select(a_entry => a_entry.DN));
            Assert.Equal(new[] { "alice@example.org" }, entries[0].Attributes["mail"]);
            Assert.Equal(new[] { "Archer" }, entries[0].Attributes["sn"]);
            Assert.False(entries[0].Attributes.ContainsKey("givenName"));
        }

        [Theory]
        [InlineData("Alice", true)]
        [InlineData("carol", false)]
        public void Enumerator_LogsTheEntriesOfATracedMailbox(string a_mail, bool a_logged)
        {
            TestConfig.AdapterName = "listed";
            var log = new StringWriter();
            var data = new NotesTransferStrategyData { NotesConfig = TestData.Config(), AdapterType = "NOTES", Mail = a_mail };
            search(request(TestData.AdapterDN, 1), data, TestConfig.CreateInstance(), TestData.Logger(log));

            Assert.Equal(a_logged, log.ToString().Contains("dn: uid=" + TestData.Alice));
        }

        [Fact]
        public void RequestedAttributes_AllNoneOrTheMappedOnesOfAList()
        {
            VDMapping mapping = MappingHelper.CreateDefaultMappingForNotesPrivate();
            HashSet<string> all = VDNotesFilterHelper.GetRequestedAttributes(request(TestData.AdapterDN, 1, "*"), mapping);

            Assert.Contains("FirstName", all);
            Assert.Contains("hasPhoto", all);
            Assert.DoesNotContain("adapter", all);
            Assert.DoesNotContain("docref", all);
            Assert.Equal(all, VDNotesFilterHelper.GetRequestedAttributes(request(TestData.AdapterDN, 1), mapping));
            Assert.Equal(new[] { "UniversalID" }, VDNotesFilterHelper.GetRequestedAttributes(request(TestData.AdapterDN, 1, "1.1"), mapping));
            Assert.Equal(all, VDNotesFilterHelper.GetRequestedAttributes(request(TestData.AdapterDN, 1, "*", "+"), mapping));
            Assert.True(VDNotesFilterHelper.GetRequestedAttributes(request(TestData.AdapterDN, 1, "MAIL", "givenName", "adapter"), mapping)
                .SetEquals(new[] { "email_1", "FirstName", "UniversalID" }));
        }

        [Theory]
        [InlineData(TestData.AdapterDN, 1, true)]
        [InlineData("uid=X," + TestData.AdapterDN, 0, true)]
        [InlineData("uid=X," + TestData.AdapterDN, 1, false)]
        [InlineData("cn=Y,uid=X," + TestData.AdapterDN, 0, false)]
        public void IsValid_OnlyForTheAdapterOrOneDocumentBelowIt(string a_baseDN, int a_scope, bool a_valid)
        {
            Assert.Equal(a_valid, VDNotesFilterHelper.IsValid(request(a_baseDN, a_scope), m_adapterDN));
            Assert.False(VDNotesFilterHelper.IsValid(null, m_adapterDN));
        }
    }
}
