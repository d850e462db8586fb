/*
 * One XML-RPC call: the method name, its parameters and the transport token it travels with.
 */
using System;

namespace JabberNetExtensions.XmlRpc
{
    
    public interface XmlRpcRequest
    {
        XmlRpcTransportToken TransportToken{get;}
        
        string MethodName{get;}
        
        Object[] Parameters{get;}
    }
}
