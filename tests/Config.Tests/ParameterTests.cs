/*
 * Tests two settings classes that load from and save to an XML config file. AuthenticationStrings
 * reads Login, Pwd and Domain under a named tag of the root element, and WindowParameter holds a
 * window's height, width and splitter distance. xUnit makes a new class instance for each test, so
 * each test gets its own random folder under the temp directory. The constructor creates that
 * folder and Dispose deletes it with everything in it. A test either writes the config text first
 * or starts with no file at all.
 */
using System;
using System.IO;
using torvaNex.Library.Configuration;
using Xunit;

namespace Config.Tests
{
    public class ParameterTests : IDisposable
    {
        /// <summary>
        /// A fresh random name for each instance, so tests never share a config or log file.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ParameterTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        private string Cfg { get { return Path.Combine(dir, "config.xml"); } }

        private string Log { get { return Path.Combine(dir, "log.txt"); } }

        [Fact]
        public void AuthenticationStringsReadTheRootTagsChildren()
        {
            File.WriteAllText(Cfg, "<root><Auth><Login>DOM\\alice</Login><Pwd>secret</Pwd><Domain>DOM</Domain></Auth></root>");
            // The tag is looked up below the root element; the second argument is the log file
            // path.
            AuthenticationStrings auth = AuthenticationStrings.ObtainFromConfig(Cfg, Log, "Auth");
            Assert.True(auth.found);
            Assert.True(auth.valid);
            Assert.Equal("DOM\\alice", auth.login);
            Assert.Equal("secret", auth.pwd);
            Assert.Equal("DOM", auth.domain);
        }

        [Fact]
        public void AuthenticationStringsSkipDuplicatesAndMissingRoot()
        {
            File.WriteAllText(Cfg, "<root><Auth><Login>a</Login><Login>b</Login></Auth></root>");
            AuthenticationStrings auth = AuthenticationStrings.ObtainFromConfig(Cfg, Log, "Auth");
            Assert.True(auth.found);
            // A duplicated Login makes the entry invalid and leaves login empty, although the tag
            // itself was found.
            Assert.False(auth.valid);
            Assert.Equal("", auth.login);

            Assert.False(AuthenticationStrings.ObtainFromConfig(Cfg, Log, "Other").found);
        }

        [Fact]
        public void WindowParameterSavesAndLoads()
        {
            // No config file exists yet, so every value keeps its default of -1.
            WindowParameter window = WindowParameter.ObtainFromConfig(Cfg, Log, "MainWindow");
            Assert.Equal(-1, window.FormHeight);
            window.FormHeight = 480;
            window.FormWidth = 640;
            window.SplitterDistance = 120;
            Assert.True(window.Save());
            window.FormHeight = 500;
            // The second Save replaces the stored height rather than adding a second entry, as the
            // reload shows 500.
            Assert.True(window.Save());

            WindowParameter loaded = WindowParameter.ObtainFromConfig(Cfg, Log, "MainWindow");
            Assert.Equal(500, loaded.FormHeight);
            Assert.Equal(640, loaded.FormWidth);
            Assert.Equal(120, loaded.SplitterDistance);
        }

        [Fact]
        public void WindowParameterKeepsDefaultForBadValues()
        {
            // 99999 and the non-numeric "wide" both leave -1, while 5 is accepted; the test pins
            // no exact bounds.
            File.WriteAllText(Cfg, "<root><MainWindow><FormHeight>99999</FormHeight><FormWidth>wide</FormWidth><SplitterDistance>5</SplitterDistance></MainWindow></root>");
            WindowParameter window = WindowParameter.ObtainFromConfig(Cfg, Log, "MainWindow");
            Assert.Equal(-1, window.FormHeight);
            Assert.Equal(-1, window.FormWidth);
            Assert.Equal(5, window.SplitterDistance);
        }
    }
}
