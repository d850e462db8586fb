using System.Collections;
using System.Collections.Generic;
using System.Xml;

using log4net;

namespace Cyteren.MS.Exchange
{
    /// <summary>
    /// Provide enumeration of WebDAV contacts from a WebDAV response.
    /// </summary>
    /// <seealso cref="WebDAVContactEnumerator"/>
    internal class WebDAVContactEnumerable : IEnumerable<WebDAVContact>
    {
        /// <summary>
        /// Null when the parameterless constructor is used; the enumerator then yields nothing.
        /// </summary>
        private XmlDocument document;

        internal WebDAVContactEnumerable(XmlDocument document)
        {
            // There's no error check on 'document' because it's only
            // internal access here and the parent classes should handle
            // this.
            this.document = document;
        }

        internal WebDAVContactEnumerable()
        {
        }

        /// <summary>
        /// Each call gives a new enumerator starting from the first response, so the sequence can
        /// be enumerated more than once.
        /// </summary>
        IEnumerator<WebDAVContact> IEnumerable<WebDAVContact>.GetEnumerator()
        {
            return new WebDAVContactEnumerator(this.document);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new WebDAVContactEnumerator(this.document);
        }
    }
}
