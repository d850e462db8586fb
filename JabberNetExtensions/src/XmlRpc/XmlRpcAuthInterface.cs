/*
 * Lets an object receive an authentication token and report its token type.
 */
using System;
namespace JabberNetExtensions.XmlRpc
{
    public interface XmlRpcAuthInterface<AuthType>
        where AuthType : XmlRpcAuthToken
    {  
        void setToken(AuthType token);
        
        Type getAuthType();
    }
}
