/*
 * Processor contract whose Execute also receives a typed authentication token.
 */
using System;

namespace JabberNetExtensions.XmlRpc
{
	public interface IXmlRpcAuthProcessor<AuthType>: IXmlRpcProcessor
		where AuthType: XmlRpcAuthToken
	{
		Object Execute( AuthType token, params Object[] args);
		
		Type AuthTokenType{get;}
	}

}
