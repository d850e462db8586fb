/*
 * Tests GenericXMLConfigWriter, which edits an XML config file and writes each change to disk at
 * once. The tests make no save call and read the file back with OnDisk after the edits. A writer
 * given a root name on a missing file creates the file with that root. InitializeConfigFile with
 * the two-argument constructor gives the default root instead. The results are cross-checked with
 * GenericXMLConfigReader and with the writer's ExistsNode.
 */
using System;
using System.IO;
using System.Xml;
using torvaNex.Library.Configuration;
using Xunit;

namespace Config.Tests
{
    public class WriterTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public WriterTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        private string Cfg { get { return Path.Combine(dir, "config.xml"); } }

        private string Log { get { return Path.Combine(dir, "log.txt"); } }

        /// <summary>
        /// A fresh document loaded from disk, so the assertions see what was saved, not the
        /// writer's memory.
        /// </summary>
        private XmlDocument OnDisk()
        {
            var doc = new XmlDocument();
            doc.Load(Cfg);
            return doc;
        }

        [Fact]
        public void NewFileGetsItsRootAndEditsAreSaved()
        {
            var writer = new GenericXMLConfigWriter(Cfg, Log, "settings");
            writer.InsertNewParentElement("Server", "host1");
            writer.InsertElementBefore("//Server", "Port", "5222");
            // Inserting "after" the root itself: the assertion below shows User as the root's last
            // child, since the root can have no sibling element.
            writer.InsertElementAfter("/settings", "User", "alice");
            writer.ReplaceElementInnerXML("//Server", "host2");
            writer.SetAttributeForXPath("//Server", "ssl", "true");
            writer.SetAttributeForFirstElement("Port", "kind", "tcp");

            XmlDocument doc = OnDisk();
            Assert.Equal("settings", doc.DocumentElement.Name);
            // Trace: Server is appended, Port is inserted before it, and User goes last. Then
            // host1 is replaced by host2 and the two attributes are added.
            Assert.Equal("<Port kind=\"tcp\">5222</Port><Server ssl=\"true\">host2</Server><User>alice</User>", doc.DocumentElement.InnerXml);

            var reader = new GenericXMLConfigReader(Cfg, Log);
            Assert.Equal("host2", reader.GetFirstElementValue("Server"));
            Assert.Equal("true", reader.GetElementAttributeByXPath("//Server", "ssl"));
        }

        [Fact]
        public void DefaultRootAndDeletes()
        {
            Assert.True(GenericXMLConfigWriter.InitializeConfigFile(Cfg, Log));
            var writer = new GenericXMLConfigWriter(Cfg, Log);
            writer.InsertNewParentElement("A", "1");
            writer.InsertNewParentElement("A", "2");
            // B lands inside the second A, after its text, as the assertion below shows with
            // "<A>2<B /></A>".
            writer.InsertElementWithAttributeAfter("//A[2]", "B", "id", "7");
            // The third argument is empty here and the id attribute is removed.
            writer.DeleteAttributeForXPath("//B", "id", "");
            // Removes the first A ("1"), leaving the second one with its B.
            writer.DeleteFirstElement("A");
            writer.InsertNewParentElement("C", "3");

            XmlDocument doc = OnDisk();
            Assert.Equal("torvaNexEntityLoader", doc.DocumentElement.Name);
            Assert.Equal("<A>2<B /></A><C>3</C>", doc.DocumentElement.InnerXml);

            writer.DeleteAllElements("A");
            Assert.False(writer.ExistsNode("//A"));
            writer.SetAttributeForXPath("//C", "x", "1");
            // After DeleteAllElements only C is left, now with its new attribute.
            Assert.Equal("<C x=\"1\">3</C>", OnDisk().DocumentElement.InnerXml);
        }

        [Fact]
        public void CommentWithDoubleHyphenKeepsFileLoadable()
        {
            var writer = new GenericXMLConfigWriter(Cfg, Log, "settings");
            writer.AppendComment("ports 5222--5223");
            // The comment is the document's last child, placed after the root element. Its "--" is
            // split to "- -" and the text gets a leading space and a trailing "//". XML forbids
            // "--" inside a comment, so the unchanged text would make the file fail to load.
            Assert.Equal(" ports 5222- -5223//", OnDisk().LastChild.Value);
        }

        [Fact]
        public void DeleteAllEmptiesRootBehindDeclaration()
        {
            // The file starts with a declaration before the root; DeleteAll removes the root's
            // children but keeps the root, so the file still loads.
            File.WriteAllText(Cfg, "<?xml version=\"1.0\"?><settings><A>1</A><B /></settings>");
            new GenericXMLConfigWriter(Cfg, Log).DeleteAll();
            Assert.Equal("", OnDisk().DocumentElement.InnerXml);
        }
    }
}
