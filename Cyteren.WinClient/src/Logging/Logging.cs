// MainForm imports this namespace; nothing in it is used.
namespace Cyteren.WinClient.Logging
{
}
