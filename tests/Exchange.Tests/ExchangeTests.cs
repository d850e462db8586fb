using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Cyteren.MS.Exchange;
using Xunit;

namespace Exchange.Tests
{
    /// <summary>
    /// Runs the library as ConfigGUI does, against a fresh ExchangeDav stand-in per test (and a
    /// private slapd where the directory is needed). ConfigSettings writes under /usr/share, so
    /// the tests run as root, like CI; the file found there before is put back afterwards.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        private readonly Process dav;
        private readonly string uri;
        /// <summary>
        /// The settings file's bytes as found before the test, or null when there was none; Dispose
        /// writes them back or deletes the file accordingly.
        /// </summary>
        private readonly byte[] savedConfig;
        /// <summary>
        /// Set only by StartDirectory and null otherwise, which is why Dispose checks it before
        /// stopping anything.
        /// </summary>
        private Process slapd;

        public ExchangeTests()
        {
            // Read before LoadDefaultUserSettings or any test can save, so it holds the state from
            // outside the test.
            savedConfig = File.Exists(ConfigSettings.ConfigPath) ? File.ReadAllBytes(ConfigSettings.ConfigPath) : null;
            int port = FreePort();
            dav = Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExchangeDav.exe") + "\" --port " + port, port);
            uri = "http://127.0.0.1:" + port + "/public";

            // A fresh instance, read from the file, so that no password is left from another test.
            ConfigSettings.LoadDefaultUserSettings();
            ConfigSettings s = ConfigSettings.GetInstance();
            s.PublicFolderURI = uri;
            s.Username = "";
            s.Password = null;
            s.Domain = "";
            // Country +49, area 0721 and three-digit internal numbers are the values every
            // expected number below is computed with, e.g. 555-12 becomes +4972155512.
            s.CountryCode = "+49";
            s.AreaCode = "0721";
            s.InternalNumberLength = 3;
            s.SyncGAL = true;
            // No folders are selected by default; the tests that need a selection set their own.
            s.SelectedWebDAVFolders = null;
            // Only business, mobile and other numbers are search fields, which is why the home
            // number stays empty in UpdateAllContactNumbersWritesNormalisedSearchFields.
            s.SearchFields = new[] { WebDAVContact.name_telGeschaeft, WebDAVContact.name_telMobil, WebDAVContact.name_telWeitere };
        }

        public void Dispose()
        {
            dav.Kill();
            if (slapd != null)
            {
                // SIGTERM, so that the script stops its slapd and removes its directory.
                Process.Start("kill", slapd.Id.ToString()).WaitForExit();
                // The wait is bounded at 30 seconds, so a script that never finishes cannot hang
                // Dispose.
                slapd.WaitForExit(30000);
            }
            // Restoring the exact bytes, or deleting a file that did not exist before, undoes any
            // SaveDefaultUserSettings the test made.
            if (savedConfig != null) File.WriteAllBytes(ConfigSettings.ConfigPath, savedConfig);
            else File.Delete(ConfigSettings.ConfigPath);
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system pick a free port; the listener is stopped at once
            // so the child process can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static Process Start(string file, string args, int port)
        {
            // Stdout is redirected and drained by the empty handler, so the child cannot block on
            // a full output pipe.
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            p.OutputDataReceived += (o, e) => { };
            p.BeginOutputReadLine();
            for (DateTime end = DateTime.Now.AddSeconds(30); ; Thread.Sleep(200))
            {
                try { new TcpClient("127.0.0.1", port).Close(); return p; }
                catch (SocketException) { if (DateTime.Now > end || p.HasExited) throw; }
            }
        }

        private static string Ldap(string tool, string port, string ldif)
        {
            // Simple bind as the directory admin on the given port; the LDIF goes in on stdin, and
            // stderr is kept for the failure message.
            Process p = Process.Start(new ProcessStartInfo(tool, "-x -H ldap://127.0.0.1:" + port + " -D cn=admin,dc=firma,dc=test -w geheim")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true });
            p.StandardInput.Write(ldif);
            p.StandardInput.Close();
            // Stderr is read to the end before waiting, so the tool cannot stall on a full error
            // pipe.
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, err);
            return err;
        }

        /// <summary>Starts the directory stand-in and points the settings at it; returns its port.</summary>
        private string StartDirectory()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ActiveDirectory"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            int port = FreePort();
            slapd = Start("bash", "\"" + Path.Combine(dir, "stubs", "ActiveDirectory", "start-slapd.sh") + "\" " + port, port);
            // Domain holds host and port here, pointing the directory sync at this slapd.
            ConfigSettings.GetInstance().Domain = "127.0.0.1:" + port;
            return port.ToString();
        }

        private static WebDAVFolder Find(IEnumerable<WebDAVFolder> folders, string name)
        {
            // Single fails the test when the name is missing or appears twice.
            return folders.Single(f => f.FolderName == name);
        }

        /// <summary>Contacts of a folder as "name: value of the given property".</summary>
        private static string[] Read(string folderUri, string property)
        {
            WebDAV webdav = new WebDAV();
            // Loads the folder's contacts into this WebDAV instance, which the two GetProperties
            // calls then read.
            webdav.GetContacts(folderUri, WebDAVContact.WEB_DAV_SELECT);
            string[] names = webdav.GetProperties("contact:cn");
            string[] values = webdav.GetProperties(property);
            // Names and values are paired by index, so each entry belongs to one contact; a
            // contact without the property shows as "name: ", and sorting removes the server's
            // order.
            return names.Select((n, i) => n + ": " + values[i]).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void SettingsSaveAndReloadWithEncryptedPassword()
        {
            ConfigSettings s = ConfigSettings.GetInstance();
            s.AreaCode = "030";
            s.SyncIntervalMinutes = 25;
            s.SelectedWebDAVFolders = new[] { new WebDAVFolder { FolderName = "Kunden", Id = "k1", URI = uri + "/Kontakte/Kunden/" } };
            // SetPassword stores the password encrypted, which the next assertion checks.
            s.SetPassword("Geheim!1");
            Assert.NotEqual("Geheim!1", s.Password);
            // ConfigGUI shows the encrypted text and hands it back unchanged.
            s.SetPassword(s.Password);
            s.SaveDefaultUserSettings();
            // Changed after saving, so the reload has to bring back 030 from the file and not 089
            // from memory.
            s.AreaCode = "089";

            ConfigSettings.LoadDefaultUserSettings();
            ConfigSettings r = ConfigSettings.GetInstance();
            Assert.Equal("030", r.AreaCode);
            Assert.Equal(25, r.SyncIntervalMinutes);
            // SyncGAL was set only in the constructor, so this shows constructor values were saved
            // too.
            Assert.True(r.SyncGAL);
            Assert.Equal(uri, r.PublicFolderURI);
            Assert.Equal("Geheim!1", r.GetPassword());
            Assert.Equal("k1", r.SelectedWebDAVFolders.Single().Id);
            Assert.Equal(s.SearchFields, r.SearchFields);
        }

        [Fact]
        public void FolderTreeCheckedFoldersAreMarkedSyncedForClients()
        {
            WebDAV webdav = new WebDAV();
            // False gives the full tree; the true call further down gives only the folders marked
            // synced.
            WebDAVFolder[] tree = webdav.GetFolderTree(uri, false);
            Assert.Equal(new[] { "Archiv", "Kontakte" }, tree.Select(f => f.FolderName).OrderBy(n => n));
            WebDAVFolder kontakte = Find(tree, "Kontakte");
            Assert.Equal(new[] { "Kunden", "Lieferanten" }, kontakte.Subs.Select(f => f.FolderName).OrderBy(n => n));

            // As ConfigGUI: the saved selection checks nodes by Id, the user checks one more,
            // and saving marks every folder synced or not.
            TreeView tv = new TreeView { CheckBoxes = true };
            // The saved selection carries only an Id, so nodes are checked by Id alone.
            WebDAVFolder.LoadToTreeView(ref tv, tree, new[] { new WebDAVFolder { Id = Find(kontakte.Subs, "Kunden").Id } });
            tv.Nodes.Cast<TreeNode>().Single(n => n.Text == "Archiv").Checked = true;
            // Only the checked nodes come back, Archiv and Kunden, not their parent Kontakte.
            WebDAVFolder[] selected = WebDAVFolder.GetCheckedTreeViewEntries(tv, false);
            Assert.Equal(new[] { "Archiv", "Kunden" }, selected.Select(f => f.FolderName).OrderBy(n => n));
            // Every folder in the tree view gets an update, true for the selected ones and false
            // for the rest, so unchecking would also be written.
            foreach (WebDAVFolder f in WebDAVFolder.GetTreeViewEntries(tv, false))
                Assert.True(webdav.UpdateWebDAV(f.URI, webdav.GetFolderSyncedQuery(selected.Contains(f)), false));

            // A fresh WebDAV asking for synced folders lists Kunden on its own, beside Archiv.
            WebDAVFolder[] client = new WebDAV().GetFolderTree(uri, true);
            Assert.Equal(new[] { "Archiv", "Kunden" }, client.Select(f => f.FolderName).OrderBy(n => n));
        }

        [Theory]
        [InlineData("/nothere", false)]
        [InlineData("", true)]
        public void FolderTreeOfWrongUriIsEmpty(string path, bool closedPort)
        {
            string wrong = closedPort ? "http://127.0.0.1:" + FreePort() + "/public" : uri + path;
            Assert.Empty(new WebDAV().GetFolderTree(wrong, false));
        }

        [Fact]
        public void SyncGalAddsUpdatesAndDeletesDirectoryContacts()
        {
            string port = StartDirectory();
            string gal = WebDAV.GetGalFolderName();

            // The first sync creates the GAL folder under the public folder and copies the three
            // directory users.
            WebDAVContact.SyncGal();
            Assert.True(WebDAV.FolderExists(uri, ConfigSettings.STR_CYTERENGAL));
            // Numbers are stored as the directory gives them; Clara has no telephone number and
            // gets an empty value.
            Assert.Equal(new[] { "Anna Berg: 0721 4711-200", "Bernd Kurz: 201", "Clara Extern: " }, Read(gal, "contact:telephoneNumber"));
            Assert.Equal(new[] { "Anna Berg: 3f2504e0-4f89-41d3-9a0c-0305e82c3301", "Bernd Kurz: 8c2d56f0-1f3b-4e8a-9d51-7b6a0e4c2f10",
                "Clara Extern: d4e9a1b2-7c3f-4a6e-8b0d-1e2f3a4b5c6d" }, Read(gal, "custom:SFObjectGUID"));

            // Anna's number is changed and Clara is deleted in the directory, so the second sync
            // must update one contact and remove another.
            Ldap("ldapmodify", port, "dn: cn=Anna Berg,ou=Benutzer,dc=firma,dc=test\nchangetype: modify\nreplace: telephoneNumber\ntelephoneNumber: 0721 4711-299\n");
            Ldap("ldapdelete", port, "cn=Clara Extern,ou=Benutzer,dc=firma,dc=test\n");
            WebDAVContact.SyncGal();
            Assert.Equal(new[] { "Anna Berg: 0721 4711-299", "Bernd Kurz: 201" }, Read(gal, "contact:telephoneNumber"));
        }

        [Fact]
        public void SyncGalWritesCompanyWithAmpersand()
        {
            string port = StartDirectory();
            // Ampersand and angle brackets must come back from the GAL folder unchanged.
            Ldap("ldapmodify", port, "dn: cn=Bernd Kurz,ou=Benutzer,dc=firma,dc=test\nchangetype: modify\nreplace: company\ncompany: Kurz & Partner <KG>\n");
            WebDAVContact.SyncGal();
            Assert.Contains("Bernd Kurz: Kurz & Partner <KG>", Read(WebDAV.GetGalFolderName(), "contact:o"));
        }

        [Fact]
        public void SyncGalWithUnreachableDirectoryReportsItsError()
        {
            // Nothing listens on this port, so the sync has to fail with a real error, not a
            // NullReferenceException.
            ConfigSettings.GetInstance().Domain = "127.0.0.1:" + FreePort();
            Exception error = Record.Exception(() => WebDAVContact.SyncGal());
            Assert.NotNull(error);
            Assert.IsNotType<NullReferenceException>(error);
        }

        [Fact]
        public void GetPropertiesXPathTakesTheNamespacePrefixes()
        {
            WebDAV webdav = new WebDAV();
            webdav.GetContacts(uri + "/Kontakte/Kunden", WebDAVContact.WEB_DAV_SELECT);
            // The XPath uses the webdav and contact prefixes, which GetPropertiesXPath has to
            // resolve.
            Assert.Equal(new[] { "Erika Beispiel", "Max Mustermann" }, webdav.GetPropertiesXPath("//webdav:response//contact:cn").OrderBy(n => n));
        }

        [Fact]
        public void FoldersReturnedWithoutSubsLoadIntoTreeView()
        {
            TreeView tv = new TreeView();
            WebDAVFolder.LoadToTreeView(ref tv, new WebDAV().GetFolderTree(uri, false));
            // As on saving in ConfigGUI: the entries come back without Subs, Kontakte keeps HasSubs.
            WebDAVFolder[] entries = WebDAVFolder.GetTreeViewEntries(tv, false);
            Assert.Equal(new[] { "Archiv", "Kontakte", "Kunden", "Lieferanten" }, WebDAVFolder.WebFolderTreeToTreeView(entries).Select(n => n.Text).OrderBy(n => n));
        }

        /// <summary>
        /// Separators are dropped and a leading 0 becomes +49, e.g. 0721 / 123 45-0 gives
        /// +49721123450. The "(0)" after the country code and the 00 prefix are handled, 555-12
        /// gets area 721 in front, and 201 has InternalNumberLength digits and stays as it is.
        /// </summary>
        [Theory]
        [InlineData("0721 / 123 45-0", "+49721123450")]
        [InlineData("+49 (0)30 987654", "+4930987654")]
        [InlineData("0049 89 445566", "+4989445566")]
        [InlineData("555-12", "+4972155512")]
        [InlineData("201", "201")]
        [InlineData("", "")]
        public void FormatNumberRules(string number, string expected)
        {
            Assert.Equal(expected, Helpers.FormatNumber(number));
        }

        [Fact]
        public void UpdateAllContactNumbersWritesNormalisedSearchFields()
        {
            // Only the Kontakte subtree (Kunden and Lieferanten) is selected; Archiv is left out
            // on purpose.
            ConfigSettings.GetInstance().SelectedWebDAVFolders = new WebDAV().GetFolderTree(uri + "/Kontakte", false);
            WebDAVContact.UpdateAllContactNumbers();

            // Erika has no business number and gets an empty search field; Max's is stored
            // normalised.
            Assert.Equal(new[] { "Erika Beispiel: ", "Max Mustermann: +49721123450" }, Read(uri + "/Kontakte/Kunden", "custom:SFBusinessTelephoneNumber"));
            Assert.Equal(new[] { "Erika Beispiel: ", "Max Mustermann: +491712345678" }, Read(uri + "/Kontakte/Kunden", "custom:SFMobileTelephoneNumber"));
            Assert.Equal(new[] { "Hans Schmidt: +4972155512" }, Read(uri + "/Kontakte/Lieferanten", "custom:SFOtherTelephoneNumber"));
            // Only the chosen search fields get a copy, and only selected folders are touched.
            Assert.Equal(new[] { "Erika Beispiel: ", "Max Mustermann: " }, Read(uri + "/Kontakte/Kunden", "custom:SFHomeTelephoneNumber"));
            Assert.Equal(new[] { "Otto Alt: " }, Read(uri + "/Archiv", "custom:SFBusinessTelephoneNumber"));
        }

        /// <summary>
        /// The same stored number is found from national, international, local and 00-prefixed
        /// forms; 030 987654 matches no contact.
        /// </summary>
        [Theory]
        [InlineData("0721 12345-0", "Max Mustermann", WebDAVContact.name_telGeschaeft)]
        [InlineData("+49 721 123450", "Max Mustermann", WebDAVContact.name_telGeschaeft)]
        [InlineData("12345-0", "Max Mustermann", WebDAVContact.name_telGeschaeft)]
        [InlineData("0049171 2345678", "Max Mustermann", WebDAVContact.name_telMobil)]
        [InlineData("555 12", "Hans Schmidt", WebDAVContact.name_telWeitere)]
        [InlineData("030 987654", null, null)]
        public void GetContactsByNumberFindsContactInAnyForm(string number, string name, string numberName)
        {
            ConfigSettings.GetInstance().SelectedWebDAVFolders = new WebDAV().GetFolderTree(uri + "/Kontakte", false);
            WebDAVContact.UpdateAllContactNumbers();

            WebDAVContact[] found = WebDAVContact.GetContactsByNumber(number);
            Assert.Equal(name == null ? new string[0] : new[] { name }, found.Select(c => c.FullName));
            if (name != null)
            {
                // GetNumberName is given the normalised number and names the field that matched.
                Assert.Equal(numberName, found[0].GetNumberName(Helpers.FormatNumber(number)));
                Assert.NotEmpty(found[0].EntryId);
                Assert.NotEmpty(found[0].StoreId);
            }
        }
    }
}
