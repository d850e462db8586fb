using System;

namespace torvaNex.MSCRM.CTI
{
    /// <summary>
    /// Zustand eines Anrufs, wie ihn die Telefonquellen (TAPI oder Cyteren) melden
    /// </summary>
    enum torvanexCallState
    {
        Undefined,
        Incoming,
        Outgoing,
        InProgress,
        Disconnected
    }

    /// <summary>
    /// Anrufereignis einer Telefonquelle: Zustand und Rufnummer
    /// </summary>
    delegate void CallDelegate(torvanexCallState CallInfo, string CallNumber);

    /// <summary>
    /// Wählauftrag des lokalen Servers
    /// </summary>
    delegate void PlaceCall(string CallNumber);

    /// <summary>
    /// Der lokale Server wurde beendet
    /// </summary>
    delegate void ServerStoped();

    delegate void hideForm();

    /// <summary>
    /// Aktivität für den Datensatz an Position CallerIndex erstellen bzw. aktualisieren
    /// </summary>
    public delegate void CreateTelephoneActivityMulti(int CallerIndex);
    public delegate void UpdateTelephoneActivityMulti(int CallerIndex);

    /// <summary>
    /// Ein im CRM gefundener Datensatz zu einer Rufnummer
    /// </summary>
    class torvaNexCrmRecord
    {
        public Guid CallerCrmGuid;
        public string CallerCrmName;
        /// <summary>
        /// Entitätsname im CRM, z.B. "account", "contact"
        /// </summary>
        public string CallerCrmObjectTypeName;
        public string AdditionalInfos;
    }

    /// <summary>
    /// Der aktuelle Anruf. CallsCrmGuid ist Guid.Empty, solange keine Aktivität erstellt wurde.
    /// </summary>
    class torvaNexCtiCall
    {
        public torvanexCallState ActualCallState;
        public bool Incoming;
        public bool Missed;
        public string TelephoneNumber;
        public Guid CallsCrmGuid;
        public DateTime CallStartTime;
        public torvaNexCrmRecord[] CallingCrmRecord;
    }
}
