/*
 * Sends an XML-RPC request, either blocking with a timeout or asynchronously, given the expected
 * return type.
 */
using System;
namespace JabberNetExtensions.XmlRpc
{
    
    public interface XmlRpcRequestCaller<R,T>
        where R:XmlRpcRequest
        where T:XmlRpcTransportToken
    {
        Object SynchronousCall<ReturnType>(ReturnType returnType, R request, long timeout);
        
        Object AsynchronousCall<ReturnType>(ReturnType returnType, R request);
    }
}
