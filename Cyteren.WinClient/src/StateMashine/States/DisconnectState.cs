/*
 * Tears down the client's connection in a fixed order when the state machine enters the disconnect
 * state, then moves it to a new InitState. All work runs in the constructor: close RsWcClient,
 * clear the probe flag, log out, stop the XML-RPC server and client, then disconnect XMPP.
 */
using System;
using log4net;

using Cyteren.WinClient.Client;

namespace Cyteren.WinClient.StateMashine.States
{
	
	internal class DisconnectState : IState
	{
		public static ILog log = LogManager.GetLogger(typeof(DisconnectState));

		public DisconnectState(Context context)
		{
			RsWcClient.Close();
			EndProbe(context);
			Logout(context);
			StoppXmppXmlRpcServer(context);
			StoppXmppXmlRpcClient(context);
			CloseXmppConnection(context);
			log.Info("current State " + Current);
			// Assigned only after every teardown step has returned, so InitState starts with the
			// old connections already closed.
			context.State = new InitState(context);
		}

		public ClientState Current
		{
			get { return ClientState.Disconnect; }
		}

		private void Logout(Context context)
		{
			// The empty catch drops any failure, so the remaining teardown steps in the
			// constructor still run.
			try
			{
				log.Info("Cyteren logout");
				if (context.UCPServer != null)
				{
					context.UCPServer.logout();
				}
			}
			catch
			{
			}
		}

		private void StoppXmppXmlRpcServer(Context context)
		{
			try
			{
				log.Info("Stopping XmppXmlRpcServer");
				if (context.XmppServer != null)
				{
					context.XmppServer.Shutdown();
				}
			}
			catch
			{
			}
		}

		private void StoppXmppXmlRpcClient(Context context)
		{
			try
			{
				log.Info("Stopping XmppXmlRpcClient");
				if (context.XmppClient != null)
				{
					context.XmppClient.Close();
				}
			}
			catch
			{
			}
		}

		private void CloseXmppConnection(Context context)
		{
			try
			{
				log.Info("Closing XmppConnection");
				if (context.XmppConnection != null)
				{
					context.XmppConnection.Diconnect();
				}
			}
			catch
			{
			}
		}


		private void EndProbe(Context context)
		{
			log.Info("Aborting Probe Thread");
			try
			{
				// Only a NullReferenceException is caught here; any other exception leaves the
				// constructor and skips every later step.
				context.Bprobe = false;
			}
			catch (NullReferenceException exception)
			{
				log.Error("ERROR -> not critical ", exception);
			}
		}
	}
}
