using System;
using System.Collections.Generic;
using CALBEREL.Atlas.VDir.Mapping;
using Xunit;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    public class SessionTests
    {
        public SessionTests()
        {
            TestData.Reset();
        }

        [Fact]
        public void Create_FillsNotesInfos_DisposeTwiceIsSafe()
        {
            NotesInfos.NotesVersion = null;
            VDNotesSession session = VDNotesSession.Create(TestData.Password);

            Assert.Equal("Release 9.0.1", NotesInfos.NotesVersion);
            Assert.Equal(405, NotesInfos.NotesBuildVersion);
            session.Dispose();
            session.Dispose();
            Assert.Null(session.Session);
        }

        [Fact]
        public void Create_RefusesAnEmptyPassword()
        {
            var e = Assert.Throws<VDirAdapterNotesException>(() => VDNotesSession.Create(""));

            Assert.Equal("An empty Notes password is not allowed.", e.Message);
        }

        [Fact]
        public void Create_ReportsAWrongPasswordAndAMissingClient()
        {
            string prefix = ResXNotesCltExport.Ids_Exception_NotesClientNotInstalledObj("");
            var wrong = Assert.Throws<VDirAdapterNotesException>(() => VDNotesSession.Create("wrong"));
            Environment.SetEnvironmentVariable("NOTES_DATA_FILE", null);
            var noClient = Assert.Throws<VDirAdapterNotesException>(() => VDNotesSession.Create(TestData.Password));

            Assert.StartsWith("The Notes session could not be started", prefix);
            Assert.StartsWith(prefix, wrong.Message);
            Assert.StartsWith(prefix, noClient.Message);
        }

        [Fact]
        public void GetDatabase_OpensAHeldDatabase_OrFailsOverToAReplica()
        {
            using (VDNotesSession session = VDNotesSession.Create(TestData.Password))
            {
                using (VDNotesDatabase database = session.GetDatabase(TestData.Server, "NAMES.nsf"))
                {
                    Assert.True(database.ObjectRef.IsOpen);
                    Assert.Equal("names.nsf", database.ObjectRef.FilePath);
                }
                using (VDNotesDatabase database = session.GetDatabase("CN=Down/O=Test", TestData.Names))
                {
                    Assert.True(database.ObjectRef.IsOpen);
                    Assert.Equal(3, database.ObjectRef.AllDocuments.Count);
                }
            }
        }

        [Fact]
        public void GetDatabase_ReportsADatabaseThatIsNotAvailable()
        {
            using (VDNotesSession session = VDNotesSession.Create(TestData.Password))
            {
                var e = Assert.Throws<VDirAdapterNotesException>(() => session.GetDatabase(TestData.Server, "missing.nsf"));

                Assert.Equal("The Notes database missing.nsf on server " + TestData.Server + " is not available.", e.Message);
            }
        }

        [Fact]
        public void GetView_ReportsAViewThatIsNotAvailable()
        {
            using (VDNotesSession session = VDNotesSession.Create(TestData.Password))
            using (VDNotesDatabase database = session.GetDatabase(TestData.Server, TestData.Names))
            {
                var e = Assert.Throws<VDirAdapterNotesException>(() => session.GetView(database, TestData.Server, TestData.Names, "Nope"));
                Assert.Equal("The Notes view Nope is not available.", e.Message);
                using (VDNotesView view = session.GetView(database, TestData.Server, TestData.Names, "people"))
                {
                    Assert.Equal("People", view.ObjectRef.Name);
                }
            }
        }
    }

    public class RecordTests : NamesDatabaseTest
    {
        private static string[] values(IVDRecord a_record, string a_key)
        {
            IVDValue value;
            Assert.True(a_record.TryGetValue(a_key, out value), a_key);
            var result = new string[value.ValueCount];
            for (int i = 0; i < result.Length; i++)
                result[i] = value.GetStringValue(i);
            return result;
        }

        [Fact]
        public void Record_ReadsSpecialColumnsAndItems()
        {
            var record = new VDNotesRecord(alice(), null, null, "test");
            IVDValue missing;

            Assert.Equal(new[] { TestData.Alice }, values(record, "UniversalID"));
            Assert.Equal(new[] { "8F6" }, values(record, "NotesID"));
            Assert.Equal(new[] { "notes://Alpha/names.nsf/0/" + TestData.Alice + "?OpenDocument" }, values(record, "NotesURL"));
            Assert.Equal(new[] { "False" }, values(record, "hasPhoto"));
            Assert.Equal(new[] { "Archer" }, values(record, "LastName"));
            Assert.Equal(new[] { "10115" }, values(record, "OfficeZIP"));
            Assert.Equal(new[] { "111", "222" }, values(record, "CellPhoneNumber"));
            Assert.False(record.TryGetValue("Title", out missing));
            Assert.Null(missing);
        }

        private class UpperCaseFilter : VDNotesRecordFilter
        {
            public UpperCaseFilter() : base("test") { }
            public override string FilterString(string a_notesValue) { return a_notesValue.ToUpperInvariant(); }
            public override string FilterUniversalID(string a_universalID) { return "id-" + a_universalID; }
        }

        [Fact]
        public void Record_PassesValuesThroughItsFilter()
        {
            var record = new VDNotesRecord(alice(), new UpperCaseFilter(), null, "test");

            Assert.Equal(new[] { "ALICE" }, values(record, "FirstName"));
            Assert.Equal(new[] { "id-" + TestData.Alice }, values(record, "UniversalID"));
        }

        [Fact]
        public void RestrictedRecord_AnswersOnlyTheRequestedColumns()
        {
            var record = new VDNotesRecordRestricted(new HashSet<string> { "FirstName" }, alice(), null, null);
            IVDValue value;

            Assert.Equal(new[] { "Alice" }, values(record, "FirstName"));
            Assert.False(record.TryGetValue("LastName", out value));
        }
    }
}
