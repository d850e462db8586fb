/*
 * Extracts fax numbers embedded in a text file as digit runs wrapped in double at-signs, and can
 * send one fax per number through a UciNetServer. ParseTxt reads the whole file and collects every
 * regex match, GetNumbers strips the two-character markers from each match, and SendMassFax passes
 * each resulting number to SendFax and logs the outcome. FilePath must be set before GetNumbers is
 * called. The parameterless constructor leaves no server set, which suits callers that only parse
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using log4net;

namespace Cyteren.WinClient.Client
{
    internal class MassFax
    {
        public static ILog log = LogManager.GetLogger(typeof (MassFax));
        private const string pattern = @"\@\@\d+\@\@";

        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        private string _filePath;
        private UciNetServer _uciServer;

        public MassFax(UciNetServer uciServer)
        {
            _uciServer = uciServer;
        }

        public MassFax()
        {
            
        }

        /// <summary>
        /// Returns every full match in file order, duplicates included. A missing file or a file
        /// with no match yields an empty list rather than null, so callers can loop without checks.
        /// </summary>
        private List<string> ParseTxt(string filePath, string regEx)
        {
            log.Debug(string.Format("Parsing textfile for numbers"));
            if (File.Exists(filePath))
            {
                var reader = new StreamReader(filePath);
                string readString = reader.ReadToEnd();
                reader.Close();

                var check = new Regex(regEx, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                Match matched = check.Match(readString);

                List<string> hits_list = new List<string>();
                // Each NextMatch continues after the previous match, so the matches never overlap.
                while (matched.Success)
                {
                    hits_list.Add(matched.Groups[0].Value);
                    matched = matched.NextMatch();
                }
                if (hits_list.Count < 1)
                {
                    log.Debug(string.Format("No numbers found in file"));
                }
                return hits_list;
            }
            else
            {
                log.Debug(string.Format("ERROR: the file {0} does not exist, cant parse any numbers!", filePath));
                return new List<string>();
            }
        }

        public List<string> GetNumbers()
        {
            List<string> rawNumbers = ParseTxt(_filePath, pattern);
            List<string> faxNumbers = new List<string>();
            foreach (string item in rawNumbers)
            {
                string faxNumber = item.Substring(2, (item.Length - 4));
                log.Debug(string.Format("Number found: {0}" ,faxNumber));
                faxNumbers.Add(faxNumber);
            }
            return faxNumbers;
        }

        /// <summary>
        /// One failing number does not stop the loop: exceptions from SendFax are logged and the
        /// next number is tried.
        /// </summary>
        public void SendMassFax()
        {
            log.Debug(string.Format("Sending faxes"));
            string faxId = null;
            List<string> faxNumbers;
            faxNumbers = GetNumbers();
            foreach (string number in faxNumbers)
            {
                log.Debug(string.Format("Sending Fax to: {0}", number));
                // Reset on every pass so an id left over from an earlier number is not logged as
                // success for this one.
                faxId = null;
                try
                {
                    faxId = _uciServer.SendFax(number, null, null, "");
                }
                catch (Exception err)
                {
                    log.Error("ERROR (Sending Fax failed!!): ", err);
                    
                }
                if (!string.IsNullOrEmpty(faxId))
                {
                    log.Debug(string.Format("Send fax succeed"));
                } else
                {
                    log.Debug(string.Format("Send Fax failed"));
                }
            
            }

            
        }
    }
}
