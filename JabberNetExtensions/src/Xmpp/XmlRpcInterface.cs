using System;

namespace JabberNetExtensions.Xmpp
{
    /// <summary>
    /// Names an interface for XML-RPC: its methods are called as "Value.method".
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public class XmlRpcInterface : Attribute
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
