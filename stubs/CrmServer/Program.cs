// Stand-in for the MS Dynamics CRM 4.0 CrmService SOAP web service (MSCrmServices/2007/CrmService.asmx).
// Answers Fetch (FetchXML over the records in records.xml), Create and Update of phonecall
// activities, checks the organisation in the CrmAuthenticationToken header when --org is given,
// keeps the activities in memory and prints each one it creates or updates.
// Usage: mono CrmServer.exe --port N [--data records.xml] [--org sampleorg]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace CrmServer
{
    static class Program
    {
        const string WsNs = "http://schemas.microsoft.com/crm/2007/WebServices";
        const string CoreNs = "http://schemas.microsoft.com/crm/2007/CoreTypes";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";

        static readonly List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();
        static readonly Dictionary<Guid, Dictionary<string, string>> activities = new Dictionary<Guid, Dictionary<string, string>>();
        static string org;

        static int Main(string[] args)
        {
            int port = 0;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "records.xml");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--org") org = args[i + 1];
            }
            if (port == 0)
            {
                Console.Error.WriteLine("Usage: CrmServer.exe --port N [--data records.xml] [--org name]");
                return 2;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(data);
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                var r = new Dictionary<string, string>();
                r["#entity"] = e.LocalName;
                foreach (XmlElement a in e.ChildNodes.OfType<XmlElement>())
                    r[a.LocalName] = a.InnerText;
                records.Add(r);
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("CrmServer: {0} records from {1}, listening on http://127.0.0.1:{2}/", records.Count, data, port);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Handle(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CrmServer: error " + ex.Message);
                    try { Reply(ctx, 500, Fault(ex.Message)); } catch { }
                }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod != "POST")
            {
                Reply(ctx, 200, "<html><body>CRM stand-in: " + WebUtility.HtmlEncode(ctx.Request.RawUrl) + "</body></html>", "text/html");
                return;
            }
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            XmlDocument env = new XmlDocument();
            env.LoadXml(body);
            XmlNamespaceManager ns = new XmlNamespaceManager(env.NameTable);
            ns.AddNamespace("soap", SoapNs);
            ns.AddNamespace("ws", WsNs);
            ns.AddNamespace("core", CoreNs);
            XmlNode orgNode = env.SelectSingleNode("/soap:Envelope/soap:Header/ws:CrmAuthenticationToken/core:OrganizationName", ns);
            // Unlike the real service, which authenticates the caller, this stub checks only the
            // organisation name, and only when --org was given.
            if (org != null && (orgNode == null || orgNode.InnerText != org))
            {
                Console.WriteLine("CrmServer: rejected organisation '{0}'", orgNode == null ? "" : orgNode.InnerText);
                Reply(ctx, 401, Fault("Invalid organization"));
                return;
            }
            XmlElement request = env.SelectSingleNode("/soap:Envelope/soap:Body/*", ns) as XmlElement;
            switch (request == null ? "" : request.LocalName)
            {
                case "Fetch":
                    Reply(ctx, 200, Response("Fetch", WebUtility.HtmlEncode(Fetch(request.SelectSingleNode("ws:fetchXml", ns).InnerText))));
                    break;
                case "Create":
                    Reply(ctx, 200, Response("Create", Create((XmlElement)request.SelectSingleNode("ws:entity", ns)).ToString()));
                    break;
                case "Update":
                    Update((XmlElement)request.SelectSingleNode("ws:entity", ns));
                    Reply(ctx, 200, Response("Update", null));
                    break;
                // The real CrmService also offers requests such as Retrieve, RetrieveMultiple,
                // Delete and Execute; here they get a fault.
                default:
                    Reply(ctx, 500, Fault("Unsupported request"));
                    break;
            }
        }

        /// <summary>Evaluates a FetchXML query: entity, attributes, count and filters (and/or) of eq and like conditions.</summary>
        static string Fetch(string fetchXml)
        {
            XmlDocument q = new XmlDocument();
            q.LoadXml(fetchXml);
            XmlElement entity = (XmlElement)q.SelectSingleNode("/fetch/entity");
            string name = entity.GetAttribute("name");
            int count = q.DocumentElement.HasAttribute("count") ? int.Parse(q.DocumentElement.GetAttribute("count")) : int.MaxValue;
            List<string> attributes = entity.SelectNodes("attribute").Cast<XmlElement>().Select(a => a.GetAttribute("name")).ToList();
            bool all = entity.SelectSingleNode("all-attributes") != null;
            XmlElement filter = (XmlElement)entity.SelectSingleNode("filter");
            // morerecords is always 0 and the page and paging-cookie attributes are ignored,
            // unlike the real Fetch, which reports further pages.
            StringBuilder sb = new StringBuilder("<resultset morerecords=\"0\">");
            int n = 0;
            // Only records.xml is searched: phonecalls created or updated here never appear in a
            // Fetch result, unlike in the real service.
            foreach (var r in records.Where(r => r["#entity"] == name && (filter == null || Matches(r, filter))))
            {
                if (n++ == count) break;
                sb.Append("<result>");
                foreach (var kv in r.Where(kv => kv.Key != "#entity" && (all || attributes.Contains(kv.Key))))
                    sb.Append("<" + kv.Key + ">" + WebUtility.HtmlEncode(kv.Value) + "</" + kv.Key + ">");
                sb.Append("</result>");
            }
            Console.WriteLine("CrmServer: Fetch {0}: {1} result(s)", name, Math.Min(n, count));
            return sb.Append("</resultset>").ToString();
        }

        static bool Matches(Dictionary<string, string> r, XmlElement filter)
        {
            var results = new List<bool>();
            foreach (XmlElement c in filter.ChildNodes.OfType<XmlElement>())
            {
                if (c.LocalName == "filter")
                {
                    results.Add(Matches(r, c));
                    continue;
                }
                string value;
                r.TryGetValue(c.GetAttribute("attribute"), out value);
                string wanted = c.GetAttribute("value");
                switch (c.GetAttribute("operator"))
                {
                    case "eq":
                        results.Add(value != null && string.Equals(value, wanted, StringComparison.OrdinalIgnoreCase));
                        break;
                    case "like":
                        // Only % acts as a wildcard here; the real like condition also treats _ as
                        // one.
                        string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(wanted).Replace("%", ".*") + "$";
                        results.Add(value != null && System.Text.RegularExpressions.Regex.IsMatch(value, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
                        break;
                    default:
                        // The real service supports many more operators, such as ne, null, in, gt
                        // and lt.
                        throw new InvalidOperationException("Unsupported operator " + c.GetAttribute("operator"));
                }
            }
            return filter.GetAttribute("type") == "or" ? results.Any(b => b) : results.All(b => b);
        }

        static Guid Create(XmlElement entity)
        {
            string type = entity.GetAttribute("type", XsiNs);
            // The real Create accepts any creatable entity; this stub takes only phonecall.
            if (type != "phonecall")
                throw new InvalidOperationException("Create of " + type + " is not supported");
            Guid id = Guid.NewGuid();
            var a = Attributes(entity);
            a["activityid"] = id.ToString();
            activities[id] = a;
            Console.WriteLine("CrmServer: created phonecall {0}: {1}", id, Show(a));
            return id;
        }

        static void Update(XmlElement entity)
        {
            var changes = Attributes(entity);
            Guid id = new Guid(changes["activityid"]);
            if (!activities.ContainsKey(id))
                throw new InvalidOperationException("phonecall With Id = " + id + " Does Not Exist");
            foreach (var kv in changes)
                activities[id][kv.Key] = kv.Value;
            Console.WriteLine("CrmServer: updated phonecall {0}: {1}", id, Show(changes));
        }

        /// <summary>Attributes of a business entity; activity parties become "type:id" lists.</summary>
        static Dictionary<string, string> Attributes(XmlElement entity)
        {
            var a = new Dictionary<string, string>();
            foreach (XmlElement e in entity.ChildNodes.OfType<XmlElement>())
            {
                var parties = e.GetElementsByTagName("partyid", WsNs).Cast<XmlElement>().ToList();
                if (parties.Count > 0)
                    a[e.LocalName] = string.Join(",", parties.Select(p => p.GetAttribute("type") + ":" + p.InnerText));
                else if (e.HasAttribute("type"))
                    a[e.LocalName] = e.GetAttribute("type") + ":" + e.InnerText;
                else
                    a[e.LocalName] = e.InnerText;
            }
            return a;
        }

        static string Show(Dictionary<string, string> a)
        {
            return string.Join(" ", a.Where(kv => kv.Key != "activityid").Select(kv => kv.Key + "='" + kv.Value + "'"));
        }

        static string Response(string request, string result)
        {
            return "<soap:Body><" + request + "Response xmlns=\"" + WsNs + "\">"
                + (result == null ? "" : "<" + request + "Result>" + result + "</" + request + "Result>")
                + "</" + request + "Response></soap:Body>";
        }

        static string Fault(string message)
        {
            return "<soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + WebUtility.HtmlEncode(message) + "</faultstring></soap:Fault></soap:Body>";
        }

        static void Reply(HttpListenerContext ctx, int status, string body, string contentType = "text/xml; charset=utf-8")
        {
            if (contentType.StartsWith("text/xml"))
                body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\">" + body + "</soap:Envelope>";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
