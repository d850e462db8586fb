// Stand-in for the telephony server: the UCP endpoint cyteren.xmpp.uci@<domain>/CYTEREN. It
// answers the XML-RPC calls of the UCP interfaces, keeps calls and faxes in memory, receives fax
// files (XEP-0096 stream initiation over XEP-0047 in-band bytestreams) and sends the call state,
// fax state and reset callbacks to the clients that logged in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace UcpServerStandIn
{
    internal class UcpEndpoint
    {
        private const string RPC_NS = "jabber:iq:rpc";
        private const string SI_NS = "http://jabber.org/protocol/si";
        private const string FT_NS = "http://jabber.org/protocol/si/profile/file-transfer";
        private const string IBB_NS = "http://jabber.org/protocol/ibb";

        private class Transfer
        {
            public string FaxId;
            public string Name;
            public MemoryStream Data = new MemoryStream();
        }

        private readonly XmppServer _server;
        private readonly object _lock = new object();
        private readonly List<string> _loggedIn = new List<string>();
        private readonly Dictionary<string, Dictionary<string, object>> _calls = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, Dictionary<string, object>> _faxes = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, Transfer> _transfers = new Dictionary<string, Transfer>();
        private readonly Dictionary<string, string> _callbacks = new Dictionary<string, string>();
        private int _nextId;

        public readonly string BareJid;
        public readonly string Jid;

        public UcpEndpoint(XmppServer server)
        {
            _server = server;
            BareJid = "cyteren.xmpp.uci@" + server.Settings.Domain;
            Jid = BareJid + "/CYTEREN";
        }

        public void Ended(string jid)
        {
            lock (_lock)
                _loggedIn.Remove(jid);
        }

        public void Handle(XmppSession from, XmlElement iq)
        {
            string id = iq.GetAttribute("id");
            string type = iq.GetAttribute("type");
            XmlElement child = null;
            foreach (XmlNode n in iq.ChildNodes)
                if (n is XmlElement)
                {
                    child = (XmlElement)n;
                    break;
                }
            lock (_lock)
            {
                if (child != null && child.NamespaceURI == RPC_NS && type == "set")
                    from.Write(Result(id, from.Jid, "<query xmlns='" + RPC_NS + "'>" + Call(from, child["methodCall", RPC_NS]) + "</query>"));
                else if ((type == "result" || type == "error") && _callbacks.ContainsKey(id))
                    CallbackAnswered(id, type, child);
                else if (child != null && type == "set" && (child.NamespaceURI == SI_NS || child.NamespaceURI == IBB_NS))
                    from.Write(FileTransfer(id, from.Jid, child));
                else if (type == "get" || type == "set")
                    from.Write(XmppSession.Error(id, Jid, "feature-not-implemented"));
            }
        }

        // ---- XML-RPC calls from the client ------------------------------------------------------

        private string Call(XmppSession from, XmlElement methodCall)
        {
            string method = methodCall["methodName", RPC_NS].InnerText.Trim();
            List<object> args = new List<object>();
            XmlElement ps = methodCall["params", RPC_NS];
            if (ps != null)
                foreach (XmlNode p in ps.ChildNodes)
                    if (p is XmlElement)
                        args.Add(Decode(p["value", RPC_NS]));
            Program.Print("CALL " + method + " " + string.Join(",", args.ConvertAll(Show).ToArray()));
            try
            {
                object result = Execute(from, method, args);
                Program.Print("RESULT " + method + " " + Show(result));
                return "<methodResponse><params><param>" + Encode(result) + "</param></params></methodResponse>";
            }
            catch (Exception e)
            {
                Program.Print("FAULT " + method + " " + e.Message);
                Hashtable fault = new Hashtable();
                fault["faultCode"] = 1;
                fault["faultString"] = e.Message;
                return "<methodResponse><fault>" + Encode(fault) + "</fault></methodResponse>";
            }
        }

        private object Execute(XmppSession from, string method, List<object> a)
        {
            switch (method)
            {
                case "ucp.v20.server.connection.login":
                    if (!_loggedIn.Contains(from.Jid))
                        _loggedIn.Add(from.Jid);
                    return true;
                case "ucp.v20.server.connection.logout":
                    _loggedIn.Remove(from.Jid);
                    return true;
                case "ucp.v20.server.connection.probe":
                    return true;
                case "ucp.v20.server.connection.setProvidedServices":
                    return a[0] is IList;
                case "ucp.v20.server.communication.call.getPhoneIds":
                    return _server.Settings.Phones;
                case "ucp.v20.server.communication.call.getCallIds":
                    List<string> ids = new List<string>();
                    foreach (Dictionary<string, object> c in _calls.Values)
                        if ((string)c["state"] != "HANGUP")
                            ids.Add((string)c["id"]);
                    return ids;
                case "ucp.v20.server.communication.call.getCallState":
                    return Known(_calls, (string)a[0], "call");
                case "ucp.v20.server.communication.call.placeCall":
                    string phone = string.IsNullOrEmpty((string)a[1]) ? _server.Settings.Phones[0] : (string)a[1];
                    string user = from.Jid.Substring(0, from.Jid.IndexOf('@'));
                    return NewCall("PROCEEDING", phone, user, (string)a[0], "");
                case "ucp.v20.server.communication.call.hangupCall":
                    if (!_calls.ContainsKey((string)a[0]))
                        return false;
                    SetCallState((string)a[0], "HANGUP");
                    return true;
                case "ucp.v20.server.communication.fax.sendFax":
                    string faxId = string.IsNullOrEmpty((string)a[1]) ? NextId() : (string)a[1];
                    Dictionary<string, object> fax = new Dictionary<string, object>();
                    fax["id"] = faxId;
                    fax["state"] = "starting";
                    fax["number"] = a[0];
                    _faxes[faxId] = fax;
                    return faxId;
                case "ucp.v20.server.communication.fax.getFaxState":
                    Dictionary<string, object> f = Known(_faxes, (string)a[0], "fax");
                    Dictionary<string, object> state = new Dictionary<string, object>();
                    state["id"] = f["id"];
                    state["state"] = f["state"];
                    return state;
                default:
                    throw new InvalidOperationException("Unknown method " + method);
            }
        }

        private static Dictionary<string, object> Known(Dictionary<string, Dictionary<string, object>> items, string id, string what)
        {
            Dictionary<string, object> item;
            if (!items.TryGetValue(id, out item))
                throw new ArgumentException("Unknown " + what + " " + id);
            return item;
        }

        private string NextId()
        {
            return (++_nextId).ToString(CultureInfo.InvariantCulture);
        }

        private string NewCall(string state, string callerNumber, string callerName, string calledNumber, string calledName)
        {
            Dictionary<string, object> call = new Dictionary<string, object>();
            call["id"] = NextId();
            call["state"] = state;
            call["callerNumber"] = callerNumber;
            call["callerName"] = callerName;
            call["calledNumber"] = calledNumber;
            call["calledName"] = calledName;
            _calls[(string)call["id"]] = call;
            Callback("ucp.v20.client.communication.call.receiveCallState", call);
            return (string)call["id"];
        }

        private void SetCallState(string id, string state)
        {
            Dictionary<string, object> call = Known(_calls, id, "call");
            call["state"] = state;
            Callback("ucp.v20.client.communication.call.receiveCallState", call);
        }

        private void SetFaxState(string id, string state)
        {
            Dictionary<string, object> fax = Known(_faxes, id, "fax");
            fax["state"] = state;
            Dictionary<string, object> props = new Dictionary<string, object>();
            props["id"] = id;
            props["state"] = state;
            Callback("ucp.v20.client.communication.fax.receiveFaxState", props);
        }

        // ---- callbacks to the client -----------------------------------------------------------

        private void Callback(string method, IDictionary props)
        {
            string param = props == null ? "" : "<param>" + Encode(props) + "</param>";
            string shown = method.Substring(method.LastIndexOf('.') + 1);
            if (props != null)
                foreach (DictionaryEntry e in props)
                    if ((string)e.Key != "number")
                        shown += " " + e.Key + "=" + e.Value;
            if (_loggedIn.Count == 0)
                Program.Print("CALLBACK " + shown + " (no client logged in)");
            foreach (string jid in _loggedIn)
            {
                XmppSession session = _server.Find(jid);
                if (session == null)
                    continue;
                string id = "ucp" + NextId();
                _callbacks[id] = shown.Split(' ')[0];
                Program.Print("CALLBACK " + shown + " to=" + jid);
                try
                {
                    session.Write("<iq type='set' id='" + id + "' from='" + Jid + "' to='" + XmppSession.Esc(jid) + "'><query xmlns='" +
                                  RPC_NS + "'><methodCall><methodName>" + method + "</methodName><params>" + param +
                                  "</params></methodCall></query></iq>");
                }
                catch (Exception e)
                {
                    _callbacks.Remove(id);
                    Program.Print("ERROR " + jid + " " + e.Message);
                }
            }
        }

        private void CallbackAnswered(string id, string type, XmlElement query)
        {
            string method = _callbacks[id];
            _callbacks.Remove(id);
            string answer = type == "error" ? "ERROR" : "?";
            XmlElement response = query == null ? null : query["methodResponse", RPC_NS];
            if (response != null && response["fault", RPC_NS] != null)
                answer = "FAULT " + Show(Decode(response["fault", RPC_NS]["value", RPC_NS]));
            else if (response != null && response["params", RPC_NS] != null)
                answer = Show(Decode(response["params", RPC_NS]["param", RPC_NS]["value", RPC_NS]));
            Program.Print("ANSWER " + method + " " + answer);
        }

        /// <summary>A line typed on the console: what the PBX's phones would do.</summary>
        public void Command(string line)
        {
            string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            lock (_lock)
            {
                try
                {
                    switch (w[0])
                    {
                        case "ring":
                            NewCall("RINGING", w[1], w.Length > 2 ? w[2] : "", _server.Settings.Phones[0], "");
                            break;
                        case "answer":
                            SetCallState(w[1], "CONNECTED");
                            break;
                        case "hangup":
                            SetCallState(w[1], "HANGUP");
                            break;
                        case "reset":
                            Callback("ucp.v20.client.connection.reset", null);
                            break;
                        case "fax":
                            SetFaxState(w[1], w[2]);
                            break;
                        default:
                            throw new ArgumentException("commands: ring <from> [<name>] | answer <id> | hangup <id> | reset | fax <id> <state> | quit");
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    Program.Print("ERROR missing argument: " + line);
                }
                catch (Exception e)
                {
                    Program.Print("ERROR " + e.Message);
                }
            }
        }

        // ---- fax files -------------------------------------------------------------------------

        private string FileTransfer(string id, string from, XmlElement child)
        {
            string sid = child.GetAttribute("sid");
            Transfer t;
            switch (child.LocalName)
            {
                case "si":
                    XmlElement file = child["file", FT_NS];
                    // An offer without in-band bytestreams gets a plain bad-request, without the
                    // no-valid-streams condition that XEP-0095 adds. The stream method is found by
                    // a text search of the offer rather than by reading its feature-negotiation
                    // form.
                    if (file == null || child.InnerXml.IndexOf(IBB_NS, StringComparison.Ordinal) < 0)
                        return XmppSession.Error(id, Jid, "bad-request");
                    t = new Transfer();
                    t.Name = Path.GetFileName(file.GetAttribute("name"));
                    t.FaxId = file["desc", FT_NS] == null ? "" : file["desc", FT_NS].InnerText;
                    _transfers[child.GetAttribute("id")] = t;
                    return Result(id, from, "<si xmlns='" + SI_NS + "'><feature xmlns='http://jabber.org/protocol/feature-neg'>" +
                                            "<x xmlns='jabber:x:data' type='submit'><field var='stream-method'><value>" + IBB_NS +
                                            "</value></field></x></feature></si>");
                case "open":
                    // The block-size and stanza attributes of the open request are not read. Any
                    // open whose sid matches an accepted offer is accepted.
                    return _transfers.ContainsKey(sid) ? Result(id, from, "") : XmppSession.Error(id, Jid, "item-not-found");
                case "data":
                    if (!_transfers.TryGetValue(sid, out t))
                        return XmppSession.Error(id, Jid, "item-not-found");
                    // The seq attribute is not checked, so blocks are appended in arrival order
                    // and a lost or repeated block goes unnoticed. XEP-0047 has the receiver close
                    // the stream on a sequence mismatch.
                    byte[] bytes = Convert.FromBase64String(child.InnerText.Trim());
                    t.Data.Write(bytes, 0, bytes.Length);
                    return Result(id, from, "");
                case "close":
                    if (!_transfers.TryGetValue(sid, out t))
                        return XmppSession.Error(id, Jid, "item-not-found");
                    _transfers.Remove(sid);
                    string dir = Path.Combine(_server.Settings.Files, t.FaxId);
                    Directory.CreateDirectory(dir);
                    string path = Path.Combine(dir, t.Name);
                    File.WriteAllBytes(path, t.Data.ToArray());
                    Program.Print("FILE " + t.FaxId + " " + Path.GetFullPath(path) + " " + t.Data.Length);
                    if (t.Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && _faxes.ContainsKey(t.FaxId))
                        SetFaxState(t.FaxId, "succeed");
                    return Result(id, from, "");
                default:
                    return XmppSession.Error(id, Jid, "feature-not-implemented");
            }
        }

        private string Result(string id, string to, string content)
        {
            return "<iq type='result' id='" + XmppSession.Esc(id) + "' from='" + Jid + "' to='" + XmppSession.Esc(to) + "'>" + content + "</iq>";
        }

        // ---- XML-RPC values --------------------------------------------------------------------

        private static string Encode(object v)
        {
            // Only booleans, ints, dictionaries and lists get their XML-RPC types. Anything else,
            // a double or DateTime included, is sent as a string, though XML-RPC defines double
            // and dateTime.iso8601 types.
            StringBuilder sb = new StringBuilder("<value>");
            if (v is bool)
                sb.Append("<boolean>").Append((bool)v ? "1" : "0").Append("</boolean>");
            else if (v is int)
                sb.Append("<int>").Append(((int)v).ToString(CultureInfo.InvariantCulture)).Append("</int>");
            else if (v is IDictionary)
            {
                sb.Append("<struct>");
                foreach (DictionaryEntry e in (IDictionary)v)
                    sb.Append("<member><name>").Append(XmppSession.Esc(e.Key.ToString())).Append("</name>").Append(Encode(e.Value)).Append("</member>");
                sb.Append("</struct>");
            }
            else if (v is IList)
            {
                sb.Append("<array><data>");
                foreach (object o in (IList)v)
                    sb.Append(Encode(o));
                sb.Append("</data></array>");
            }
            else
                sb.Append("<string>").Append(XmppSession.Esc(v == null ? "" : v.ToString())).Append("</string>");
            return sb.Append("</value>").ToString();
        }

        private static object Decode(XmlElement value)
        {
            XmlElement t = null;
            foreach (XmlNode n in value.ChildNodes)
                if (n is XmlElement)
                {
                    t = (XmlElement)n;
                    break;
                }
            if (t == null)
                return value.InnerText;
            // double, dateTime.iso8601 and base64 values come back as their raw text rather than
            // as the typed values XML-RPC defines for them.
            switch (t.LocalName)
            {
                case "boolean": return t.InnerText.Trim() == "1";
                case "int":
                case "i4": return int.Parse(t.InnerText.Trim(), CultureInfo.InvariantCulture);
                case "array":
                    List<object> items = new List<object>();
                    foreach (XmlNode n in t["data", RPC_NS].ChildNodes)
                        if (n is XmlElement)
                            items.Add(Decode((XmlElement)n));
                    return items;
                case "struct":
                    Dictionary<string, object> members = new Dictionary<string, object>();
                    foreach (XmlNode n in t.ChildNodes)
                        if (n is XmlElement)
                            members[n["name", RPC_NS].InnerText] = Decode(n["value", RPC_NS]);
                    return members;
                default: return t.InnerText;
            }
        }

        private static string Show(object v)
        {
            if (v is IDictionary)
            {
                List<string> parts = new List<string>();
                foreach (DictionaryEntry e in (IDictionary)v)
                    parts.Add(e.Key + "=" + Show(e.Value));
                return "{" + string.Join(" ", parts.ToArray()) + "}";
            }
            if (v is IList)
            {
                List<string> parts = new List<string>();
                foreach (object o in (IList)v)
                    parts.Add(Show(o));
                return "[" + string.Join(";", parts.ToArray()) + "]";
            }
            return v is bool ? ((bool)v ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }
}
