using jabber;

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// Marks what addresses the other side of an XML-RPC call.
    /// </summary>
    public interface XmlRpcTransportToken
    {
    }

    /// <summary>
    /// Marks what authenticates an XML-RPC call.
    /// </summary>
    public interface XmlRpcAuthToken
    {
    }

    /// <summary>
    /// Proxy handed to an InvocationHandler.
    /// </summary>
    public class Proxy
    {
    }

    /// <summary>
    /// The JID (user@server/resource) that XML-RPC calls are sent to.
    /// </summary>
    public class XmlRpcTransportJid : XmlRpcTransportToken
    {
        private string _user;
        private string _server;
        private string _resource;

        public XmlRpcTransportJid(string user, string server, string resource)
        {
            _user = user;
            _server = server;
            _resource = resource;
        }

        public string User
        {
            get { return _user; }
        }

        public string Server
        {
            get { return _server; }
        }

        public string Resource
        {
            get { return _resource; }
        }

        public JID Jid
        {
            get { return new JID(_user, _server, _resource); }
        }
    }
}
