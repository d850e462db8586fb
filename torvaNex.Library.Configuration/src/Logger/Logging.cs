using System;
using System.IO;
namespace torvaNex.Library.Logger
{
	/// <summary>
	/// Gewichtung einer Logmeldung
	/// </summary>
	public enum LogMessageLevel
	{
		Error,
		Warning,
		Info
	}
	/// <summary>
	/// Schreibt Meldungen zeitgestempelt, eine Zeile pro Aufruf, an die Logdatei an
	/// </summary>
	public class Logging
	{
		private string _LogFilePath;
		/// <summary>
		/// Logging in die angegebene Datei
		/// </summary>
		/// <param name="LogFilePath">Pfad zur Logdatei</param>
		public Logging(string LogFilePath)
		{
			this._LogFilePath = LogFilePath;
		}
		public void LogError(Exception ex)
		{
			LogError(ex, LogMessageLevel.Error);
		}
		public void LogError(Exception ex, LogMessageLevel level)
		{
			LogError(ex.GetType().Name + ": " + ex.Message, level);
		}
		public void LogError(string message, LogMessageLevel level)
		{
			try
			{
				lock (typeof(Logging))
					File.AppendAllText(this._LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + message.Replace(Environment.NewLine, " ") + Environment.NewLine);
			}
			catch (Exception)
			{
				// Ein nicht schreibbares Log darf die Anwendung nicht stoppen
			}
		}
	}
}
