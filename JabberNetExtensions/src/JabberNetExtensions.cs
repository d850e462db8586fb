using System;
using System.Collections;
using jabber.protocol.client;
using JabberNetExtensions.FileTransfer;

//! Contains extensions and additions related to the <a href="http://jabber-net.org/">Jabber.net</a> library.
/*! Contains extensions and additions including XMLRPC through the <a href='xep/0009.html'>XEP-0009</a> ( <a href='xep/0009_samples.cs.html'>Sample Code</a> )
 * and File Transfer through <a href='http://telepathy.freedesktop.org/wiki/Extensions/Socks5'>Jingle Socks5 Bytestreams</a> and <a href='http://telepathy.freedesktop.org/wiki/Extensions/IBB'>Jingle IBB</a> Extensions.
 * For details refer to <a href='xep/0047_samples.cs'>XEP-0047 (fallback option) Sample Code</a> */
namespace JabberNetExtensions { }

#region Replication des Clientcodes

namespace JabberNetExtensions.XmlRpc
{
    /// <summary>
    /// Annotation to specify a non-default timeout
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public class Timeout : Attribute
    {
        /// <summary>
        /// Set the timeout, 0 is infinite.
        /// </summary>
        public long Value
        {
            get
            {
                return _value;
            }
            set
            {
                // There is no range check here. 0 means infinite, and negative values are stored
                // as given.
                _value = value;
            }
        }

        // 15s
        public static long DEFAULT_CALL_TIMEOUT = 15000;
        /// <summary>
        /// Each attribute copies DEFAULT_CALL_TIMEOUT when it is constructed, so changing that
        /// public static later only affects attributes created afterwards. The 15000 value is 15
        /// seconds, so the unit is milliseconds.
        /// </summary>
        private long _value = DEFAULT_CALL_TIMEOUT;
    }

    /// <summary>
    /// The XMPP extension factory.
    /// </summary>
    public class XmppXmlRpcFactory : jabber.protocol.IPacketTypes
    {
        /// <summary>
        /// XEP-0009 XML type factory
        /// </summary>
        private static jabber.protocol.QnameType[] s_qnt = new jabber.protocol.QnameType[] { 
            new jabber.protocol.QnameType("methodCall", XmppXmlRpc.RpcNS, typeof(XmppXmlRpcMethodCall)),
            new jabber.protocol.QnameType("methodResponse", XmppXmlRpc.RpcNS, typeof(XmppXmlRpcMethodResponse)),
            new jabber.protocol.QnameType("query", XmppXmlRpc.RpcNS, typeof(XmppXmlRpc))};

        /// <summary>
        /// Retrieve our types.
        /// </summary>
        public virtual jabber.protocol.QnameType[] Types
        {
            get
            {
                // Every instance returns the same static array, which maps methodCall,
                // methodResponse and query to their classes. A subclass can give different types
                // only by overriding Types.
                return s_qnt;
            }
        }
    }


    /// <summary>
    /// Responds to incoming method calls to the client.
    /// </summary>
    /// <remarks>
    /// <para>Once an incoming method call is recieved, this class takes the method name and parameters and creates return values.</para>
    /// </remarks>
    [System.Obsolete("Replaced by the XmlRpcRequestCaller")]
    public class XmppXmlRpcMethodResponder
    {

        /// <summary>
        /// This method is just used when doing the 'minirpc' example, and used in XEP.
        /// </summary>
        /// <param name="paramS"></param>
        /// <returns></returns>
        [Obsolete("Don't use this anymore!!")]
        public ArrayList TestResponse(ArrayList paramS)
        {

            return (paramS);
        }

        /// <summary>
        /// Create the response.
        /// </summary>
        /// <param name="methodName">The method called.</param>
        /// <param name="paramS">The parameters passed in.</param>
        /// <returns>The response parameters.</returns>
        public ArrayList CreateResponse(string methodName, ArrayList paramS)
        {
            // methodName is not consulted, and the list passed in is returned as the response, so
            // every method echoes its parameters.
            return (paramS);
        }
    }
}

#endregion
