using System;
using System.Xml;
using torvaNex.Library.Logger;
using torvaNex.Library.Helper;
namespace torvaNex.Library.Configuration
{
	/// <summary>
	/// Lesen allgemeiner XML-Dateien
	/// </summary>
	public class GenericXMLConfigReader
	{
		private string _XMLPath;
		private XmlDocument thisXMLDocument;
		private Logging torvanexLogging;
		private Helper.Helper myHelper;
		/// <summary>
		/// XML-Pfad
		/// </summary>
		public string XMLPath
		{
			get{ return this._XMLPath;}
		}
		/// <summary>
		/// Konfigurationsdaten werden geladen
		/// </summary>
		/// <param name="PathToXML">Pfad zur XML-Datei</param>
		/// <param name="LogPath">Pfad für die Logfile</param>
		public GenericXMLConfigReader(string PathToXML, string LogPath)
		{
			this.torvanexLogging = new Logging(LogPath);
			this.myHelper = new Helper.Helper();
			// When the file is missing, _XMLPath and thisXMLDocument stay null and FileExists
			// stays false; every getter then hits a null reference, which their catch blocks turn
			// into the empty default.
			if (System.IO.File.Exists(PathToXML))
			{
				this._XMLPath = PathToXML;
				this.FileExists = true;
				ReloadConfig();
			}
			else
				Console.WriteLine("Die Config-Datei '"+PathToXML+"' ist nicht vorhanden!");
		}
		/// <summary>
		/// Liefert den Wert des ersten Auftretens eines Elements in der XML-Datei
		/// </summary>
		/// <param name="ElementName">Name des Elements</param>
		/// <returns>Wert des Elements</returns>
		public string GetFirstElementValue(string ElementName)
		{
			string ElementValue = "";
			try
			{
				// The name is spliced into "//Name[1]", so it must be a valid XPath step. "[1]"
				// binds to each parent, so SelectSingleNode returns the first match in document
				// order. No match gives null, and the resulting exception is logged and ""
				// returned.
				ElementValue = this.thisXMLDocument.SelectSingleNode("//"+ElementName+"[1]").InnerXml;
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex);
			}
			return ElementValue;
		}
		/// <summary>
		/// Liefert die Werte der Elemente als Array zurück
		/// </summary>
		/// <param name="XPathExpression">XPath-Ausdruck</param>
		/// <returns>String-Array mit den Werten</returns>
		public string[] GetElementValueArrayByXPath(string XPathExpression)
		{
			// Stays null, not an empty array, when the query throws; a query that matches nothing
			// yields a zero-length array instead.
			string[] ElementValues = null;
			try
			{
				XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPathExpression);
				ElementValues = new string[thisList.Count];
				for (int i=0; i<thisList.Count; i++)
				{	
					// InnerXml returns markup, so "<a>x<b/></a>" yields "x<b/>", not just the
					// text.
					ElementValues[i] = "";
					ElementValues[i] = thisList[i].InnerXml;
				}
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex,LogMessageLevel.Error);
			}
			return ElementValues;
		}
		/// <summary>
		/// Liefert den Wert des durch XPath-Ausdruck erhaltenen Elementes
		/// </summary>
		/// <param name="XPathExpression">XPath-Ausdruck</param>
		/// <returns>Wert des Elementes</returns>
		public string GetElementValueByXPath(string XPathExpression)
		{
			string ElementValue = "";
			try
			{
				XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPathExpression);
				// Only the first match in document order is used; further matches are ignored.
				if (thisList.Count>0)
				{	
					ElementValue = thisList[0].InnerXml;
				}
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex);
			}
			return ElementValue;
		}
        /// <summary>
        /// Liefert die Anzahl der Child-Elemente in einem Elemente
        /// </summary>
        /// <param name="XPathExpression">XPath-Ausdruck für des Elements - Auswertung immer des ersten Elements</param>
        /// <param name="ElementName">Name des zu zählenden Elementes</param>
        /// <returns>Anzahl der vorhandenen Elemente</returns>
		public int GetElementChildCountXPath(string XPathExpression,string ElementName )
		{
			int intReturn = 0;
			try
			{
				// Only direct children of the first match are counted, by exact Name, so namespace
				// prefixes must match too. For <R><Login/><Login/></R> and "Login" the result is
				// 2.
				XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPathExpression);
				if (thisList.Count>0)
				{	
					for (int i=0; i<thisList[0].ChildNodes.Count;i++)
					{
                        if (thisList[0].ChildNodes[i].Name == ElementName)
                            intReturn++;
					}
				}
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex);
			}
			return intReturn;
		}
        /// <summary>
        /// Liefert die Anzahl der Elemente
        /// </summary>
        /// <param name="XPathExpression">XPath-Ausdruck für die Elemente</param>
        /// <returns>Anzahl der Elemente</returns>
		public int GetElementCountXPath(string XPathExpression)
		{
			int intReturn = 0;
			try
			{
				XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPathExpression);
				intReturn = thisList.Count;
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex);
			}
			return intReturn;
		}
        /// <summary>
        /// Prüft, ob ein Attribut im XML vorhanden ist
        /// </summary>
        /// <param name="XPathExpression">XPath-Ausdruck</param>
        /// <param name="AttributeName">Name des zu prüfenden Attributes</param>
        /// <returns>true, wenn Attribut gefunden oder false</returns>
        public bool ExistsAttribute(string XPathExpression, string AttributeName)
		{
			bool attributeExists = false;
			try
			{
				// Exceptions here, for example an invalid expression, are swallowed without
				// logging and report false.
				XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPathExpression);
				if (thisList!=null)
				{
					for (int i=0; i<thisList.Count;i++)
					{
						// The break only leaves the inner loop; the outer loop keeps scanning the
						// remaining nodes, but the result stays true.
						for (int a=0; a<thisList[i].Attributes.Count; a++)
						{
							if (thisList[i].Attributes[a].Name == AttributeName)
							{
								attributeExists = true;
								break;
							}
						}
					}
				}
			}
			catch(Exception)
			{
			}
			return attributeExists;
		}
        /// <summary>
        /// Prüft, ob ein Node im XML vorhanden ist
        /// </summary>
        /// <param name="XPathExpression">XPath-Ausdruck</param>
        /// <returns>true, wenn Node gefunden oder false</returns>
        public bool ExistsNode(string XPathExpression)
		{
			bool NodeExists = false;
			try
			{
				XmlNodeList thisList = this.thisXMLDocument.SelectNodes(XPathExpression);
				if (thisList!=null)
				{
					if (thisList.Count>0)
						NodeExists=true;
				}
			}
			catch(Exception)
			{
			}
			return NodeExists;
		}
        /// <summary>
        /// Gibt den Wert eines Attributes zurück, welches als XPath-Ausdruck ermittelbar ist
        /// </summary>
        /// <param name="XPathExpression">XPath-Ausdruck zur Ermittlung des Attributes</param>
        /// <param name="AttributeName">Name des Attributes</param>
        /// <returns>Wert des Attributes oder "", wenn nicht vorhanden</returns>
        public string GetElementAttributeByXPath(string XPathExpression,string AttributeName)
		{
			string AttributeValue = "";
			try
			{
				// ExistsAttribute checks every match, but the value comes from SelectSingleNode,
				// the first match only. If only a later match has the attribute, Attributes[...]
				// is null; the NullReferenceException is logged and "" returned.
				if (this.ExistsAttribute(XPathExpression,AttributeName))
					AttributeValue = this.thisXMLDocument.SelectSingleNode(XPathExpression).Attributes[AttributeName].Value;
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex,LogMessageLevel.Error);
			}
			return AttributeValue;
		}
        /// <summary>
        /// Liefert den Wert eines ersten Attributes eines Elementes zurück
        /// Dieses Element muss nur einmal im XML vorhanden sein
        /// </summary>
        /// <param name="ElementName">Elementname</param>
        /// <param name="AttributeName">Attributname</param>
        /// <returns>Wert des Attributes</returns>
        public string GetFirstElementAttribute(string ElementName, string AttributeName)
		{
			string AttributeValue = "";
			try
			{
				// A missing element or attribute, or a missing file, throws
				// NullReferenceException, which is logged and "" returned.
				AttributeValue = this.thisXMLDocument.SelectSingleNode("//"+ElementName+"[1]").Attributes[AttributeName].Value;
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex,LogMessageLevel.Error);
			}
			return AttributeValue;
		}
        /// <summary>
        /// Liefert die Werte der Elemente als Array zurück
        /// </summary>
        /// <param name="ElementName">Name eines Elementes</param>
        /// <returns>Array mit Werten</returns>
        public string[] GetElementValueArray(string ElementName)
		{
			string[] ElementValues = null;
			try
			{
				XmlNodeList thisList = this.thisXMLDocument.SelectNodes("//"+ElementName);
				ElementValues = new string[thisList.Count];
				for (int i=0; i<thisList.Count; i++)
				{	
					ElementValues[i] = "";
					ElementValues[i] = thisList[i].InnerXml;
				}
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex,LogMessageLevel.Error);
			}
			return ElementValues;
		}
        /// <summary>
        /// Liefert die Werte der Attributen eines Elementes als Array zurück
        /// </summary>
        /// <param name="ElementName">Name eines Elementes</param>
        /// <param name="AttributeName">Name eines Attributes</param>
        /// <returns>Array mit Werten</returns>
        public string[] GetElementAttributeArray(string ElementName, string AttributeName)
		{
			string[] ElementAttributes = null;
			try
			{
				XmlNodeList thisList = this.thisXMLDocument.SelectNodes("//"+ElementName);
				ElementAttributes = new string[thisList.Count];
				for (int i=0; i<thisList.Count; i++)
				{	
					// An element without the attribute gives "" in its slot.
					ElementAttributes[i] = "";
					if (thisList[i].Attributes[AttributeName] != null)
						ElementAttributes[i] = thisList[i].Attributes[AttributeName].Value;
				}
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex);
			}
			return ElementAttributes;
		}
        /// <summary>
        /// Konfigurationsdatei von disk laden
        /// </summary>
        /// <returns>true, wenn die Datei geladen wurde, sonst false</returns>
        public bool ReloadConfig()
		{
			bool bReturn = false;
			try
			{
				// A fresh document per load means a failed Load leaves an empty document, not the
				// previous contents.
				this.thisXMLDocument = new XmlDocument();		
				// Without a resolver, external DTDs and entities are not fetched while loading.
				this.thisXMLDocument.XmlResolver = null;
				this.thisXMLDocument.Load(this._XMLPath);
				bReturn = true;
			}
			catch(System.IO.IOException ioex)
			{
				this.torvanexLogging.LogError(ioex);
			}
			catch(Exception ex)
			{
				this.torvanexLogging.LogError(ex);
			}
			return bReturn;
		}
        /// <summary>
        /// Selektion anhand eines XPath-Ausdruckes
        /// </summary>
        /// <param name="XPathExpression">XPath-Ausdruck für die Selektion</param>
        /// <returns>Nodes entsprechend der Selektion</returns>
        public XmlNodeList GetGenericXPath(string XPathExpression)
		{
			// Not wrapped in try: an invalid expression or an unloaded document throws to the
			// caller.
			return this.thisXMLDocument.SelectNodes(XPathExpression);
		}
		/// <summary>
		/// Eine XML-Datei aus einem String laden
		/// </summary>
		/// <param name="XMLString">XML-String</param>
		public void LoadStringAsXML(string XMLString)
		{
			// The path is cleared, so a later ReloadConfig() without an argument fails and is only
			// logged.
			this._XMLPath = "";
			this.thisXMLDocument = new XmlDocument();
			this.thisXMLDocument.XmlResolver = null;
			// Malformed input throws XmlException to the caller; the previous document is already
			// replaced at this point.
			this.thisXMLDocument.LoadXml(XMLString);
			
		}
		/// <summary>
		/// Prüft die Existenz einer XML-Datei und führt ggf.das Laden aus
		/// </summary>
		/// <param name="PathToXML">Pfad zur XML-Datei</param>
		/// <returns>true, wenn Datei vorhanden ist, sonst false</returns>
		public bool ReloadConfig(string PathToXML)
		{
			bool bFileWasFound = false;
			// Returns true when the file exists even if parsing then fails; the result of the
			// inner reload is discarded.
			if (System.IO.File.Exists(PathToXML))
				bFileWasFound = true;
			if (bFileWasFound)
			{
				this._XMLPath = PathToXML;
				this.ReloadConfig();
			}
			return bFileWasFound;
			
		}
		public bool FileExists;
	}
}
