/*
 * Builds typed proxies for a transport token, and sends their calls through a settable request
 * caller.
 */
namespace JabberNetExtensions.XmlRpc
{
    public interface XmlRpcProxyFactory<R,T>
        where R:XmlRpcRequest
        where T:XmlRpcTransportToken
    {
       
        I CreateProxy<I>(T token);
        
        XmlRpcRequestCaller<R,T> RequestCaller {get;set;}
    }
}
