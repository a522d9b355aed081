/*
 * Checks the mapping helpers and link builder, then runs each transfer strategy from
 * NotesTransferStrategyFactory on a VDNotesRecord built from the Alice document. TransferTests
 * derives from NamesDatabaseTest, so each test opens a fresh session and database, and the record
 * is built in the constructor. The transfer helper wraps one settings object in a mapping entry
 * that reads FirstName and lets the factory pick the strategy. The last tests pass a whole default
 * mapping through VDNotesSearchResultTransferer with TestAdapter, once with transfer data and once
 * without.
 */
using System.Xml.Linq;
using CALBEREL.Atlas.VDir.Adapter.Notes.Transfer;
using CALBEREL.Atlas.VDir.LDAP.Rfc2251;
using CALBEREL.Atlas.VDir.Mapping;
using Xunit;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    public class MappingAndLinkTests
    {
        [Fact]
        public void DefaultMapping_IsTheThreshold_PrivateMappingPasses()
        {
            // The default mapping is named KeyMapping and is invalid as created; one added entry
            // makes it valid, the private default mapping is valid as created, and null is
            // invalid.
            VDMapping mapping = MappingHelper.CreateDefaultMapping();

            Assert.Equal(MappingHelper.KeyMapping, mapping.Name);
            Assert.False(MappingHelper.IsMappingValid(mapping));
            mapping.AddMappingEntry(new VDMappingEntry("x", "y", new VDAppendTransferStrategySettings(), VDMappingEntryFlags.DefaultCheck));
            Assert.True(MappingHelper.IsMappingValid(mapping));
            Assert.True(MappingHelper.IsMappingValid(MappingHelper.CreateDefaultMappingForNotesPrivate()));
            Assert.False(MappingHelper.IsMappingValid(null));
        }

        [Fact]
        public void CheckMapping_ThrowsTheResourceMessage()
        {
            MappingHelper.CheckMapping(MappingHelper.CreateDefaultMappingForNotesPrivate());
            // CheckMapping returns without throwing for the valid private mapping and throws
            // VDirAdapterNotesException for the empty default one.
            var e = Assert.Throws<VDirAdapterNotesException>(() => MappingHelper.CheckMapping(MappingHelper.CreateDefaultMapping()));

            Assert.StartsWith("The Notes mapping is not valid", e.Message);
        }

        [Theory]
        [InlineData("CN=Srv1/O=Org", "Srv1")]
        [InlineData("cn=Srv1", "Srv1")]
        [InlineData("CN=Srv1,O=Org", "Srv1")]
        [InlineData(" Srv1/Org ", "Srv1/Org")]
        [InlineData(null, "")]
        public void ExtractServername_TakesTheCommonName(string a_server, string a_expected)
        {
            // A leading "CN=" in any case is dropped and the name ends at the first '/' or ',';
            // input without that prefix is only trimmed, so " Srv1/Org " keeps its slash, and null
            // gives "".
            Assert.Equal(a_expected, NotesLinkBuilder.ExtractServername(a_server));
        }

        [Fact]
        public void Links_NameServerDatabaseAndId()
        {
            var config = new NotesDBConfig { Servername = "CN=Srv1/O=Org", DatabaseFilename = "names.nsf" };

            // Both strings use the extracted name "Srv1", not the full "CN=Srv1/O=Org", followed
            // by the database file name and the document id.
            Assert.Equal("http://Srv1/names.nsf/0/ABC?OpenDocument", NotesLinkBuilder.CreateNotesPublicWebLink(config, "ABC"));
            Assert.Equal("TABLE=NOTES;SERVER=Srv1;DBS=names.nsf;ID=ABC", NotesLinkBuilder.CreateRecordInfo(config, "ABC"));
        }
    }

    public class TransferTests : NamesDatabaseTest
    {
        private static readonly NotesTransferStrategyFactory s_factory = new NotesTransferStrategyFactory();
        /// <summary>
        /// Strategies read server and database from NotesConfig; AdapterType "NOTES" shows up in
        /// the Application and Server values.
        /// </summary>
        private readonly NotesTransferStrategyData m_data = new NotesTransferStrategyData { NotesConfig = TestData.Config(), AdapterType = "NOTES" };
        private readonly VDNotesRecord m_record;

        public TransferTests()
        {
            m_record = new VDNotesRecord(alice(), null, null, "test");
        }

        /// <summary>
        /// Maps source column FirstName to "dest", has the factory pick the strategy matching
        /// a_settings, and returns that strategy's result for m_record; the ref flag it may set is
        /// ignored.
        /// </summary>
        private bool transfer(IVDTransferStrategySettings a_settings, object a_param, IVDValue a_destVal)
        {
            var entry = new VDMappingEntry("FirstName", "dest", a_settings, VDMappingEntryFlags.DefaultCheck);
            bool more = false;
            return s_factory.GetStrategy(a_settings).Transfer(m_record, entry, 0, true, a_param, a_destVal, ref more, null);
        }

        [Theory]
        [InlineData("VDNotesRecordInfoTransferStrategy", "TABLE=NOTES;SERVER=Alpha;DBS=names.nsf;ID=" + TestData.Alice)]
        [InlineData("VDNotesDbAppVersionTransferStrategySettings", "Release 9.0.1")]
        [InlineData("VDNotesDbApplicationTransferStrategySettings", "NOTES")]
        [InlineData("VDNotesDbDataBaseTransferStrategySettings", "names.nsf")]
        [InlineData("VDNotesDbEntityTypeTransferStrategySettings", "")]
        [InlineData("VDNotesDbInstanceTransferStrategySettings", "")]
        [InlineData("VDNotesDbNativeIdTransferStrategySettings", TestData.Alice)]
        [InlineData("VDNotesDbParentIdTransferStrategySettings", "")]
        [InlineData("VDNotesDbServerTransferStrategySettings", "Alpha|NOTES")]
        public void EachNotesStrategy_WritesItsValue(string a_strategyType, string a_expected)
        {
            // Each name is built from an empty column element and must report that same name back
            // as StrategyType.
            IVDTransferStrategySettings settings = NotesTransferStrategyFactory.CreateTSSFromXml(a_strategyType, new XElement("column"));
            var destVal = new VDValue(new VDColumn("dest"));

            Assert.Equal(a_strategyType, settings.StrategyType);
            Assert.True(transfer(settings, m_data, destVal));
            Assert.Equal(1, destVal.ValueCount);
            // For example, the Server strategy joins ExtractServername("CN=Alpha/O=Test") =
            // "Alpha" and AdapterType "NOTES" with '|' to give "Alpha|NOTES"; entity type,
            // instance and parent id yield empty strings that still count as one value.
            Assert.Equal(a_expected, destVal.GetStringValue(0));
        }

        [Theory]
        [InlineData("VDNotesRecordInfoTransferStrategy")]
        [InlineData("VDNotesDbDataBaseTransferStrategySettings")]
        [InlineData("VDNotesDbServerTransferStrategySettings")]
        public void StrategiesThatNeedNotesData_WriteNothingWithoutIt(string a_strategyType)
        {
            var destVal = new VDValue(new VDColumn("dest"));

            // Without transfer data these strategies return false and add no value.
            Assert.False(transfer(NotesTransferStrategyFactory.CreateTSSFromXml(a_strategyType, null), null, destVal));
            Assert.Equal(0, destVal.ValueCount);
        }

        [Fact]
        public void OtherStrategyNames_GoToTheDefaultFactory()
        {
            var destVal = new VDValue(new VDColumn("dest"));

            // CreateTSSFromXml returns null for a name that is not one of its own, yet GetStrategy
            // still serves VDAppendTransferStrategySettings, which copies FirstName "Alice"
            // through.
            Assert.Null(NotesTransferStrategyFactory.CreateTSSFromXml("VDAppendTransferStrategy", null));
            Assert.True(transfer(new VDAppendTransferStrategySettings(), m_data, destVal));
            Assert.Equal("Alice", destVal.GetStringValue(0));
        }

        [Fact]
        public void SearchResult_CarriesTheWebLinkAndTheRecordInfo()
        {
            var transferer = new VDNotesSearchResultTransferer(s_factory, new TestAdapter(), "test");
            RfcSearchResultEntry entry = transferer.Transfer(MappingHelper.CreateDefaultMapping(), m_record, m_data);

            // The DN is "uid=" plus the document UNID, then ',' and TestAdapter.BaseDN.
            Assert.Equal("uid=" + TestData.Alice + "," + TestData.AdapterDN, entry.DN);
            // docref holds the public web link prefixed with "Internet;".
            Assert.Equal(new[] { "Internet;http://Alpha/names.nsf/0/" + TestData.Alice + "?OpenDocument" }, entry.Attributes["docref"]);
            Assert.Equal(new[] { "TABLE=NOTES;SERVER=Alpha;DBS=names.nsf;ID=" + TestData.Alice }, entry.Attributes["recordInfo"]);
            Assert.Equal(new[] { "TestAdapter" }, entry.Attributes["adapter"]);
        }

        [Fact]
        public void SearchResult_WithoutNotesData_HasTheBaseDocRefs()
        {
            var transferer = new VDNotesSearchResultTransferer(s_factory, new TestAdapter(), "test");
            RfcSearchResultEntry entry = transferer.Transfer(MappingHelper.CreateDefaultMapping(), m_record, null);

            // Without transfer data, docref and recordInfo are left out, while entryID still holds
            // the UNID.
            Assert.Equal(new[] { TestData.Alice }, entry.Attributes["entryID"]);
            Assert.False(entry.Attributes.ContainsKey("docref"));
            Assert.False(entry.Attributes.ContainsKey("recordInfo"));
        }
    }
}
