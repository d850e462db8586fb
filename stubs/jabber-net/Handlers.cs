// Stand-in for the jabber-net XMPP library: the delegate types and the tokenizer exception
// (namespaces bedrock and xpnet) that the suite names.
using System;

namespace bedrock
{
    public delegate void TextHandler(object sender, string txt);

    public delegate void ObjectHandler(object sender);

    public delegate void ExceptionHandler(object sender, Exception ex);
}

namespace xpnet
{
    /// <summary>Malformed XML read from the stream.</summary>
    public class InvalidTokenException : Exception
    {
        public InvalidTokenException(string message, Exception inner) : base(message, inner) { }
    }
}
