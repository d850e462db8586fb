/*
 * Receives each call made on a Proxy, with its method, arguments and argument types.
 */
using System;
using System.Reflection;

namespace JabberNetExtensions.XmlRpc
{
    
    public interface InvocationHandler
    {
       
        object invoke(Proxy proxy, MethodBase method, object[] args, Type[] types); 

    }
}
