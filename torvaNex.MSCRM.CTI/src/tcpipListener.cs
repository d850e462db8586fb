/*
 * Runs a blocking loop that listens on the loopback address, takes one TCP client at a time and
 * gathers the text it sends. The text is URL-decoded, and the part from an XML header through the
 * closing PlaceACall tag is parsed. The content of the Number element is then passed to
 * myPlaceCallEvent. startTCPHandling only returns after an exception leaves the loop; it then
 * stops the listener and raises TcpIpServerStoped.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using torvaNex.Library.Logger;
using System.IO;
using System.Reflection;

namespace torvaNex.MSCRM.CTI
{

    class tcpipListener
    {
        /// <summary>
        /// Read only when startTCPHandling builds the listener, so it must be set before that call.
        /// </summary>
        public int port = 25555;

        #region Events
        /// <summary>
        /// Raised once per parsed request that has a Number element; with no subscribers the
        /// request is simply dropped.
        /// </summary>
        public event PlaceCall myPlaceCallEvent;
        /// <summary>
        /// Raised from the finally block, so subscribers hear of every exit from startTCPHandling,
        /// after the listener has stopped.
        /// </summary>
        public event ServerStoped TcpIpServerStoped;
        #endregion

        public TcpListener TCPIPserver;
        
        Logging myLogging; 
        public tcpipListener()
        {
            // The log path is resolved against the directory of the running assembly, not the
            // current working directory.
            string strExePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            myLogging = new Logging(Path.Combine(strExePath, frmConfiguration.LogPath));  
        }

        internal void startTCPHandling()
        {
            try
            {
                // Bound to loopback only, so only processes on this machine can connect.
                IPAddress ipa = IPAddress.Parse("127.0.0.1");
                TCPIPserver = new TcpListener(ipa, port);

                // A SocketException here, such as the port already being in use, goes to the outer
                // catch and the finally block.
                TCPIPserver.Start();

                Byte[] bytes = new Byte[256];
                string xmldata = null;

                // There is no exit condition; the calling thread stays here until an exception
                // escapes.
                while (true)
                {
                    Console.Write("Waiting for a connection... ");
                    // Blocks until a client connects; the next client waits until this one is
                    // handled.
                    TcpClient client = TCPIPserver.AcceptTcpClient();
                    Console.WriteLine("Connected!");

                    // Reset for each connection so that text from one client never carries into
                    // the next.
                    xmldata = null;
                    Boolean xmlDataIsComming = false;
                    string receivedData = "";

                    NetworkStream stream = client.GetStream();

                    int i;

                    try
                    {
                        // Each read is at most 256 bytes, so a request can span several reads; the
                        // text read so far is decoded and searched as a whole each time. The loop
                        // ends when the peer closes the stream or when the closing tag has arrived.
                        while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            receivedData += System.Text.Encoding.ASCII.GetString(bytes, 0, i);
                            // Percent-escapes are decoded before searching, so "%3C" counts as
                            // "<".
                            string receivedString = Uri.UnescapeDataString(receivedData);
                            Console.WriteLine("Received: {0}", receivedString);

                            // Both double-quoted and single-quoted header spellings are accepted.
                            Int32 xmlStart = receivedString.IndexOf("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                            if (xmlStart < 0)
                            {
                                xmlStart = receivedString.IndexOf("<?xml version='1.0' encoding='utf-8'?>");
                            }

                            // Appending happens before the header check; the text read so far
                            // holds the header once it has come, so the appended text is then
                            // replaced by the substring from that header.
                            if (xmlDataIsComming)
                            {
                                xmldata += receivedString;
                            }

                            if (xmlStart >= 0)
                            {
                                // Only the text from the header onward is kept; anything before
                                // the header is dropped.
                                xmldata = receivedString.Substring(xmlStart);
                                xmlDataIsComming = true;
                            }

                            //Send ack
                            String response = "HTTP/1.1 200 OK";
                            // An acknowledgement is written after every read, so a request spread
                            // over three reads gets three of them.
                            Byte[] msg = System.Text.Encoding.ASCII.GetBytes(response);
                            stream.Write(msg, 0, msg.Length);
                            Console.WriteLine("Sent: {0}", response);

                            if (xmldata != null && xmldata.IndexOf("</PlaceACall>") >= 0)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A read failure is only logged; the text gathered so far is still checked
                        // and may still raise the event.
                        myLogging.LogError(e);
                    }

                    // The connection is closed before parsing, so the client gets no reply based
                    // on the parse result.
                    client.Close();
                    if (xmldata != null && xmldata.IndexOf("</PlaceACall>") >= 0)
                    {
                        // Text after the closing tag is cut off, so
                        // "<PlaceACall>..</PlaceACall>xyz" ends at the tag.
                        xmldata = xmldata.Substring(0, xmldata.IndexOf("</PlaceACall>") + "</PlaceACall>".Length).Trim();

                        XmlDocument requestDocument = new XmlDocument();
                        // With no resolver, external DTDs and entities are not fetched during
                        // LoadXml.
                        requestDocument.XmlResolver = null;
                        try
                        {
                            requestDocument.LoadXml(xmldata);
                        }
                        catch (XmlException e)
                        {
                            // A request that is not well-formed is dropped; the listener serves on.
                            myLogging.LogError(e);
                            continue;
                        }

                        // The request needs PlaceACall as the root with Number as a direct child;
                        // otherwise it is ignored without logging.
                        XmlNode tmpNode = requestDocument.SelectSingleNode("/PlaceACall/Number");
                        if (tmpNode != null)
                        {
                            if (tmpNode.InnerXml != null)
                            {
                                // InnerXml keeps any child markup, so the handler receives the raw
                                // content, such as "12345".
                                String strTempValue = tmpNode.InnerXml;
                                if (myPlaceCallEvent != null)
                                {
                                    myPlaceCallEvent(strTempValue);
                                }
                            }
                        }
                    }
                }
            }
            catch (SocketException e)
            {
                myLogging.LogError(e);
            }
            finally
            {
                TCPIPserver.Stop();

                if (TcpIpServerStoped != null)
                {
                    TcpIpServerStoped();
                }
            }
        }
    }
}
