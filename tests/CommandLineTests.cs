using Xunit;

namespace CALBEREL.Atlas.VDir.Adapter.Notes.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void Parse_KeepsEveryArgument_LookupIgnoresCase()
        {
            var parser = new NotesCommandLineParser();
            parser.Parse(new[] { "-Server:Alpha", "/db=names.nsf", "-Trace", "plain", "-a:b=c" });

            Assert.Equal("Alpha", parser["server"].Value);
            Assert.Equal("Server", parser["SERVER"].Argument);
            Assert.Equal("names.nsf", parser["DB"].Value);
            Assert.Null(parser["trace"].Value);
            NotesCommandLineArg plain;
            Assert.True(parser.TryGetArgument("Plain", out plain));
            Assert.Equal("b", parser["a"].Value);
            Assert.Null(parser["missing"]);
        }

        [Fact]
        public void Match_KeepsOnlyPredefinedKeys()
        {
            var parser = new NotesCommandLineParser(new[] { "Server", "Password", null, "" });
            parser.Match(new[] { "-server:Alpha", "password=secret", "-other:x" });

            Assert.True(parser.PredefinedKeys.SetEquals(new[] { "server", "password" }));
            Assert.Equal("Alpha", parser["Server"].Value);
            Assert.Equal("secret", parser["password"].Value);
            Assert.Null(parser["other"]);
        }

        [Fact]
        public void RepeatedArgument_TheLastCounts()
        {
            var parser = new NotesCommandLineParser(new[] { "Server" });
            parser.Parse(new[] { "-server:Alpha", "/SERVER=Beta", "-x" });

            Assert.Equal("Beta", parser["server"].Value);
            Assert.NotNull(parser["x"]);
            parser.Match(new[] { "-Server:Alpha", "server:Gamma" });
            Assert.Equal("Gamma", parser["server"].Value);
        }

        [Theory]
        [InlineData("-")]
        [InlineData("/")]
        [InlineData("-:x")]
        [InlineData("")]
        public void Parse_RefusesALoneDashAndAnEmptyKey(string a_arg)
        {
            Assert.Null(NotesCommandLineArg.Parse(a_arg));
        }

        [Theory]
        [InlineData("x")]
        [InlineData("-=x")]
        [InlineData("-other:x")]
        public void Match_RefusesShortEmptyAndUnknownKeys(string a_arg)
        {
            Assert.Null(NotesCommandLineArg.Match(NotesCommandLineParser.CreateKeys(new[] { "x", "Server" }), a_arg));
        }
    }
}
