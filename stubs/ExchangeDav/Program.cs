// Stand-in for the Exchange 2000/2003 WebDAV public store that Cyteren.MS.Exchange (WebDAV.cs,
// WebDAVContact.cs) talks to. It answers SEARCH (direct subfolders or items of a folder, with the
// selected properties and the WHERE comparisons on string values applied), PROPPATCH (creates or
// updates an item, or sets a folder's properties), MKCOL and DELETE on http://127.0.0.1:<port>/.
// Folders and items live in memory, loaded at start from data.txt beside the exe; no authentication.
// Usage: mono ExchangeDav.exe --port N [--data FILE]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ExchangeDav
{
    class Item
    {
        public bool IsFolder;
        // Property values keyed by namespace + local name, e.g. "urn:schemas:contacts:cn".
        public Dictionary<string, string> Props = new Dictionary<string, string>();
    }

    static class Program
    {
        const string Dav = "DAV:";
        const string Contacts = "urn:schemas:contacts:";
        const string Proptag = "http://schemas.microsoft.com/mapi/proptag/";

        // Keyed by the unescaped path without a trailing slash, e.g. "/public/Kontakte".
        static readonly SortedDictionary<string, Item> items = new SortedDictionary<string, Item>(StringComparer.Ordinal);

        static int Main(string[] args)
        {
            int port = 0;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.txt");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--data") data = args[i + 1];
            }
            if (port == 0)
            {
                Console.Error.WriteLine("usage: ExchangeDav.exe --port N [--data FILE]");
                return 2;
            }
            Load(data);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("ExchangeDav: http://127.0.0.1:" + port + "/public (" + items.Count + " entries)");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Handle(ctx);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    Reply(ctx, 500, null);
                }
            }
        }

        static void Load(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                string[] cols = line.Split('\t');
                Item item = new Item { IsFolder = cols[0].EndsWith("/") };
                for (int i = 1; i < cols.Length; i++)
                {
                    int eq = cols[i].IndexOf('=');
                    string name = cols[i].Substring(0, eq);
                    item.Props[name.Contains(":") ? name : Contacts + name] = cols[i].Substring(eq + 1);
                }
                items[Normalize(cols[0])] = item;
            }
        }

        static string Normalize(string path)
        {
            return path.TrimEnd('/');
        }

        static string Parent(string path)
        {
            return path.Substring(0, Math.Max(0, path.LastIndexOf('/')));
        }

        static void Handle(HttpListenerContext ctx)
        {
            string raw = ctx.Request.RawUrl;
            int q = raw.IndexOf('?');
            if (q >= 0) raw = raw.Substring(0, q);
            if (raw.StartsWith("http")) raw = new Uri(raw).AbsolutePath;
            string path = Normalize(Uri.UnescapeDataString(raw));
            string baseUrl = "http://127.0.0.1:" + ctx.Request.LocalEndPoint.Port;
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            Console.WriteLine(ctx.Request.HttpMethod + " " + path);

            Item item;
            items.TryGetValue(path, out item);
            Item parent;
            items.TryGetValue(Parent(path), out parent);

            // Only SEARCH, PROPPATCH, MKCOL and DELETE are served. PROPFIND, GET, PUT, MOVE, COPY
            // and every other method get 405 here, while the Exchange store serves them.
            switch (ctx.Request.HttpMethod)
            {
                case "SEARCH":
                    if (item == null || !item.IsFolder) { Reply(ctx, 404, null); return; }
                    Search(ctx, baseUrl, path, body);
                    return;
                case "PROPPATCH":
                    if (item == null)
                    {
                        // Exchange creates an item that a PROPPATCH names, if its folder exists.
                        if (parent == null || !parent.IsFolder) { Reply(ctx, 409, null); return; }
                        item = new Item();
                        items[path] = item;
                    }
                    PropPatch(ctx, baseUrl, path, item, body);
                    return;
                case "MKCOL":
                    if (item != null) { Reply(ctx, 405, null); return; }
                    if (parent == null || !parent.IsFolder) { Reply(ctx, 409, null); return; }
                    items[path] = new Item { IsFolder = true };
                    Reply(ctx, 201, null);
                    return;
                case "DELETE":
                    if (item == null) { Reply(ctx, 404, null); return; }
                    foreach (string key in items.Keys.Where(k => k == path || k.StartsWith(path + "/")).ToList())
                        items.Remove(key);
                    Reply(ctx, 200, null);
                    return;
                default:
                    Reply(ctx, 405, null);
                    return;
            }
        }

        static void Search(HttpListenerContext ctx, string baseUrl, string path, string body)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(body);
            // The whole text of the body is taken as the SQL, whatever its elements are named, so
            // the body is not checked to be a DAV:searchrequest. A Range header asking for rows is
            // not applied either, unlike in Exchange.
            string sql = request.DocumentElement.InnerText;

            // A FROM SCOPE('shallow traversal of "..."') clause, which Exchange SQL also accepts,
            // does not match this pattern, so the request path is searched instead. Deep traversal
            // is never done.
            Match from = Regex.Match(sql, "FROM\\s+\"([^\"]*)\"", RegexOptions.IgnoreCase);
            if (from.Success) path = Normalize(Uri.UnescapeDataString(new Uri(from.Groups[1].Value).AbsolutePath));
            if (!items.ContainsKey(path) || !items[path].IsFolder) { Reply(ctx, 404, null); return; }

            // Columns: the quoted names between SELECT and FROM, or null for "*".
            string columns = Regex.Match(sql, "SELECT\\s+(.*?)\\s+FROM\\s", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value;
            List<string> select = columns.Trim() == "*" ? null
                : Regex.Matches(columns, "\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();

            string where = sql.Substring(from.Success ? from.Index + from.Length : 0);
            // WHERE tests other than these are not evaluated, unlike in the Exchange store: AND,
            // NOT, LIKE, and comparisons with numbers, dates, <, >. Without a "DAV:isfolder" =
            // true test, only non-folders are returned.
            bool folders = Regex.IsMatch(where, "\"DAV:isfolder\"\\s*=\\s*true", RegexOptions.IgnoreCase);
            // Comparisons with string literals are OR-ed, as the client writes them: "name" = 'value'.
            List<KeyValuePair<string, string>> conditions = Regex.Matches(where, "\"([^\"]+)\"\\s*=\\s*'((?:[^']|'')*)'").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value.Replace("''", "'"))).ToList();

            XmlWriter w;
            MemoryStream ms = Begin(out w);
            // Results come in ordinal path order. An ORDER BY clause is ignored, whereas Exchange
            // sorts by it.
            foreach (KeyValuePair<string, Item> child in items.Where(e => e.Key != path && Parent(e.Key) == path && e.Value.IsFolder == folders))
            {
                Dictionary<string, string> props = AllProps(baseUrl, child.Key, child.Value);
                if (conditions.Count > 0 && !conditions.Any(c => Matches(props, c.Key, c.Value))) continue;

                w.WriteStartElement("a", "response", Dav);
                w.WriteElementString("href", Dav, props[Dav + "href"]);
                w.WriteStartElement("propstat", Dav);
                w.WriteElementString("status", Dav, "HTTP/1.1 200 OK");
                w.WriteStartElement("prop", Dav);
                // Every selected property is written, empty when it has no value, so that the
                // client can pair the values of the responses by position.
                foreach (string name in select ?? props.Keys.ToList())
                {
                    string value;
                    props.TryGetValue(name, out value);
                    int split = Math.Max(name.LastIndexOf('/'), name.LastIndexOf(':')) + 1;
                    w.WriteElementString(name.Substring(split), name.Substring(0, split), value ?? "");
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            Reply(ctx, 207, End(ms, w));
        }

        static bool Matches(Dictionary<string, string> props, string name, string value)
        {
            // A name without a namespace matches any property of that local name.
            if (name.Contains(":")) return props.ContainsKey(name) && props[name] == value;
            return props.Any(p => (p.Key.EndsWith("/" + name) || p.Key.EndsWith(":" + name)) && p.Value == value);
        }

        static void PropPatch(HttpListenerContext ctx, string baseUrl, string path, Item item, string body)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(body);
            XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
            ns.AddNamespace("d", Dav);
            List<XmlElement> set = request.SelectNodes("/d:propertyupdate/d:set/d:prop/*", ns).Cast<XmlElement>().ToList();
            List<XmlElement> remove = request.SelectNodes("/d:propertyupdate/d:remove/d:prop/*", ns).Cast<XmlElement>().ToList();
            foreach (XmlElement e in set) item.Props[e.NamespaceURI + e.LocalName] = e.InnerText;
            foreach (XmlElement e in remove) item.Props.Remove(e.NamespaceURI + e.LocalName);

            XmlWriter w;
            MemoryStream ms = Begin(out w);
            w.WriteStartElement("a", "response", Dav);
            w.WriteElementString("href", Dav, Href(baseUrl, path, item));
            w.WriteStartElement("propstat", Dav);
            w.WriteElementString("status", Dav, "HTTP/1.1 200 OK");
            w.WriteStartElement("prop", Dav);
            foreach (XmlElement e in set.Concat(remove)) w.WriteElementString(e.LocalName, e.NamespaceURI, "");
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
            Reply(ctx, 207, End(ms, w));
        }

        /// <summary>
        /// The stored properties plus those the store works out: href, id, name, folder flags and
        /// the MAPI entry and store ids (base64), the ids derived from the path so they stay the
        /// same from one start to the next.
        /// </summary>
        static Dictionary<string, string> AllProps(string baseUrl, string path, Item item)
        {
            Dictionary<string, string> p = new Dictionary<string, string>(item.Props);
            string id = Convert.ToBase64String(Hash(path));
            p[Dav + "href"] = Href(baseUrl, path, item);
            p[Dav + "id"] = id;
            if (!p.ContainsKey(Dav + "displayname")) p[Dav + "displayname"] = path.Substring(path.LastIndexOf('/') + 1);
            p[Dav + "isfolder"] = item.IsFolder ? "1" : "0";
            // Every entry is reported as not hidden, whereas the Exchange store reports 1 for
            // hidden items.
            p[Dav + "ishidden"] = "0";
            if (item.IsFolder)
            {
                p[Dav + "hassubs"] = items.Any(e => Parent(e.Key) == path && e.Key != path && e.Value.IsFolder) ? "1" : "0";
                p[Dav + "haschildren"] = items.Any(e => Parent(e.Key) == path && e.Key != path) ? "1" : "0";
            }
            p[Proptag + "xfff0102"] = id;
            p[Proptag + "x0ffb0102"] = Convert.ToBase64String(Hash("/" + path.Split('/')[1]));
            return p;
        }

        static byte[] Hash(string text)
        {
            using (MD5 md5 = MD5.Create()) return md5.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        static string Href(string baseUrl, string path, Item item)
        {
            return baseUrl + string.Join("/", path.Split('/').Select(Uri.EscapeDataString)) + (item.IsFolder ? "/" : "");
        }

        static MemoryStream Begin(out XmlWriter w)
        {
            MemoryStream ms = new MemoryStream();
            w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
            w.WriteStartDocument();
            w.WriteStartElement("a", "multistatus", Dav);
            return ms;
        }

        static byte[] End(MemoryStream ms, XmlWriter w)
        {
            w.WriteEndElement();
            w.WriteEndDocument();
            w.Flush();
            return ms.ToArray();
        }

        static void Reply(HttpListenerContext ctx, int status, byte[] body)
        {
            ctx.Response.StatusCode = status;
            if (body != null) ctx.Response.ContentType = "text/xml; charset=\"utf-8\"";
            ctx.Response.ContentLength64 = body == null ? 0 : body.Length;
            if (body != null) ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
