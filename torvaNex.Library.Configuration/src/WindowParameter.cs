using System;
using torvaNex.Library.Logger;
namespace torvaNex.Library.Configuration
{
    /// <summary>
    /// Klasse für Fensterparameter (Größe und Splitterposition)
    /// </summary>
    public class WindowParameter
    {
        /// <summary>
        /// Wert der Fensterhöhe
        /// </summary>
        public int FormHeight = -1;
        /// <summary>
        /// Wert der Fensterbreite
        /// </summary>
        public int FormWidth = -1;
        /// <summary>
        /// Wert der Position des Splitters
        /// </summary>
        public int SplitterDistance = -1;

        private string ConfigFilePath = "";
        private string LogFilePath = "";
        private string RootTag= "unknown";
        private GenericXMLConfigReader myConfigReader;
        private GenericXMLConfigWriter myConfigWriter;

        /// <summary>
        /// Lese die Parameter für Fenster aus einer Konfigurationsdatei
        /// </summary>
        /// <param name="ConfigFilePath">Pfad zur Konfigurationsdatei</param>
        /// <param name="LogFilePath">Pfad zur Logdatei</param>
        /// <param name="RootTag">Root-Element in der Konfigurationsdatei</param>
        /// <returns>Instanz mit den gelesenen Parametern</returns>
		public static WindowParameter ObtainFromConfig(string ConfigFilePath, string LogFilePath, string RootTag)
		{
			// A missing file is not an error here: the instance keeps -1 for every value but still
			// records both paths for Save.
			GenericXMLConfigReader myConfigReader = new GenericXMLConfigReader(ConfigFilePath,LogFilePath);
			WindowParameter myWindowParameter = new WindowParameter();
            myWindowParameter.ConfigFilePath = ConfigFilePath;
            myWindowParameter.LogFilePath = LogFilePath;
			if (myConfigReader != null)
            {
                // RootTag is stored even when the node is absent, so Save can create it later.
                myWindowParameter.RootTag = RootTag;
                myWindowParameter.myConfigReader = myConfigReader;
                if (myConfigReader.ExistsNode("//" + RootTag))
				{
					if  (myConfigReader.GetElementChildCountXPath("//"+RootTag+"[1]","FormHeight") == 1)
					{
						string StringRead = myConfigReader.GetElementValueByXPath("//"+RootTag+"[1]//FormHeight[1]");
						try
						{
							// Convert.ToInt16 limits values to -32768..32767; larger or
							// non-numeric text is dropped silently and the -1 default stays.
							myWindowParameter.FormHeight = System.Convert.ToInt16(StringRead);
						}
						catch{}
					}
					if  (myConfigReader.GetElementChildCountXPath("//"+RootTag+"[1]","FormWidth") == 1)
					{
						string StringRead = myConfigReader.GetElementValueByXPath("//"+RootTag+"[1]//FormWidth[1]");
                        try
						{
							myWindowParameter.FormWidth = System.Convert.ToInt16(StringRead);
						}
						catch{}
					}
					if  (myConfigReader.GetElementChildCountXPath("//"+RootTag+"[1]","SplitterDistance") == 1)
					{
						string StringRead = myConfigReader.GetElementValueByXPath("//"+RootTag+"[1]//SplitterDistance[1]");
						try
						{
							myWindowParameter.SplitterDistance = System.Convert.ToInt16(StringRead);
						}
						catch{}
					}
				}
			}
			return myWindowParameter;
		}
        /// <summary>
        /// Speichern der Parameter in Konfigurationsdatei
        /// </summary>
        /// <returns>true bei Erfolg, sonst false</returns>
        public bool Save()
        {
            // The writer creates the file with the default root element if it is missing, so Save
            // works on a fresh path.
            myConfigWriter = new GenericXMLConfigWriter(ConfigFilePath, LogFilePath);
            bool bReturn = false;
            try
            {
                // DeleteAllElements and InsertNewParentElement both act on the document in memory.
                // The delete is written to disk only by the Save inside InsertNewParentElement.
                if (myConfigWriter != null && RootTag.Length>0)
                {
                    //Lösche bisherige Inhalte in Parent-Tag
                    myConfigWriter.DeleteAllElements(RootTag);
                    //füge Parent-Tag hinzu
                    myConfigWriter.InsertNewParentElement(RootTag, " ");
                    //Prüfe auf Vorhandensein Root-Tag (sicherlich vorhanden, aber egal)
                    string XPath = "//" + RootTag + "[1]";
                    // InsertElementAfter appends as children, so the order on disk is FormHeight,
                    // FormWidth, SplitterDistance, after the " " whitespace text.
                    if (myConfigWriter.ExistsNode(XPath))
                    {
                        //füge Werte für die Parameter hinzu
                        myConfigWriter.InsertElementAfter(XPath, "FormHeight", this.FormHeight.ToString());
                        myConfigWriter.InsertElementAfter(XPath, "FormWidth", this.FormWidth.ToString());
                        myConfigWriter.InsertElementAfter(XPath, "SplitterDistance", this.SplitterDistance.ToString());
                        bReturn = true;
                    }
                }
            }
            catch{}
            return bReturn;
        }
    }
}
