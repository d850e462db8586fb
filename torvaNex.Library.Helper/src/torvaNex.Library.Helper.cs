/*
 * Helper code for a loader tool. It turns dotted day.month.year timestamps into year-first
 * strings, builds paths under the executable's folder and creates working subfolders when they are
 * missing. It also writes a start banner to a log file, reads loose boolean text and recolors a
 * bitmap's background. Each path method starts from GetApplicationPath, and each folder getter
 * falls back to C:\ when its folder still doesn't exist after creation. Nested WinForms controls
 * and a struct carry property-editing and attribute data.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace torvaNex.Library.Helper
{
	public class Helper
	{
		/// <summary>
		/// Example: "15.09.2004 12:30:45" gives "2004/09/15T12:30:45". Only the time part is inside
		/// the try, so a date with fewer than three dotted parts or a non-numeric year throws to
		/// the caller.
		/// </summary>
		public static string DateTimeParse(string zeit)
		{
			//15.09.2004 00:00:00
			string ret = "";
			string[] dateParts;
			string[] dateAndTime = zeit.Split(new char[]{' '});
			dateParts = dateAndTime[0].Split(new char[]{'.'});
			// For years from 3000 upward the date part stays empty, so the result is only the
			// time, such as "T00:00:00".
			if(int.Parse(dateParts[2]) >= 3000 )
			{
				ret = "";
			}
			else
			{
				// Early years are clamped, so "01.01.1850" gives "1900/01/01".
				if(int.Parse(dateParts[2]) < 1900)
				{
					dateParts[2] = "1900";
				}
				ret = dateParts[2] + "/" + dateParts[1] + "/" + dateParts[0];
			}
			try
			{
				if(dateAndTime.Length > 1)
				{
					// Only the first eight characters (hh:mm:ss) are kept, so "12:30:45.123" gives
					// "12:30:45". A shorter time such as "9:05:00" falls back to midnight.
					if(dateAndTime[1].Length >= 8)
					{
						ret += "T" + dateAndTime[1].Substring( 0,8);
					}
					else
					{
						ret += "T00:00:00";
					}
				}
				else
				{
					ret += "T00:00:00";
				}
			}
			catch
			{
				ret += "T00:00:00";
			}

			return ret;
		}

		public static string GetDefaultConfigFileName()
		{
			return "config.xml";
		}

		public static string GetApplicationPath()
		{
			return Path.GetDirectoryName( Application.ExecutablePath );
		}

		public string GetMyFilesPath()
		{
			return Environment.GetFolderPath( Environment.SpecialFolder.Personal );
		}

		public string GetDefaultConfigFilePath()
		{
			// Joined with a backslash, giving "<exe folder>\config.xml".
			return Helper.GetApplicationPath() + "\\" + Helper.GetDefaultConfigFileName();
		}

		public string GetEntityLoaderPath()
		{
			return "";
		}


		public string GetDefaultLogFilePath()
		{
			string logpath = Helper.GetApplicationPath() + "\\log";
			string logfile = "";

			DirectoryInfo logapp = new DirectoryInfo( logpath);
			if ( ! logapp.Exists)
			{
				Console.WriteLine( "Directory '" + logapp.FullName + "' existiert nicht und wird angelegt");
				logapp.Create();
			}

			// A fresh DirectoryInfo is used because the first one caches Exists from before
			// Create, so rechecking it would not show whether creation worked.
			logapp = new DirectoryInfo( logpath);
			if ( ! logapp.Exists)
			{
				Console.WriteLine( "Anlegen von Directory '" + logapp.FullName + "' fehlgeschlagen");
				logpath = "C:\\";
			}

			DateTime dt = DateTime.Now;
			// Day and month are not padded, so 5 March 2024 gives
			// "torvaNex_entity_loader_5_3_2024.log"; one file per day, appended to by every run.
			string LoggingFileName = "torvaNex_entity_loader_" +  dt.Day + "_" + dt.Month + "_" + dt.Year + ".log";
			logfile = logpath + "\\" + LoggingFileName;
			return logfile;
		}


		public static string GetDefaultStoredProcName()
		{
			return "StoredProc";
		}

		public static string GetDefaultSSISName()
		{
			return "SSIS";
		}

		/// <summary>
		/// Uses the same create-then-recheck steps as GetDefaultLogFilePath for the StoredProc
		/// subfolder, and returns the folder itself, not a file inside it.
		/// </summary>
		public string GetDefaultStoredProcPath()
		{
			string logpath = Helper.GetApplicationPath() + "\\" + Helper.GetDefaultStoredProcName();

			DirectoryInfo logapp = new DirectoryInfo( logpath);
			if ( ! logapp.Exists)
			{
				Console.WriteLine( "Directory '" + logapp.FullName + "' existiert nicht und wird angelegt");
				logapp.Create();
			}

			logapp = new DirectoryInfo( logpath);
			if ( ! logapp.Exists)
			{
				Console.WriteLine( "Anlegen von Directory '" + logapp.FullName + "' fehlgeschlagen");
				logpath = "C:\\";
			}
			return logpath ;
		}

		/// <summary>
		/// Same steps as above, for the SSIS subfolder.
		/// </summary>
		public string GetDefaultSSISPath()
		{
			string logpath = Helper.GetApplicationPath() + "\\" + Helper.GetDefaultSSISName();

			DirectoryInfo logapp = new DirectoryInfo( logpath);
			if ( ! logapp.Exists)
			{
				Console.WriteLine( "Directory '" + logapp.FullName + "' existiert nicht und wird angelegt");
				logapp.Create();
			}

			logapp = new DirectoryInfo( logpath);
			if ( ! logapp.Exists)
			{
				Console.WriteLine( "Anlegen von Directory '" + logapp.FullName + "' fehlgeschlagen");
				logpath = "C:\\";
			}
			return logpath ;
		}

		/// <summary>
		/// Same steps as above, for the Flatfiles subfolder.
		/// </summary>
		public string GetDefaultFlatfilePath()
		{
			string logpath = Helper.GetApplicationPath() + "\\Flatfiles";

			DirectoryInfo logapp = new DirectoryInfo( logpath);
			if ( ! logapp.Exists)
			{
				Console.WriteLine( "Directory '" + logapp.FullName + "' existiert nicht und wird angelegt");
				logapp.Create();
			}

			logapp = new DirectoryInfo( logpath);
			if ( ! logapp.Exists)
			{
				Console.WriteLine( "Anlegen von Directory '" + logapp.FullName + "' fehlgeschlagen");
				logpath = "C:\\";
			}
			return logpath;
		}

		/// <summary>
		/// Returns false for an empty path, a missing directory or an empty file name. A missing or
		/// non-log extension only prints a warning. The banner is appended, creating the file if
		/// needed, and the result says whether the file exists afterwards.
		/// </summary>
		public bool InitializeLogFile(string LogFilePath)
		{
			if ( LogFilePath.Length == 0)
			{
				Console.WriteLine("Der angegebene LogFile Name '" + LogFilePath + "' ist ungültig!");
				return false;
			}

			FileInfo logfile = new FileInfo(LogFilePath);

			DirectoryInfo logdir = new DirectoryInfo(logfile.DirectoryName);
			if ( ! logdir.Exists)
			{
				Console.WriteLine("Das übergebene Verzeichnis '" + logfile.DirectoryName + "' existiert nicht!");
				return false;
			}

			// Pruefe Dateiname und Endung
			if ( logfile.Name.Length == 0)
			{
				Console.WriteLine("Der Dateiname '" + logfile.Name + "' ist ungültig!");
				return false;
			}
			else
			{
				if ( logfile.Extension.Length == 0)
				{
					Console.WriteLine("WARNUNG: Der Dateiname '" + logfile.Name + "' hat keine Endung und wird daher in der Logfile Liste nicht richtig angezeigt werden!");
				}
				else
				{
					// This is a substring test, so both ".log" and ".logx" pass without a warning.
					if ( logfile.Extension.IndexOf(".log") < 0)
					{
						Console.WriteLine("WARNUNG: Der Dateiname '" + logfile.Name + "' hat die Endung '" + logfile.Extension + "' und wird daher in der Logfile Liste nicht richtig angezeigt werden!");
					}
				}
			}

			// Loging File schreiben...
			DateTime rundownstart = DateTime.Now;
			StreamWriter sw = logfile.AppendText();
			sw.WriteLine("################################################");
			sw.WriteLine("#  !ACHTUNG! Hier wird noch die alte Funktion verwendet ...");
			sw.WriteLine("#  Custom Entity Loader gestartet um " + rundownstart);
			sw.WriteLine("#");
			sw.WriteLine("################################################");
			sw.Close();
			sw.Dispose();
			sw = null;

			// The FileInfo is rebuilt so that Exists reflects the file after the append rather
			// than the state cached before it.
			logfile = new FileInfo(LogFilePath);
			if ( logfile.Exists )
			{
				return true;
			}
			else
			{
				Console.WriteLine("Konnte Logfile '" + logfile.FullName + "' nicht erstellen");
				return false;
			}
		}

		/// <summary>
		/// The match ignores case and looks for substrings, so "Yes please" and "TRUE" give true,
		/// and "1" gives true through the integer check. "0", "abc" and null all give false,
		/// because any exception thrown along the way is swallowed.
		/// </summary>
		public static bool ConvertToBoolean(string text)
		{
			bool value = false;
			try
			{
				if(text.ToLower().IndexOf("true") > -1) value = true;
				else if(text.ToLower().IndexOf("yes") > -1) value = true;
				else if(Convert.ToInt32(text) == 1) value = true;
			}
			catch(Exception)
			{
			}
			return value;
		}


		/// <summary>
		/// The top-left pixel sets the background color. Every pixel exactly equal to it is
		/// replaced by myColor in the passed bitmap, and that same instance is returned. A bitmap
		/// with no pixels throws at GetPixel(0,0).
		/// </summary>
		public static Bitmap RemoveBitmapBackground(Bitmap myBitmap, Color myColor)
		{
			Color remove = myBitmap.GetPixel(0,0);
			for(int x = 0; x < myBitmap.Width;x++)
				for(int y = 0; y < myBitmap.Height;y++)
					if(myBitmap.GetPixel(x,y) == remove) myBitmap.SetPixel(x,y,myColor);
			return myBitmap;
		}

		#region Helper Classes
		/// <summary>
		/// Index and TabPageIndex start at -1 until the code that builds the form assigns them.
		/// Changed starts false.
		/// </summary>
		public class PropertyTextBox:TextBox
		{
			public bool Changed = false;
			public int Index  = -1;
			public int TabPageIndex = -1;
		}
		public class PropertyButton:Button
		{
			public int Index = -1;
			public int TabPageIndex = -1;
		}

		public struct CRMAttribute
		{
			public enum DataTyps
			{
				StringProperty = 0,
				DateTimeProperty = 1,
				BitProperty = 2,
				MoneyProperty = 3,
				FloatProperty = 4,
				NumberProperty = 5,
				DeleteField = 6,
				PicklistPopertyName = 7,
				PicklistPopertyId = 8,
				LookupId = 9,
				LookupName = 10,
				CustomerId = 11,
				CustomerName = 12
			};
			public string Value;
			/// <summary>
			/// This is a plain int rather than DataTyps, so enum values have to be cast when they
			/// are stored or compared, for example 9 for LookupId.
			/// </summary>
			public int DataTyp;
			public string EntityName;
			public string AttributeName;
			public string LookupObjectTypeName;
		}
		#endregion

	}
}
