namespace torvaNex.Library.Configuration
{
	/// <summary>
	/// Zum Durchführen diverser Authentifizierungen (MAPI-Logon, Datenbankverbindung)
	/// Zweckmäßigerweise ist diese Klasse mit den Stringvariablen zu füllen, die zu überprüfen sind.
	/// Das Prüfergebnis steht in 'valid'
	/// </summary>
	public class AuthenticationStrings
	{
        /// <summary>
        /// true, wenn AuthenticationString-Werte aus Konfigurationsdatei in eine Instanz dieser Klasse gefüllt wurden
        /// </summary>
		public bool found;
        /// <summary>
        /// true, wenn mindestens ein Wert aus der Konfigurationsdatei gelesen wurde
        /// </summary>
		public bool valid;
        /// <summary>
        /// Die Klasse wird mit Werten aus Konfigurationsdatei gefüllt. Fehlende Werte erkennt man an "".
        /// <RootTag>
        /// <Login>DOMAIN\user</Login>
        /// <Pwd>Passwort</Pwd>
        /// <Domain>DOMAIN</Domain>
        /// </RootTag>
        /// </summary>
        /// <param name="ConfigFilePath">Pfad zur Konfigurationsdatei</param>
        /// <param name="LogFilePath">Pfad zur Logdatei</param>
        /// <param name="RootTag">Root-Tag für AuthenticationStrings in Konfigurationsdatei</param>
        /// <returns>Instanz mit Werten aus Konfigurationsdatei gefüllt</returns>
        public static AuthenticationStrings ObtainFromConfig(string ConfigFilePath, string LogFilePath, string RootTag)
		{
			// The constructor never returns null, so the null check below is always true. A
			// missing file ends up as found == false.
			GenericXMLConfigReader myConfigReader = new GenericXMLConfigReader(ConfigFilePath,LogFilePath);
			AuthenticationStrings myStringReturn = new AuthenticationStrings();
			if (myConfigReader != null && myConfigReader.ExistsNode("//"+RootTag))
			{
				myStringReturn.found = true;
				// A value is taken only when exactly one such child exists directly under the
				// first root match; zero or duplicates leave "".
				if  (myConfigReader.GetElementChildCountXPath("//"+RootTag+"[1]","Domain") == 1)
				{
						// "//Domain[1]" searches all descendants, but the count check above only
						// guarantees a direct child, so a deeper Domain earlier in document order
						// wins.
						myStringReturn.domain = myConfigReader.GetElementValueByXPath("//"+RootTag+"[1]//Domain[1]");
						// valid means at least one of the three values was read, not that the
						// credentials work.
						myStringReturn.valid = true;
				}
				if  (myConfigReader.GetElementChildCountXPath("//"+RootTag+"[1]","Login") == 1)
				{
						myStringReturn.login = myConfigReader.GetElementValueByXPath("//"+RootTag+"[1]//Login[1]");
						myStringReturn.valid = true;
				}
				if  (myConfigReader.GetElementChildCountXPath("//"+RootTag+"[1]","Pwd") == 1)
				{
						myStringReturn.pwd = myConfigReader.GetElementValueByXPath("//"+RootTag+"[1]//Pwd[1]");
						myStringReturn.valid = true;
				}
			}
			return myStringReturn;
		}	/// <summary>
		/// Domain
		/// </summary>
		public string domain = "";
        /// <summary>
        /// Login
        /// </summary>
		public string login = "";
        /// <summary>
        /// Passwort
        /// </summary>
		public string pwd = "";
	}
}
