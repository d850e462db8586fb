/*
 * Contract for a named XML-RPC callable with declared return and parameter types.
 */
using System;

namespace JabberNetExtensions.XmlRpc
{
	public interface IXmlRpcProcessor
	{
		Object Execute( params Object[] args);
	
		string Name{get;}
		
		Type ReturnType{get;}
		
		Type[] ParameterTypes{get;}
	}

}
