using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.XPath;
using Xunit;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    public class ConfigTests
    {
        public ConfigTests()
        {
            TestData.Reset();
            TestConfig.AdapterName = "listed";
        }

        [Fact]
        public void Settings_AreReadFromAtlasXml_ThroughTheHooks()
        {
            TestConfig config = TestConfig.CreateInstance();

            Assert.Null(config.LastError);
            Assert.Equal("notes-box", config.MailboxName);
            Assert.Equal(NotesMailboxTraceListingType.List, config.ListMailboxes);
            Assert.Equal(new[] { "alice", "bob" }, config.MailboxTraceList.Keys.ToArray());
            Assert.Equal("Alice", config.MailboxTraceList["alice"]);
            Assert.True(config.HasTraceMailbox("ALICE"));
            Assert.False(config.HasTraceMailbox("carol"));
            Assert.False(config.HasTraceMailbox(null));
            Assert.Equal("box@example.org", config.MailAddress);
            Assert.Equal(31, config.TraceLevel);
            Assert.Same(TestConfig.Instance, TestConfig.Instance);
        }

        [Theory]
        [InlineData("all", NotesMailboxTraceListingType.All, true)]
        [InlineData("none", NotesMailboxTraceListingType.None, false)]
        [InlineData("notrace", NotesMailboxTraceListingType.None, false)]
        public void ListingType_DecidesWhichMailboxesAreTraced(string a_adapter, NotesMailboxTraceListingType a_type, bool a_traced)
        {
            TestConfig.AdapterName = a_adapter;
            TestConfig config = TestConfig.CreateInstance();

            Assert.Equal(a_type, config.ListMailboxes);
            Assert.Equal(a_traced, config.HasTraceMailbox("alice"));
        }

        [Fact]
        public void MissingTraceNode_LeavesNoTraceList()
        {
            TestConfig.AdapterName = "notrace";
            TestConfig config = TestConfig.CreateInstance();

            Assert.Equal("no-trace-box", config.MailboxName);
            Assert.Null(config.MailboxTraceList);
        }

        [Fact]
        public void Instance_IsHandedOutOnlyOnceLoaded()
        {
            var first = new Thread(() => { var loaded = SlowConfig.Instance; });
            first.Start();
            Assert.True(SlowConfig.Loading.WaitOne(5000));
            string mail = null;
            var second = new Thread(() => mail = SlowConfig.Instance.MailAddress);
            second.Start();
            second.Join(1000);
            SlowConfig.Release.Set();
            second.Join();
            first.Join();

            Assert.Equal("box@example.org", mail);
        }

        [Fact]
        public void NoConfigPath_ReportsLastError_AndReadsNothing()
        {
            Environment.SetEnvironmentVariable("ATLAS_CONFIG_FILE", null);
            TestConfig config = TestConfig.CreateInstance();

            Assert.Contains("ATLAS_CONFIG_FILE", config.LastError);
            Assert.Null(config.MailboxName);
            Assert.Equal(NotesMailboxTraceListingType.None, config.ListMailboxes);
        }
    }

    /// <summary>
    /// A derived config whose hook holds its load until the test lets it go on.
    /// </summary>
    public class SlowConfig : NotesAtlasConfig<SlowConfig>
    {
        public static readonly ManualResetEvent Loading = new ManualResetEvent(false);
        public static readonly ManualResetEvent Release = new ManualResetEvent(false);

        public string MailAddress;

        protected override string getAdapterName()
        {
            return "listed";
        }

        protected override bool addAdapterInitialization(XPathNavigator navigator)
        {
            Loading.Set();
            Release.WaitOne(10000);
            getValue(selectMailboxNode(navigator, NodeAdapterMail), out MailAddress);
            return true;
        }
    }

    /// <summary>
    /// Derives from the helpers as a derived config does, to reach them.
    /// </summary>
    public class ConfigFunctionTests : NotesAtlasConfigFunctions
    {
        private static XPathNavigator node(string a_xml)
        {
            return new XPathDocument(new StringReader(a_xml)).CreateNavigator().SelectSingleNode("/*");
        }

        [Fact]
        public void Attributes_ConvertOrFallBackToTheDefault()
        {
            XPathNavigator element = node("<n flag='Yes' off='no' count='0x10' bad='x' />");
            bool flag;
            int number;
            string text;

            Assert.True(getAttribute(element, "flag", out flag));
            Assert.True(flag);
            Assert.True(getAttribute(element, "off", true, out flag));
            Assert.False(flag);
            Assert.True(getAttribute(element, "count", out number));
            Assert.Equal(16, number);
            Assert.False(getAttribute(element, "bad", 7, out number));
            Assert.Equal(7, number);
            Assert.False(getAttribute(element, "missing", "default", out text));
            Assert.Equal("", text);
            Assert.False(getAttribute(null, "flag", "default", out text));
            Assert.Equal("default", text);
        }

        [Fact]
        public void Values_AndNumbers_FollowTheirPrefixRules()
        {
            string text;
            int number;

            Assert.False(getValue(node("<n>0X1F</n>"), out text, out number));
            Assert.Equal("0X1F", text);
            Assert.True(convert("0xFFFFFFFF", out number));
            Assert.Equal(-1, number);
            Assert.True(toNumber("0X1F", 0, out number));
            Assert.Equal(31, number);
            Assert.True(toNumber("-12", 0, out number));
            Assert.Equal(-12, number);
            Assert.False(toNumber("0xZZ", 5, out number));
            Assert.Equal(5, number);
        }

        [Fact]
        public void AppendNode_WritesOneElementLine()
        {
            var sb = new StringBuilder();
            appendNode(sb, "type", "GetContacts");
            appendNode(sb, "empty", null);
            appendNode(sb, null, "ignored");

            Assert.Equal("<type>GetContacts</type>" + Environment.NewLine + "<empty></empty>" + Environment.NewLine, sb.ToString());
        }

        [Fact]
        public void Registry_WithoutTheInstallDirectory_GivesNoPath()
        {
            string error;

            Assert.Null(getAtlasConfigFileByRegistry(out error));
            Assert.NotNull(error);
        }
    }
}
