/*
 * Talks to the CRM SOAP web service over plain HTTP. Every public method builds an XML fragment,
 * and Call wraps it in a SOAP envelope that carries the organization name, posts it with the
 * user's default credentials and returns the result element. SearchNumber runs one fetch query per
 * entry of SearchEntities and turns the result rows into torvaNexCrmRecord objects. The
 * CreateTelephoneActivity overloads all lead into CreatePhonecall, and UpdateTelephoneActivity
 * later adds times to the activity whose id that returned. ConnectToCRM must run first, because it
 * sets the organization that Call puts into every header. The public methods catch failures and
 * write them to the console, so callers get false, an empty result or Guid.Empty instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace torvaNex.MSCRM.CTI
{
    /// <summary>
    /// Zugriff auf den CrmService (SOAP) von MS Dynamics CRM 4.0: Suche nach Rufnummern (Fetch)
    /// sowie Erstellen (Create) und Aktualisieren (Update) von Telefonaktivitäten.
    /// </summary>
    class mscrmControl
    {
        /// <summary>
        /// Namespaces of the service messages. WsNs is also the prefix of every SOAPAction header
        /// and the namespace Call uses to find the response element.
        /// </summary>
        const string WsNs = "http://schemas.microsoft.com/crm/2007/WebServices";
        const string CoreNs = "http://schemas.microsoft.com/crm/2007/CoreTypes";

        /// <summary>
        /// Durchsuchte Entitäten: Name, Id-Attribut, Namensattribut, Telefonattribute und Bezeichnung
        /// </summary>
        static readonly string[][] SearchEntities = {
            new string[] { "account", "accountid", "name", "telephone1 telephone2 telephone3", "Firma" },
            new string[] { "contact", "contactid", "fullname", "telephone1 telephone2 telephone3 mobilephone", "Kontakt" }
        };

        private string serviceUrl;
        /// <summary>
        /// Set by ConnectToCRM and put into every request header by Call.
        /// </summary>
        private string organization;

        public mscrmControl(string serverUrl)
        {
            serviceUrl = serverUrl.TrimEnd('/') + "/MSCrmServices/2007/CrmService.asmx";
        }

        /// <summary>
        /// Merkt sich die Organisation und prüft die Verbindung mit einer Abfrage
        /// </summary>
        public bool ConnectToCRM(string org)
        {
            // Slashes are trimmed at both ends, so "/sampleorg/" is stored as "sampleorg".
            organization = org.Trim('/');
            try
            {
                // A one-row contact query serves as the connection test. Any failure in the HTTP
                // call or in parsing the answer lands in the catch and gives false.
                Fetch("<fetch mapping='logical' count='1'><entity name='contact'><attribute name='contactid'/></entity></fetch>");
                return true;
            }
            catch (Exception Exc)
            {
                Console.WriteLine("ConnectToCRM: " + Exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Sucht Firmen und Kontakte, deren Telefonnummer auf number endet, und legt sie in
        /// call.CallingCrmRecord ab (leer, wenn nichts gefunden wurde).
        /// </summary>
        public void SearchNumber(string number, ref torvaNexCtiCall call)
        {
            List<torvaNexCrmRecord> found = new List<torvaNexCrmRecord>();
            // A null or empty number skips the search, so CallingCrmRecord becomes an empty array
            // rather than null.
            if (number != null && number != "")
            {
                // Each entry gives, by index: 0 entity name, 1 id attribute, 2 name attribute, 3
                // space-separated phone attributes, 4 label for AdditionalInfos.
                foreach (string[] e in SearchEntities)
                {
                    StringBuilder fetch = new StringBuilder("<fetch mapping='logical'><entity name='" + e[0] + "'><attribute name='" + e[1] + "'/><attribute name='" + e[2] + "'/><attribute name='address1_city'/><filter type='or'>");
                    // Each phone attribute gets one OR-ed like condition with a leading wildcard,
                    // so a record matches when any of its numbers ends with the given digits; the
                    // contact entry yields four conditions. The number is escaped here to be valid
                    // inside the fetch XML, and Fetch escapes the whole query again because it
                    // travels as text inside the SOAP body.
                    foreach (string attribute in e[3].Split(' '))
                        fetch.Append("<condition attribute='" + attribute + "' operator='like' value='%" + SecurityElement.Escape(number) + "'/>");
                    fetch.Append("</filter></entity></fetch>");
                    XmlDocument result;
                    try
                    {
                        result = Fetch(fetch.ToString());
                    }
                    catch (Exception Exc)
                    {
                        Console.WriteLine("SearchNumber: " + Exc.Message);
                        // A failed query for one entity is logged and skipped. Records already
                        // found and the remaining entities are still kept.
                        continue;
                    }
                    // Rows come out accounts first, then contacts, in the order of SearchEntities.
                    foreach (XmlNode r in result.SelectNodes("/resultset/result"))
                    {
                        torvaNexCrmRecord record = new torvaNexCrmRecord();
                        // The id column is read directly, while name and city go through Value,
                        // which gives "" when the row has no such attribute.
                        record.CallerCrmGuid = new Guid(r.SelectSingleNode(e[1]).InnerText);
                        record.CallerCrmName = Value(r, e[2]);
                        record.CallerCrmObjectTypeName = e[0];
                        // Example: a contact with city Hamburg gets "Kontakt, Hamburg"; a contact
                        // without a city gets just "Kontakt".
                        record.AdditionalInfos = e[4] + (Value(r, "address1_city") != "" ? ", " + Value(r, "address1_city") : "");
                        found.Add(record);
                    }
                }
            }
            call.CallingCrmRecord = found.ToArray();
        }

        /// <summary>
        /// Telefonaktivität zu einem Datensatz
        /// </summary>
        public Guid CreateTelephoneActivity(Guid RecordId, string Name, string ObjectType, bool Incoming, string Subject, string Number)
        {
            string party = Party(RecordId, ObjectType);
            // The single record becomes both the regarding object and the only party. It goes in
            // from for an incoming call and in to for an outgoing one.
            return CreatePhonecall(Subject, Number, Incoming, "<regardingobjectid type='" + ObjectType + "'>" + RecordId.ToString() + "</regardingobjectid>" + (Incoming ? "<from>" + party + "</from>" : "<to>" + party + "</to>"));
        }

        /// <summary>
        /// Telefonaktivität zu mehreren Datensätzen; der Betreff wird aus dem Präfix und den Namen gebildet
        /// </summary>
        public Guid CreateTelephoneActivity(torvaNexCrmRecord[] Records, bool Incoming, string SubjectPrefix, string Number)
        {
            StringBuilder parties = new StringBuilder();
            List<string> names = new List<string>();
            foreach (torvaNexCrmRecord r in Records)
            {
                parties.Append(Party(r.CallerCrmGuid, r.CallerCrmObjectTypeName));
                names.Add(r.CallerCrmName);
            }
            // Example: prefix "VERPASST: ", incoming, names A and B give "VERPASST: Anruf von A,
            // B". An empty array leaves the subject ending after "Anruf von " and the party
            // element empty.
            string subject = SubjectPrefix + (Incoming ? "Anruf von " : "Anruf bei ") + string.Join(", ", names.ToArray());
            // No regarding object is set here; the records appear only as parties.
            return CreatePhonecall(subject, Number, Incoming, Incoming ? "<from>" + parties + "</from>" : "<to>" + parties + "</to>");
        }

        /// <summary>
        /// Telefonaktivität für eine unbekannte oder unterdrückte Rufnummer
        /// </summary>
        public Guid CreateTelephoneActivity(bool Incoming, string SubjectPrefix, bool Anonymous, string Number)
        {
            // Anonymous replaces the number in the subject and also blanks the phonenumber field.
            // No parties are attached.
            string subject = SubjectPrefix + (Incoming ? "Anruf von " : "Anruf bei ") + (Anonymous ? "Anonym" : Number);
            return CreatePhonecall(subject, Anonymous ? "" : Number, Incoming, "");
        }

        /// <summary>
        /// Setzt Beginn, Ende und Dauer einer Telefonaktivität; ohne Aktivität (Guid.Empty) gibt es nichts zu tun.
        /// </summary>
        public void UpdateTelephoneActivity(Guid ActivityId, DateTime Start, DateTime End)
        {
            // CreatePhonecall returns Guid.Empty after a failure, so a failed create leads to no
            // update request.
            if (ActivityId == Guid.Empty)
                return;
            try
            {
                // Only the id and the three time fields are sent. Times use the sortable "s"
                // format without a time zone. The duration rounds up to whole minutes: 2 min 10 s
                // gives 3, exactly 2 min gives 2.
                Call("Update", "<entity xsi:type='phonecall' xmlns='" + WsNs + "'><activityid>" + ActivityId.ToString() + "</activityid>"
                    + "<actualstart>" + Start.ToString("s") + "</actualstart><actualend>" + End.ToString("s") + "</actualend>"
                    + "<actualdurationminutes>" + (int)Math.Ceiling((End - Start).TotalMinutes) + "</actualdurationminutes></entity>");
            }
            catch (Exception Exc)
            {
                Console.WriteLine("UpdateTelephoneActivity: " + Exc.Message);
            }
        }

        private Guid CreatePhonecall(string Subject, string Number, bool Incoming, string MoreXml)
        {
            try
            {
                // directioncode is false for incoming and true for outgoing calls. Subject and
                // number are escaped as element text, but MoreXml is inserted as markup and so
                // must already be well-formed.
                XmlNode result = Call("Create", "<entity xsi:type='phonecall' xmlns='" + WsNs + "'><subject>" + SecurityElement.Escape(Subject) + "</subject>"
                    + "<phonenumber>" + SecurityElement.Escape(Number) + "</phonenumber><directioncode>" + (Incoming ? "false" : "true") + "</directioncode>" + MoreXml + "</entity>");
                // The create result holds the new activity id as text. A value that is not a Guid
                // also ends in the catch and gives Guid.Empty.
                return new Guid(result.InnerText);
            }
            catch (Exception Exc)
            {
                Console.WriteLine("CreateTelephoneActivity: " + Exc.Message);
                return Guid.Empty;
            }
        }

        private static string Party(Guid Id, string ObjectType)
        {
            // One activityparty element per record, typed by entity name. Several of them can be
            // concatenated inside a single from or to element.
            return "<activityparty><partyid type='" + ObjectType + "'>" + Id.ToString() + "</partyid></activityparty>";
        }

        private static string Value(XmlNode Result, string Attribute)
        {
            XmlNode n = Result.SelectSingleNode(Attribute);
            // Gives "" for an attribute missing from a result row, so callers can compare with ""
            // instead of checking for null.
            return n == null ? "" : n.InnerText;
        }

        private XmlDocument Fetch(string FetchXml)
        {
            // The service answers with the result set as a string inside the fetch result. It is
            // parsed into its own document so callers can query /resultset/result.
            XmlNode result = Call("Fetch", "<fetchXml>" + SecurityElement.Escape(FetchXml) + "</fetchXml>");
            XmlDocument resultset = new XmlDocument();
            resultset.LoadXml(result.InnerText);
            return resultset;
        }

        /// <summary>
        /// Sendet eine Anfrage an den CrmService und liefert das Element &lt;RequestResult&gt; der Antwort
        /// </summary>
        private XmlNode Call(string Request, string InnerXml)
        {
            // The request name is also the body element, e.g. Fetch gives <Fetch
            // xmlns=...>…</Fetch>. The organization is escaped because it is placed as element
            // text.
            string envelope = "<?xml version='1.0' encoding='utf-8'?>"
                + "<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'>"
                + "<soap:Header><CrmAuthenticationToken xmlns='" + WsNs + "'><AuthenticationType xmlns='" + CoreNs + "'>0</AuthenticationType>"
                + "<OrganizationName xmlns='" + CoreNs + "'>" + SecurityElement.Escape(organization) + "</OrganizationName></CrmAuthenticationToken></soap:Header>"
                + "<soap:Body><" + Request + " xmlns='" + WsNs + "'>" + InnerXml + "</" + Request + "></soap:Body></soap:Envelope>";
            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(serviceUrl);
            web.Method = "POST";
            web.ContentType = "text/xml; charset=utf-8";
            web.Headers.Add("SOAPAction", WsNs + "/" + Request);
            // SOAPAction is the namespace plus the request name. Authentication uses the Windows
            // credentials of the current user.
            web.UseDefaultCredentials = true;
            // The timeout is in milliseconds, so a request can take up to 30 seconds before it
            // fails.
            web.Timeout = 30000;
            byte[] body = Encoding.UTF8.GetBytes(envelope);
            using (Stream s = web.GetRequestStream())
                s.Write(body, 0, body.Length);
            XmlDocument answer = new XmlDocument();
            // HTTP error statuses make GetResponse throw a WebException, which ends in the
            // callers' catch blocks.
            using (WebResponse response = web.GetResponse())
                answer.Load(response.GetResponseStream());
            XmlNamespaceManager ns = new XmlNamespaceManager(answer.NameTable);
            ns.AddNamespace("ws", WsNs);
            // The response element, e.g. FetchResponse, is searched anywhere in the answer. If it
            // is missing, a WebException is thrown.
            XmlNode result = answer.SelectSingleNode("//ws:" + Request + "Response", ns);
            if (result == null)
                throw new WebException("No " + Request + "Response from " + serviceUrl);
            XmlNode value = result.SelectSingleNode("ws:" + Request + "Result", ns);
            // If a child named after the request plus "Result" exists, that child is returned.
            // Otherwise the response element itself is returned.
            return value == null ? result : value;
        }
    }
}
