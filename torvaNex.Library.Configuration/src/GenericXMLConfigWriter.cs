using System.IO;
using System.Xml;
using torvaNex.Library.Logger;

namespace torvaNex.Library.Configuration
{
	/// <summary>
	/// Schreiben einer allgemeinen XML-Konfigurationsdatei
	/// </summary>
	public class GenericXMLConfigWriter
	{
		private string _XMLPath;
		private XmlDocument thisXMLDocument;
		private Logging torvanexLogging;
        /// <summary>
        /// Pfad zur bearbeiteten torvaNex-Konfigurationsdatei
        /// </summary>
		public string XMLPath
		{
			get{ return this._XMLPath;}
		}
		/// <summary>
		/// Used only when creating a missing file; an existing file keeps its own root element.
		/// </summary>
		private string RootElementTagStart="<torvaNexEntityLoader>";
		private string RootElementTagEnd="</torvaNexEntityLoader>";
        /// <summary>
        /// Konstruktor der Klasse, welcher den Root-Tag als Parameter nimmt
        /// </summary>
        /// <param name="PathToXML">Pfad zur bearbeiteten torvaNex-Konfigurationsdatei</param>
        /// <param name="LogPath">Pfad für die Logfile</param>
        /// <param name="RootElementName">Name des Root-Elementes</param>
        public GenericXMLConfigWriter(string PathToXML, string LogPath,string RootElementName)
		{
			// The name is put into the markup unchecked, so it must be a valid XML name or the new
			// file will not load.
			RootElementTagStart="<"+RootElementName+">";
			RootElementTagEnd="</"+RootElementName+">";
			generellConstructor(PathToXML,LogPath);
		}
        /// <summary>
        /// Standardkonstruktor mit Rootelement torvaNexEntityLoader
        /// </summary>
        /// <param name="PathToXML">Pfad zur bearbeiteten torvaNex-Konfigurationsdatei</param>
        /// <param name="LogPath">Pfad für die Logfile</param>
		public GenericXMLConfigWriter(string PathToXML, string LogPath)
		{
			generellConstructor(PathToXML,LogPath);
		}

        /// <summary>
        /// Ausführung der nachfolgenden Aktionen
        /// Öffnen des Logger
        /// Erstellung der Konfigurationsdatei, falls nicht vorhanden
        /// Zusätzliche XML-Elemente Rootelement mit root-Tag
        /// Setzen von XMLPath
        /// Erstellung des XMLDocuments aus der Datei XMLPath
        /// </summary>
        /// <param name="PathToXML">Pfad zur XML-Konfigurationsdatei</param>
        /// <param name="LogPath">Pfad zur Log-Datei</param>
		public void generellConstructor(string PathToXML, string LogPath)
		{
			this.torvanexLogging = new Logging(LogPath);
			
			FileInfo xmlFile = new FileInfo(PathToXML);
			if (!xmlFile.Exists)
			{
				// Only called when the file is absent, so AppendText creates it and writes just
				// the empty root element.
				StreamWriter fileWriter = xmlFile.AppendText();
				fileWriter.WriteLine(this.RootElementTagStart);
				fileWriter.WriteLine(this.RootElementTagEnd);
				fileWriter.Close();
				fileWriter.Dispose();
				fileWriter = null;
			}
			this._XMLPath = PathToXML;
			this.thisXMLDocument = new XmlDocument();
			this.thisXMLDocument.XmlResolver = null;
			try
			{
				// A parse failure is logged only. The document then stays empty, DocumentElement
				// is null, and later edits throw.
				thisXMLDocument.Load(this._XMLPath);
			}
			catch(XmlException ex)
			{
				this.torvanexLogging.LogError(ex,LogMessageLevel.Error);
			}
			
		}
        /// <summary>
        /// Anischaliserung der Konfigurationsdatei - Anlage, wenn nicht vorhanden
        /// </summary>
        /// <param name="PathToXML">Pfad zur Konfigurationsdatei</param>
        /// <param name="LogPath">Pfad zur Logdatei</param>
        /// <returns>true bei Erfolg - erstellt oder vorhanden, sonst false</returns>
        public static bool InitializeConfigFile(string PathToXML, string LogPath)
		{
			Logging torvanexLogging = new Logging(LogPath);
			
			FileInfo xmlFile = new FileInfo(PathToXML);
			if (!xmlFile.Exists)
			{
				StreamWriter fileWriter = xmlFile.AppendText();
				fileWriter.WriteLine("<torvaNexEntityLoader>");
				fileWriter.WriteLine("</torvaNexEntityLoader>");
				fileWriter.Close();
				fileWriter.Dispose();
				fileWriter = null;
				torvanexLogging.LogError("Die Config-Datei '"+PathToXML+"' wurde erstellt",LogMessageLevel.Info);
			}
			else
			{
				torvanexLogging.LogError("Die Config-Datei '"+PathToXML+"' existiert",LogMessageLevel.Info);
			}

			// A new FileInfo is needed because FileInfo caches Exists from its first query.
			xmlFile = new FileInfo(PathToXML);
			if (!xmlFile.Exists)
			{
				return false;
			}
			else
				return true;
			
		}

        /// <summary>
        /// Änderung des innerXML in einem Element. Alle bisherigen Elemente werden entfernt.
        /// </summary>
        /// <param name="NodeXPath">XPath-Ausdruck zur Selektion des Elements</param>
        /// <param name="ElementInnerXML">neues innerXML des Elementes</param>
        public void ReplaceElementInnerXML(string NodeXPath, string ElementInnerXML)
		{			
			XmlNodeList thisList = this.thisXMLDocument.SelectNodes(NodeXPath);
			// A ParentNode check rejects the document node itself, and attribute nodes, whose
			// ParentNode is null. Every edit method saves to disk immediately.
			if (thisList.Count > 0 && thisList[0].ParentNode != null)
			{
				thisList[0].InnerXml=ElementInnerXML;
				this.thisXMLDocument.Save(this._XMLPath);
			}
		}
        /// <summary>
        /// Prüft, ob ein Node im XML vorhanden ist
        /// </summary>
        /// <param name="XPathExpression">XPath-Ausdruck</param>
        /// <returns>true, wenn Node gefunden oder false</returns>
        public bool ExistsNode(string XPathExpression)
        {
            XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPathExpression);
            bool NodeExists = false;
            if (thisList != null)
            {
                if (thisList.Count > 0)
                    NodeExists = true;
            }
            return NodeExists;
        }
        /// <summary>
        /// Fügt ein Element passend zum XPath vor ein evtl.vorhandenes Element des aktuellen XML-Document
		/// das versorge ich nun mit dem neuen Element.
        /// </summary>
        /// <param name="NodeXPath">XPath-Ausdruck - Bezugspunkt der Einfügung</param>
        /// <param name="ElementTagName">Name des Elementes</param>
        /// <param name="ElementInnerXML">InnerXML des Elementes</param>
		public void InsertElementBefore(string NodeXPath, string ElementTagName,string ElementInnerXML)
		{
			XmlNodeList thisList = this.thisXMLDocument.SelectNodes(NodeXPath);
			if (thisList.Count > 0 && thisList[0].ParentNode != null)
			{
				XmlNode newNode;
				newNode = this.thisXMLDocument.CreateNode(XmlNodeType.Element, ElementTagName, null);
				newNode.InnerXml=ElementInnerXML;
				// The new element becomes the sibling just before the first match, not a child of
				// it.
				thisList[0].ParentNode.InsertBefore(newNode, thisList[0]);
				this.thisXMLDocument.Save(this._XMLPath);
			}
		}
        /// <summary>
		/// ich will ein Element im Root anhängen
        /// </summary>
        /// <param name="ElementTagName">Name des Elementes</param>
        /// <param name="ElementInnerXML">InnerXML des Elementes</param>
		public void InsertNewParentElement(string ElementTagName,string ElementInnerXML)
		{
			XmlNode newNode;
			// No namespace is given, so the element has none even if the root declares a default
			// namespace.
			newNode = this.thisXMLDocument.CreateNode(XmlNodeType.Element,ElementTagName, null);
			newNode.InnerXml=ElementInnerXML;
			this.thisXMLDocument.DocumentElement.AppendChild(newNode);
			this.thisXMLDocument.Save(this._XMLPath);
		}
        /// <summary>
        /// Fügt ein Element in ein vorhandenes Element ein
        /// </summary>
        /// <param name="NodeXPath">XPath-Ausdruck - Bezugspunkt der Einfügung</param>
        /// <param name="ElementTagName">Name des Elementes</param>
        /// <param name="ElementInnerXML">InnerXML des Elementes</param>
		public void InsertElementAfter(string NodeXPath,string ElementTagName,string ElementInnerXML)
		{
			XmlNodeList thisList = this.thisXMLDocument.SelectNodes(NodeXPath);
			if (thisList.Count > 0 && thisList[0].ParentNode != null)
			{
				XmlNode newNode;
				newNode = this.thisXMLDocument.CreateNode(XmlNodeType.Element, ElementTagName, null);
				newNode.InnerXml=ElementInnerXML;
				// Despite the name, this appends as the last child of the first match; it does not
				// insert a sibling after it.
				thisList[0].AppendChild(newNode);
				this.thisXMLDocument.Save(this._XMLPath);
			}
		}
        /// <summary>
        /// Fügt ein Element in ein vorhandenes Element ein
        /// </summary>
        /// <param name="NodeXPath">XPath-Ausdruck - Bezugspunkt der Einfügung</param>
        /// <param name="ElementTagName">Name des Elementes</param>
        /// <param name="AttributeName">Name des Attributes</param>
        /// <param name="AttributeValue">Wert des Attributes</param>
		public void InsertElementWithAttributeAfter(string NodeXPath,string ElementTagName,string AttributeName, string AttributeValue)
		{			
			XmlNodeList thisList = this.thisXMLDocument.SelectNodes(NodeXPath);
			if (thisList.Count > 0 && thisList[0].ParentNode != null)
			{
				XmlNode newNode = this.thisXMLDocument.CreateNode(XmlNodeType.Element, ElementTagName, null);
				XmlAttribute newAttribute = this.thisXMLDocument.CreateAttribute(AttributeName);
				newAttribute.Value = AttributeValue;
				newNode.Attributes.Append(newAttribute);
				thisList[0].AppendChild(newNode);
				this.thisXMLDocument.Save(this._XMLPath);
			}
		}
        /// <summary>
        /// Fügt Text in eine Datei außerhalb des XML-Kontexts ein
        /// </summary>
        /// <param name="TextToAppend">Anzufügender Text</param>
        public void AppendSimpleText(string TextToAppend)
		{
			try
			{
				// Text goes after the root element, so anything but comments, whitespace or
				// processing instructions makes the reload fail. That failure is logged and the
				// document becomes empty.
				System.IO.File.AppendAllText(this._XMLPath, TextToAppend);
				this.thisXMLDocument = new XmlDocument();
				this.thisXMLDocument.XmlResolver = null;
				this.thisXMLDocument.Load(this._XMLPath);
			}
			catch(System.IO.IOException ex)
			{
				this.torvanexLogging.LogError(ex);
			}
			catch(System.Xml.XmlException ex)
			{
				this.torvanexLogging.LogError(ex);
			}
		}

        /// <summary>
        /// Löscht ein Attribut für einens Element selektiert durch XPath
        /// </summary>
        /// <param name="XPath">XPath für die Selektion eines Elementes</param>
        /// <param name="AttributeName">Name des Attributes</param>
        /// <param name="AttributeValue">Wert des Attributes</param>
        public void DeleteAttributeForXPath(string XPath,string AttributeName, string AttributeValue)
        {
            XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPath);
            for (int i = 0; i < thisList.Count; i++)
            {
                for (int a = 0; a < thisList[i].Attributes.Count; a++)
                {
                    if (thisList[i].Attributes[a].Name == AttributeName)
                    {
                        // Removing shifts later attributes down while a still increments, so an
                        // attribute directly after a removed one is skipped. AttributeValue is
                        // never used.
                        thisList[i].Attributes.Remove(thisList[i].Attributes[a]);
                    }
                }
            }
            this.thisXMLDocument.Save(this._XMLPath);
        }
        /// <summary>
        /// Löscht ein Attribut für das erste Element als XPath selektiert
        /// </summary>
        /// <param name="ElementName">Name des Elementes</param>
        /// <param name="AttributeName">Name des Attributes</param>
        /// <param name="AttributeValue">Wert des Attributes</param>
        public void DeleteAttributeForFirstElement(string ElementName, string AttributeName, string AttributeValue)
        {
            XmlNodeList thisList = this.thisXMLDocument.SelectNodes("//" + ElementName);
            if (thisList.Count > 0)
            {
                for (int a = 0; a < thisList[0].Attributes.Count; a++)
                {
                    if (thisList[0].Attributes[a].Name == AttributeName)
                    {
                        thisList[0].Attributes.Remove(thisList[0].Attributes[a]);
                    }
                }
            }
            // Saves even when nothing matched, rewriting the file in normalized form.
            this.thisXMLDocument.Save(this._XMLPath);
        }
        /// <summary>
        /// Erstellt ein Attribut zu einem Element als XPath.
        /// Sind Elemente in Arrays des inneren XPath-Selektors vorhanden, dann wird das Attribut nur dem ersten
        /// Element zugewiesen!
        /// </summary>
        /// <param name="ElementName">Name des Elementes</param>
        /// <param name="AttributeName">Name des Attributes</param>
        /// <param name="AttributeValue">Wert des Attributes</param>
        public void SetAttributeForFirstElement(string ElementName, string AttributeName, string AttributeValue)
        {
            bool bExists = false;
            XmlNodeList thisList = this.thisXMLDocument.SelectNodes("//" + ElementName);
            // Only the first match in document order is changed, unlike SetAttributeForXPath,
            // which updates every match.
            if (thisList.Count >= 1)
            {
                for (int a = 0; a < thisList[0].Attributes.Count; a++)
                {
                    if (thisList[0].Attributes[a].Name == AttributeName)
                    {
                        bExists = true;
                        thisList[0].Attributes[a].Value = AttributeValue;
                    }
                }
                if (!bExists)
                {
                    XmlAttribute newAttribute = thisXMLDocument.CreateAttribute(AttributeName);
                    newAttribute.Value = AttributeValue;
                    thisList[0].Attributes.Append(newAttribute);
                }
            }
            this.thisXMLDocument.Save(this._XMLPath);
        }
        /// <summary>
        /// Erstelle ein Attribut für ein Element da, wo ein XPath-Ausdruck auf das Element verweist.
        /// </summary>
        /// <param name="XPath">XPath für die Selektion eines Elementes</param>
        /// <param name="AttributeName">Name des Attributes</param>
        /// <param name="AttributeValue">Wert des Attributes</param>
        public void SetAttributeForXPath(string XPath,string AttributeName, string AttributeValue)
        {
            bool bExists = false;
            XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPath);
            for (int i = 0; i < thisList.Count; i++)
            {
                bExists = false;
                for (int a = 0; a < thisList[i].Attributes.Count; a++)
                {
                    if (thisList[i].Attributes[a].Name == AttributeName)
                    {
                        bExists = true;
                        thisList[i].Attributes[a].Value = AttributeValue;
                    }
                }
                if (!bExists)
                {
                    XmlAttribute newAttribute = thisXMLDocument.CreateAttribute(AttributeName);
                    newAttribute.Value = AttributeValue;
                    thisList[i].Attributes.Append(newAttribute);
                }
            }
            this.thisXMLDocument.Save(this._XMLPath);
        }
        /// <summary>
        /// Hängt einen Text als Kommentar an die Konfigurationsdatei
        /// </summary>
        /// <param name="TextToAppend">Text des Kommentars</param>
        public void AppendComment(string TextToAppend)
		{
			try
			{
				// The "//-->" ending means the comment text ends with "//". A comment may not
				// hold "--", so a space goes between two hyphens.
				System.IO.File.AppendAllText(this._XMLPath, "<!-- "+System.Text.RegularExpressions.Regex.Replace(TextToAppend, "-(?=-)", "- ")+"//-->");
				this.thisXMLDocument = new XmlDocument();
				this.thisXMLDocument.XmlResolver = null;
				this.thisXMLDocument.Load(this._XMLPath);
			}
			catch(System.IO.IOException ex)
			{
				this.torvanexLogging.LogError(ex);
			}
		}
        /// <summary>
        /// Löscht alles aus  allem
        /// </summary>
        public void DeleteAll()
        {
            // The root element stays, emptied, and the file is saved at once.
            this.thisXMLDocument.DocumentElement.RemoveAll();
            this.thisXMLDocument.Save(this._XMLPath);
        }
        /// <summary>
        /// Lösche das erste Element in der Konfigurationsdatei
        /// </summary>
        /// <param name="ElementName">Name des Elementes</param>
        public void DeleteFirstElement(string ElementName)
        {
            XmlNode element = this.thisXMLDocument.SelectSingleNode("//" + ElementName + "[1]");
            // Nothing happens when nothing matches. The change is not saved until another method
            // saves.
            if (element != null)
                element.ParentNode.RemoveChild(element);
        }
        /// <summary>
        /// Lösche alle Elemente in der Konfigurationsdatei mit Elementnamen
        /// </summary>
        /// <param name="ElementName">Name des Elementes</param>
        public void DeleteAllElements(string ElementName)
        {
            XmlNodeList thislist = this.thisXMLDocument.SelectNodes("//" + ElementName);
            for (int i = 0; i < thislist.Count; i++)
            {
                // SelectNodes returns a snapshot, so removing while iterating does not skip
                // entries. Nested matches inside a removed match are removed from a detached
                // subtree. Nothing is saved here.
                thislist[i].ParentNode.RemoveChild(thislist[i]);
            }
        }
	}
}
