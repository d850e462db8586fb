/*
 * Client callback interface adding connection-state notifications from the proxy.
 */
namespace Cyteren.Integration.Uci.V20.Client
{
  public interface UciNetProxyClientConnection : UciClientConnection
  {
    void ReceiveConnectionState( bool connectionState );
  }
}
