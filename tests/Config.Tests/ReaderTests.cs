using System.IO;
using torvaNex.Library.Configuration;
using Xunit;

namespace Config.Tests
{
    public class ReaderTests
    {
        [Fact]
        public void ReadsValues()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string cfg = Path.Combine(dir, "config.xml");
            File.WriteAllText(cfg, "<root><A x='1'>va</A><A>vb</A></root>");
            var r = new GenericXMLConfigReader(cfg, Path.Combine(dir, "log.txt"));
            Assert.Equal("va", r.GetFirstElementValue("A"));
        }
    }
}
