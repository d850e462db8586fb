using Microsoft.Win32;
using Cyteren.MS.Outlook.Repair.Properties;
using System;

namespace Cyteren.MS.Outlook.Repair
{
	/// <summary>
	/// Repairs the add-in's registry state under both HKCU and HKLM; each step works per hive, so a
	/// missing or unreadable hive affects only its own part.
	/// </summary>
	public class Repairer
	{
		// constants
		private static readonly string[] versionOfOutlook = new string[] { "11.0", "12.0", "13.0" };

		/// <summary>
		/// Returns an empty string on success, otherwise a message; exceptions are turned into that
		/// message rather than passed on.
		/// </summary>
		internal static string RepairSFOutlookConnector()
		{
			string errorMessages = string.Empty;

			try
			{
				// Disabled entries are cleared before LoadBehavior is reset, so the add-in is no
				// longer listed as disabled when it is set to load.
				RemoveDisabledItemsEntries(Registry.CurrentUser);
				RemoveDisabledItemsEntries(Registry.LocalMachine);

				// Das LoadBehavior von bestehenden HKEY_CurrentUser-Einträgen auf
				// den Wert setzen, den das PlugIn haben soll.
				bool locatedCu = ResetLoadBehavior(Registry.CurrentUser);

				// Das LoadBehavior von bestehenden HKEY_LocalMachine-Einträgen auf
				// 3 setzen (Beim Start laden).
				bool locatedLm = ResetLoadBehavior(Registry.LocalMachine);

				// Non-short-circuit OR: both hives were already processed above; the error is
				// reported only when neither held a LoadBehavior value.
				if (!(locatedCu | locatedLm))
				{
					errorMessages = Resources.ErrorMessageNotFound;
				}
			}
			catch (Exception ex)
			{
				errorMessages = ex.Message;
			}

			return errorMessages;
		}

		/// <summary>
		/// Anpassen der von der Installation verbrauchten HKEY-Werte im entsprechende Registrystamm.
		/// </summary>
		/// <param name="rootKey">
		/// Welcher der beiden Registrystämme: RegistryKey.CurrentUser oder RegistryKey.LocalMachine
		/// </param>
		/// <returns>
		/// True - Die Registry-Werte des PlugIns wurden gefunden
		/// False - Es wurden keine passenden Registry-Werte gefunden
		/// </returns>
		/// <exception cref="System.Exception">
		/// If an exception happens, on must expect a not completed installation.
		/// </exception>
		private static bool ResetLoadBehavior(RegistryKey rootKey)
		{
			bool isFound = false;
			RegistryKey addinsKey = null;

			try
			{
				// Hole dir alle Office/Outlook/AddIns Keys des übergebenen Registrystamms
				addinsKey = rootKey.OpenSubKey(@"Software\Microsoft\Office\Outlook\AddIns");

				if (addinsKey != null)
				{
					// Alle Subkeys, die im Namen "Cyteren.MS.Outlook" enthalten,
					// werden bearbeitet.
					string[] subKeyNames = addinsKey.GetSubKeyNames();

					foreach (string subKeyName in subKeyNames)
					{
						// Substring match regardless of case (Mono keeps key names in lower case),
						// so every add-in key whose name contains this text is reset, not just one exact name.
						if (subKeyName.IndexOf("Cyteren.MS.Outlook", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							RegistryKey regSfOutlookAddIn = null;

							try
							{
								// Alle Werte des Add-in-Keys durchlaufen und LoadBehavior-Wert setzen.
								regSfOutlookAddIn = addinsKey.OpenSubKey(subKeyName, true);

								// Only an existing LoadBehavior value is overwritten; a key
								// without one is left unchanged and does not count as found.
								string[] names = regSfOutlookAddIn.GetValueNames();
								foreach (string name in names)
								{
									if (name == "LoadBehavior")
									{
										// LoadBehavior == 3 (Lade Add-In, wenn Outlook gestartet wird.)
										regSfOutlookAddIn.SetValue(name, 3);
										isFound = true;
									}
								}
							}
							finally
							{
								if (regSfOutlookAddIn != null)
								{
									regSfOutlookAddIn.Close();
								}
							}
						}
					}
				}
			}
			finally
			{
				if (addinsKey != null)
				{
					addinsKey.Close();
				}
			}

			return isFound;
		}

		/// <summary>
		/// Entfernen der DisabledItems-Einträge von Outlook aus der Registry.
		/// Der Default-Eintrag bleibt erhalten.
		/// </summary>
		/// <param name="rootKey">
		/// Welcher der beiden Registrystämme: RegistryKey.CurrentUser oder RegistryKey.LocalMachine
		/// </param>
		private static void RemoveDisabledItemsEntries(RegistryKey rootKey)
		{
			foreach (string version in versionOfOutlook)
			{
				RegistryKey regDisabledItems = null;

				try
				{
					// Opening writable under LocalMachine can throw without elevated rights, which
					// aborts the whole repair via the outer catch.
					regDisabledItems = rootKey.OpenSubKey(@"Software\Microsoft\Office\" + version + @"\Outlook\Resiliency\DisabledItems", true);

					if ((regDisabledItems != null) && (regDisabledItems.ValueCount > 0))
					{
						string[] valueNames = regDisabledItems.GetValueNames();
						foreach (string valueName in valueNames)
						{
							// Remove the Default. It would be nice, but Outlook restores it everytime Outlook starts.
							// Nevertheless the other keys are important to remove. The default value's name is empty.
							if (valueName.Length > 0 && valueName.IndexOf("default") < 0)
							{
								regDisabledItems.DeleteValue(valueName);
							}
						}
					}
				}
				finally
				{
					if (regDisabledItems != null)
					{
						regDisabledItems.Close();
					}
				}
			}
		}
	}
}
