/*
 * Tests the XMPP transport and the XML-RPC layer over it against a server process shared by the
 * whole class: logging in with right and wrong passwords, typed proxy calls, failures surfacing as
 * XmppXmlRpcException, and calls coming in from the server. Connect opens a plain connection with
 * a unique resource, and Open then sets up both directions in the order the client needs: the
 * outgoing proxy, the callback processor in the static default registry, the incoming server, and
 * finally login. Tests mark the server's log line count before a trigger and wait only for lines
 * after it. The static connection logger is swapped for an in-memory one in one test and restored
 * afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Cyteren.Integration.Uci.Ucp.V20;
using Cyteren.Integration.Uci.Ucp.V20.Client;
using Cyteren.Integration.Uci.Ucp.V20.Server;
using jabber;
using jabber.client;
using JabberNetExtensions;
using JabberNetExtensions.XmlRpc;
using JabberNetExtensions.Xmpp;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

/// <summary>
/// The fixture starts one server process for all tests of this class and disposes it after the
/// last.
/// </summary>
public class XmppTests : IClassFixture<XmppTests.ServerFixture>
{
    public class ServerFixture : IDisposable
    {
        public readonly UcpServerProcess Ucp = new UcpServerProcess();

        public void Dispose()
        {
            Ucp.Dispose();
        }
    }

    /// <summary>
    /// Same service name as the server's connection interface, but with a 2000 ms call timeout, so
    /// tests that expect no answer fail quickly.
    /// </summary>
    [XmlRpcInterface(Value = "ucp.v20.server.connection")]
    [JabberNetExtensions.XmlRpc.Timeout(Value = 2000)]
    public interface ShortTimeoutConnection
    {
        bool probe();
    }

    /// <summary>The client's callbacks; each call state handler asks the server something itself.</summary>
    public class Callbacks : UcpClientCommunicationCall, UcpClientCommunicationFax
    {
        /// <summary>
        /// Set by Open before the processor is registered, so a callback arriving right away can
        /// already call the server.
        /// </summary>
        public UcpServer Server;
        /// <summary>
        /// Blocking collections let a test wait with a timeout for states delivered on another
        /// thread.
        /// </summary>
        public readonly BlockingCollection<IDictionary<string, object>> Calls = new BlockingCollection<IDictionary<string, object>>();
        public readonly BlockingCollection<IDictionary<string, object>> Faxes = new BlockingCollection<IDictionary<string, object>>();

        public bool receiveCallState(IDictionary<string, object> callProperties)
        {
            // The probe call runs inside the handler of an incoming call; its result is stored
            // under 'probe' so the test sees the nested call was answered.
            callProperties["probe"] = Server.probe();
            Calls.Add(callProperties);
            return true;
        }

        public bool receiveFaxState(IDictionary<string, object> faxProperties)
        {
            Faxes.Add(faxProperties);
            return true;
        }
    }

    private readonly UcpServerProcess _ucp;

    public XmppTests(ServerFixture fixture)
    {
        _ucp = fixture.Ucp;
    }

    /// <summary>
    /// A fresh GUID resource keeps each connection of the same user apart; no transport security is
    /// used.
    /// </summary>
    private XmppConnection Connect(string password)
    {
        XmppConnection connection = new XmppConnection(new JID(_ucp.User, _ucp.Host, "test-" + Guid.NewGuid().ToString("N")),
                                                       password, _ucp.Port, XmppConnection.ServerSecurity.NONE);
        connection.Connect();
        return connection;
    }

    /// <summary>Logs in and opens client and server as ConnectState does.</summary>
    private XmppXmlRpcClient Open(XmppConnection connection, Callbacks callbacks, out UcpServer server, out XmlRpcTransportJid jid)
    {
        // Addresses the server's RPC endpoint on the domain the connection actually logged into.
        jid = new XmlRpcTransportJid("cyteren.xmpp.uci", connection.Connection.Server, "CYTEREN");
        XmppXmlRpcClient client = new XmppXmlRpcClient(connection);
        client.Open();
        server = client.CreateRpcProxy<UcpServer>(jid);
        callbacks.Server = server;
        // The default registry is static and shared by all tests, so processors of earlier tests
        // are removed before this one's is registered.
        XmlRpcProcessorRegistry.DEFAULT_REGISTRY.CleanUp();
        XmlRpcProcessorRegistry.DEFAULT_REGISTRY.Register(callbacks, typeof(Callbacks));
        // The incoming side starts before login, so states the server sends once logged in already
        // have a processor.
        new XmppXmlRpcServer(connection).StartUp();
        Assert.True(server.login());
        return client;
    }

    [Theory]
    [InlineData("secret", true)]
    [InlineData("wrong", false)]
    public void Connect_LogsInWithThePasswordAndFlagsAWrongOne(string password, bool loggedIn)
    {
        XmppConnection connection = Connect(password);
        try
        {
            Assert.Equal(loggedIn, connection.Authenticated);
            // A wrong password shows up as AuthError, not as an exception from Connect.
            Assert.Equal(!loggedIn, connection.AuthError);
            if (loggedIn)
                Assert.Equal(_ucp.Domain, connection.Connection.Server);
        }
        finally
        {
            connection.Diconnect();
        }
    }

    [Fact]
    public void Connect_AgainWithAWrongPassword_IsNeitherAuthenticatedNorConnected()
    {
        XmppConnection connection = Connect(_ucp.Password);
        Assert.True(connection.Authenticated);
        connection.Diconnect();
        // The same object is reused after disconnecting, so the earlier login must not leave it
        // authenticated or connected.
        connection.Password = "wrong";
        connection.Connect();
        try
        {
            Assert.True(connection.AuthError);
            Assert.False(connection.Authenticated);
            Assert.False(connection.IsConnected);
        }
        finally
        {
            connection.Diconnect();
        }
    }

    [Fact]
    public void Connect_OfAWrappedClientWithStartTls_AsksForStartTls()
    {
        JabberClient wrapped = new JabberClient();
        wrapped.User = _ucp.User;
        wrapped.Server = _ucp.Host;
        wrapped.Resource = "test-" + Guid.NewGuid().ToString("N");
        wrapped.Password = _ucp.Password;
        wrapped.Port = _ucp.Port;
        wrapped.AutoStartTLS = true;
        XmppConnection connection = new XmppConnection(wrapped);
        connection.Connect();
        try
        {
            // The stand-in offers no StartTLS; what counts is that Connect asks jabber-net for it.
            Assert.True(connection.Authenticated);
            Assert.True(connection.Connection.AutoStartTLS);
        }
        finally
        {
            connection.Diconnect();
        }
    }

    [Fact]
    public void Proxy_RoundTripsStringsArraysAndStructsAsConcreteTypes()
    {
        XmppConnection connection = Connect(_ucp.Password);
        try
        {
            UcpServer server;
            XmlRpcTransportJid jid;
            Open(connection, new Callbacks(), out server, out jid);

            // The proxy turns XML-RPC arrays and structs into List and Dictionary, not only into
            // their interfaces.
            IList<string> phones = server.getPhoneIds();
            Assert.IsType<List<string>>(phones);
            Assert.Equal(new[] { "201", "202" }, phones);

            // WaitForLine ignores lines logged before this mark.
            int mark = _ucp.LineCount;
            Assert.True(server.setProvidedServices(UcpServices.GetServiceNames(typeof(UcpClient))));
            // The client interface yields three service names, sent as one array that the server
            // logs joined with ';'.
            _ucp.WaitForLine(@"^CALL ucp\.v20\.server\.connection\.setProvidedServices \[ucp\.v20\.client\..*;ucp\.v20\.client\..*;ucp\.v20\.client\..*\]", after: mark);

            // A call just placed reports PROCEEDING with the called number and appears among the
            // call ids.
            string callId = server.placeCall("0123", "", "");
            IDictionary<string, object> call = server.getCallState(callId);
            Assert.IsType<Dictionary<string, object>>(call);
            Assert.Equal("PROCEEDING", call["state"]);
            Assert.Equal("0123", call["calledNumber"]);
            Assert.Contains(callId, server.getCallIds());
        }
        finally
        {
            connection.Diconnect();
        }
    }

    [Theory]
    [InlineData("fault")]
    [InlineData("timeout")]
    [InlineData("disconnected")]
    public void Proxy_FaultTimeoutAndNoConnection_ThrowXmppXmlRpcException(string failure)
    {
        XmppConnection connection = Connect(_ucp.Password);
        try
        {
            XmppXmlRpcClient client = new XmppXmlRpcClient(connection);
            client.Open();
            string domain = connection.Connection.Server;
            // fault: an unknown call id is answered with an XML-RPC fault; timeout: nobody at that
            // address answers within 2000 ms; otherwise the proxy is used after the connection
            // closed. Each must end as XmppXmlRpcException.
            if (failure == "fault")
            {
                UcpServer server = client.CreateRpcProxy<UcpServer>(new XmlRpcTransportJid("cyteren.xmpp.uci", domain, "CYTEREN"));
                Assert.Throws<XmppXmlRpcException>(() => server.getCallState("no-such-call"));
            }
            else if (failure == "timeout")
            {
                ShortTimeoutConnection nobody = client.CreateRpcProxy<ShortTimeoutConnection>(new XmlRpcTransportJid("nobody", domain, "x"));
                Assert.Throws<XmppXmlRpcException>(() => nobody.probe());
            }
            else
            {
                UcpServer server = client.CreateRpcProxy<UcpServer>(new XmlRpcTransportJid("cyteren.xmpp.uci", domain, "CYTEREN"));
                connection.Diconnect();
                Assert.Throws<XmppXmlRpcException>(() => server.probe());
            }
        }
        finally
        {
            // Also runs after the disconnected case has closed the connection.
            connection.Diconnect();
        }
    }

    [Fact]
    public void Answer_NobodySubscribedTo_RaisesNoErrorOnTheReaderThread()
    {
        XmppConnection connection = Connect(_ucp.Password);
        // The reader thread's errors are only logged: log into memory meanwhile.
        ILog saved = XmppConnection.log;
        string repository = Guid.NewGuid().ToString("N");
        MemoryAppender logged = new MemoryAppender();
        BasicConfigurator.Configure(LogManager.CreateRepository(repository), logged);
        XmppConnection.log = LogManager.GetLogger(repository, typeof(XmppConnection));
        try
        {
            // Not opened: nobody takes the answer, so the call times out once the answer came.
            XmppXmlRpcClient client = new XmppXmlRpcClient(connection);
            ShortTimeoutConnection ucp = client.CreateRpcProxy<ShortTimeoutConnection>(
                new XmlRpcTransportJid("cyteren.xmpp.uci", connection.Connection.Server, "CYTEREN"));
            // The 2000 ms timeout bounds how long the unanswered call waits.
            Assert.Throws<XmppXmlRpcException>(() => ucp.probe());
        }
        finally
        {
            XmppConnection.log = saved;
            connection.Diconnect();
        }
        // Checked after finally, once the logger is restored: the answer arriving with no waiter
        // must not have logged a NullReferenceException.
        Assert.DoesNotContain(logged.GetEvents(), e => e.ExceptionObject is NullReferenceException);
    }

    [Fact]
    public void ErrorIq_WithOnlyACondition_RaisesIqErrorEvent()
    {
        XmppConnection connection = Connect(_ucp.Password);
        try
        {
            string error = null;
            // The error IQ holds only a condition element, whose name becomes the event's message.
            connection.IqErrorEvent += (s, e) => error = e.Message;
            XmppXmlRpcClient client = new XmppXmlRpcClient(connection);
            ShortTimeoutConnection nobody = client.CreateRpcProxy<ShortTimeoutConnection>(
                new XmlRpcTransportJid("nobody", connection.Connection.Server, "x"));
            Assert.Throws<XmppXmlRpcException>(() => nobody.probe());
            Assert.Equal("service-unavailable", error);
        }
        finally
        {
            connection.Diconnect();
        }
    }

    [Fact]
    public void IncomingCall_ReachesTheRegisteredProcessor_WhichCanCallTheServer_AndItsAnswerGoesBack()
    {
        XmppConnection connection = Connect(_ucp.Password);
        try
        {
            Callbacks callbacks = new Callbacks();
            UcpServer server;
            XmlRpcTransportJid jid;
            Open(connection, callbacks, out server, out jid);

            int mark = _ucp.LineCount;
            // The server turns 'ring' into a RINGING call state sent to the registered processor.
            _ucp.WriteLine("ring 0456 Bob");
            IDictionary<string, object> call;
            Assert.True(callbacks.Calls.TryTake(out call, 30000), "no call state arrived");
            Assert.IsType<Dictionary<string, object>>(call);
            Assert.Equal("RINGING", call["state"]);
            Assert.Equal("0456", call["callerNumber"]);
            Assert.Equal("Bob", call["callerName"]);
            // true here shows the nested probe made inside the handler got its answer.
            Assert.Equal(true, call["probe"]);
            // The handler's return value reaches the server as the answer to its call.
            _ucp.WaitForLine("^ANSWER receiveCallState true", after: mark);
        }
        finally
        {
            connection.Diconnect();
        }
    }

    [Fact]
    public void SendFile_DeliversTheBytesTaggedWithTheFaxId()
    {
        XmppConnection connection = Connect(_ucp.Password);
        string pdf = Path.Combine(Path.GetTempPath(), "fax-" + Guid.NewGuid().ToString("N") + ".pdf");
        try
        {
            Callbacks callbacks = new Callbacks();
            UcpServer server;
            XmlRpcTransportJid jid;
            XmppXmlRpcClient client = Open(connection, callbacks, out server, out jid);

            // 10000 bytes from seed 7, so each run sends the same content.
            byte[] bytes = new byte[10000];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(pdf, bytes);
            // The fax is created on the server first; its id tags the file transfer.
            string faxId = server.sendFax("0999", "");

            Assert.True(client.SendFile(pdf, new JID(jid.User, jid.Server, jid.Resource), faxId));
            // The server stores received files under FilesDir, in a folder named by the fax id,
            // keeping the file name.
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(_ucp.FilesDir, faxId, Path.GetFileName(pdf))));
            IDictionary<string, object> fax;
            Assert.True(callbacks.Faxes.TryTake(out fax, 30000), "no fax state arrived");
            Assert.Equal(faxId, fax["id"]);
            Assert.Equal("succeed", fax["state"]);
        }
        finally
        {
            connection.Diconnect();
            // The connection is closed before the temp file is deleted.
            File.Delete(pdf);
        }
    }
}
