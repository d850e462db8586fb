// Stand-in for the jabber-net XMPP library: the Jabber ID user@server/resource.
namespace jabber
{
    /// <summary>
    /// Lacks jabber-net's Equals, == and conversion from string, so two JIDs with the same text
    /// compare unequal here, unlike in the library.
    /// </summary>
    public class JID
    {
        private readonly string _user;
        private readonly string _server;
        private readonly string _resource;

        public JID(string user, string server, string resource)
        {
            _user = string.IsNullOrEmpty(user) ? null : user;
            _server = server;
            _resource = string.IsNullOrEmpty(resource) ? null : resource;
        }

        /// <summary>Parses "user@server/resource"; user and resource are optional.</summary>
        public JID(string jid)
        {
            int slash = jid.IndexOf('/');
            if (slash >= 0)
            {
                _resource = jid.Substring(slash + 1);
                jid = jid.Substring(0, slash);
            }
            int at = jid.IndexOf('@');
            if (at >= 0)
            {
                _user = jid.Substring(0, at);
                jid = jid.Substring(at + 1);
            }
            _server = jid;
        }

        public string User { get { return _user; } }

        public string Server { get { return _server; } }

        public string Resource { get { return _resource; } }

        public override string ToString()
        {
            string s = _user == null ? _server : _user + "@" + _server;
            return _resource == null ? s : s + "/" + _resource;
        }
    }
}
