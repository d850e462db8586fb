/*
 * Converts both ways between a transport token and an authentication token, and reports the
 * concrete type of each side.
 */
using System;
namespace JabberNetExtensions.XmlRpc
{
    public interface XmlRpcAuthTokenConverter<TransportType, AuthType>
        where  TransportType: XmlRpcTransportToken 
        where  AuthType: XmlRpcAuthToken
    {

         AuthType Convert(TransportType auth);

         TransportType Convert(AuthType token);
        
         Type getTransportType();
         
         Type getAuthType();
    }
}
