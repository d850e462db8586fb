using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using log4net;

namespace Cyteren.MS.Exchange
{
    /// <summary>
    /// Enumerates WebDAV contacts from a WebDAV response.
    /// </summary>
    /// <seealso cref="WebDAVContactEnumerable"/>
    internal class WebDAVContactEnumerator :
        IEnumerator<WebDAVContact>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WebDAVContactEnumerator));

        /// <summary>
        /// XPath to get the first contact in the response.
        /// </summary>
        private const String FIRST_CONTACT_XPATH = "//webdav:response";

        /// <summary>
        /// XPath to get the 'next' contact in the document.
        /// </summary>
        private const String NEXT_CONTACT_XPATH = "following-sibling::webdav:response";

        /// <summary>
        /// Exchange WebDAV response we're parsing.
        /// </summary>
        private XmlDocument document;

        /// <summary>
        /// Used to manage the WebDAV namespace when parsing.
        /// </summary>
        private XmlNamespaceManager nsManager;

        /// <summary>
        /// The current node being parsed for a contact.
        /// </summary>
        private XmlNode currentNode;

        /// <summary>
        /// Current WebDAVContact in the response.
        /// </summary>
        private WebDAVContact currentContact;

        /// <param name="document"></param>
        internal WebDAVContactEnumerator(XmlDocument document)
        {
            this.document = document;
            if (document != null) {
                // Without a document there is no namespace manager; MoveNext checks document first
                // and returns false.
                this.nsManager = WebDAV.SetupNamespaceManagerForDocument(document);
            }
        }

        WebDAVContact System.Collections.Generic.IEnumerator<WebDAVContact>.Current
        {
            get { return this.currentContact; }
        }

        /// <summary>
        /// Dropping all references makes later MoveNext calls return false.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.document = null;
            this.nsManager = null;
            this.currentNode = null;
            this.currentContact = null;
        }

        object IEnumerator.Current
        {
            get { return this.currentContact; }
        }

        bool IEnumerator.MoveNext()
        {
            if (this.document != null) {
                try {
                    // A null currentNode means the walk has not started yet, or was reset, so it
                    // begins at the first response in document order.
                    if (this.currentNode == null) {
                        this.currentNode = this.document.SelectSingleNode(FIRST_CONTACT_XPATH, this.nsManager);
                    }
                    else {
                        // Walks siblings directly because responses are usually adjacent; the
                        // XPath below is only a fallback.
                        XmlNode nextNode = this.currentNode.NextSibling;
                        
                        // Walk over non-element siblings.
                        for (; nextNode != null
                                && nextNode.NodeType != XmlNodeType.Element;
                                nextNode = nextNode.NextSibling) {
                        }

                        // Check for 'response' node.  There's a faster, and apparently
                        // more reliable, way to get the next response compared to
                        // trying to grab it using an XPath expression.

                        if (nextNode != null
                                && nextNode.LocalName == "response") {
                            this.currentNode = nextNode;
                        }
                        else {
                            // Fallback when the next element is not named "response"; it finds the
                            // next sibling response in the WebDAV namespace, or null at the end.
                            this.currentNode = this.currentNode.SelectSingleNode(
                                WebDAVContactEnumerator.NEXT_CONTACT_XPATH, this.nsManager);
                        }
                        
                    }

                    if (this.currentNode != null) {
                        this.currentContact = new WebDAVContact(this.currentNode, this.nsManager);
                        return true;
                    }
                }
                catch (Exception e) {
                    // A parse error is logged and ends the enumeration, not thrown.
                    log.Error("MoveNext()", e);
                }
            }

            // Clearing currentNode here means a later MoveNext restarts from the first response.
            this.currentNode = null;
            this.currentContact = null;
            return false;
        }

        void IEnumerator.Reset()
        {
            this.currentNode = null;
            this.currentContact = null;
        }
    }
}
