using System;
using System.Collections.Generic;
using log4net;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace Cyteren.MS.Exchange
{
    public static class Helpers
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Helpers));

        /// <summary>
        /// Takes an array and returns a copy of the array, only with unique entries
        /// </summary>
        /// <param name="sourceArray">array with possible dublicated entries</param>
        /// <returns>array of unique entries</returns>
        public static string[] RemoveDublicates(string[] sourceArray)
        {
            // List.Contains makes this quadratic, which is fine for the small attribute-name lists
            // passed here.
            List<string> destArray = new List<string>();
            for (int i = 0; i < sourceArray.Length; i++) {
                if (destArray.Contains(sourceArray[i]) == false) {
                    destArray.Add(sourceArray[i]);
                }
            }
            return destArray.ToArray();
        }

        /// <summary>
        /// Format number input to formatted CYTEREN uniform number format of "+49123456789"
        /// </summary>
        public static string FormatNumber(string number)
        {
       
            ConfigSettings settings = ConfigSettings.GetInstance();

            //No number given, return
            if (string.IsNullOrEmpty(number)) { 
                // Null and empty input both give an empty string, never null.
                return "";
            }

            string formatedNumber = number;

            //Assume input number as external, because its has more digits then specified as internal length
            if (number.Length > settings.InternalNumberLength)
            {

                //Is there an area code equal to "(0)"?
                formatedNumber = formatedNumber.Replace("(0)", "");
                //Is there an incomplete area code equal to "(0"?
                formatedNumber = formatedNumber.Replace("(0", "");

                //International number: Replace the leading "00" with "+".
                if (formatedNumber.Length >= 2 && formatedNumber.Substring(0, 2) == "00")
                {
                    // Example: "0049 30 1234" becomes "+49 30 1234" and then "+49301234" in the
                    // next step.
                    formatedNumber = "+" + formatedNumber.Substring(2);
                }

                //International number, rest numbers, e.g. "+49 123 123"
                if (formatedNumber.Length >= 1 && formatedNumber.Substring(0, 1) == "+")
                {
                    // Strips every non-digit, including the "+" itself, then puts one "+" back in
                    // front.
                    formatedNumber = "+" + Regex.Replace(formatedNumber, "[^0-9]", string.Empty);
                }
                //National number, e.g. "0123/123-123"
                else if (formatedNumber.Length >= 1 && formatedNumber.Substring(0, 1) == "0")
                {
                    // Drops the national trunk zero and puts CountryCode in front, e.g.
                    // "030/1234-5" with "+49" gives "+493012345".
                    formatedNumber = settings.CountryCode + Regex.Replace(formatedNumber.Substring(1), "[^0-9]", string.Empty);
                }
                //Rest, assume no + and no leading 0, e.g. "234/232-23"
                else
                {
                    string localNumber = formatedNumber;
                    // No trunk prefix, so the local area code is assumed; a leading "0" on
                    // AreaCode is dropped.
                    formatedNumber = settings.CountryCode;

                    if (!string.IsNullOrEmpty(settings.AreaCode))
                    {
                        if (settings.AreaCode.Length >= 1 && settings.AreaCode.Substring(0, 1) == "0")
                        {
                            formatedNumber += settings.AreaCode.Substring(1);
                        }
                        else
                        {
                            formatedNumber += settings.AreaCode;
                        }
                    }
                    formatedNumber += Regex.Replace(localNumber, "[^0-9]", string.Empty);
                }

            }
            
            return formatedNumber;

        }

    }
}
