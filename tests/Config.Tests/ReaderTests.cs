/*
 * Tests GenericXMLConfigReader, which answers queries on an XML config file by element name or by
 * XPath. The queries return values, arrays, counts and attributes. A missing file or node reads as
 * an empty string or 0 rather than throwing, and the caught exception goes to the log file named
 * in the constructor. ReloadConfig reads the file from disk again. Each test has its own temporary
 * folder, deleted in Dispose.
 */
using System;
using System.IO;
using torvaNex.Library.Configuration;
using Xunit;

namespace Config.Tests
{
    public class ReaderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ReaderTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Each call replaces config.xml in this test's folder and returns its path.
        /// </summary>
        private string Write(string xml)
        {
            string path = Path.Combine(dir, "config.xml");
            File.WriteAllText(path, xml);
            return path;
        }

        private string Log { get { return Path.Combine(dir, "log.txt"); } }

        [Fact]
        public void ReadsValuesCountsAndAttributes()
        {
            var reader = new GenericXMLConfigReader(Write(
                "<root><Server port='5222'>host1</Server><Server port='5223'>host2</Server><Group><A/><A/><B/></Group></root>"), Log);
            Assert.True(reader.FileExists);
            Assert.Equal("host1", reader.GetFirstElementValue("Server"));
            Assert.Equal(new[] { "host1", "host2" }, reader.GetElementValueArray("Server"));
            // The predicate on the attribute selects the second Server, not the first.
            Assert.Equal("host2", reader.GetElementValueByXPath("//Server[@port='5223']"));
            Assert.Equal(2, reader.GetElementCountXPath("//Server"));
            // Only children named A are counted, so the B is left out: 2, not 3.
            Assert.Equal(2, reader.GetElementChildCountXPath("//Group", "A"));
            Assert.Equal("5222", reader.GetFirstElementAttribute("Server", "port"));
            // Values come in document order, like the element values above.
            Assert.Equal(new[] { "5222", "5223" }, reader.GetElementAttributeArray("Server", "port"));
            Assert.True(reader.ExistsAttribute("//Server", "port"));
        }

        [Fact]
        public void MissingNodeGivesEmptyValueAndLogsIt()
        {
            var reader = new GenericXMLConfigReader(Write("<root><A>1</A></root>"), Log);
            Assert.False(reader.ExistsNode("//Missing"));
            Assert.Equal("", reader.GetFirstElementValue("Missing"));
            Assert.Equal(0, reader.GetElementChildCountXPath("//Missing", "A"));
            // The failed lookups were not thrown to the caller; the log file holds the exception's
            // type name.
            Assert.Contains("NullReferenceException", File.ReadAllText(Log));
        }

        [Fact]
        public void AttributeMissingOnFirstMatchGivesEmptyValue()
        {
            var reader = new GenericXMLConfigReader(Write("<root><Server>host1</Server><Server port='5223'>host2</Server></root>"), Log);
            // The first match has no port attribute, so the result is empty even though the second
            // Server has one.
            Assert.Equal("", reader.GetElementAttributeByXPath("//Server", "port"));
            Assert.Equal("", reader.GetFirstElementAttribute("Server", "port"));
        }

        [Fact]
        public void MissingFileIsReportedAndReadsEmpty()
        {
            // No file is written here; the reader is still constructed and reports the file as
            // absent.
            var reader = new GenericXMLConfigReader(Path.Combine(dir, "none.xml"), Log);
            Assert.False(reader.FileExists);
            Assert.Equal("", reader.GetFirstElementValue("A"));
            Assert.False(reader.ExistsNode("//A"));
        }

        [Fact]
        public void ReloadSeesChangesOnDisk()
        {
            string path = Write("<root><A>1</A></root>");
            var reader = new GenericXMLConfigReader(path, Log);
            // The file changes after the reader was built; ReloadConfig must return true and pick
            // up the new value.
            File.WriteAllText(path, "<root><A>2</A></root>");
            Assert.True(reader.ReloadConfig());
            Assert.Equal("2", reader.GetFirstElementValue("A"));
        }
    }
}
