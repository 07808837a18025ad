/*
 * Reads the certificate alias from a string array, scanning from a start index for entries that
 * begin with ALIAS=.
 */
using System;
using QuameLor.Core.Logging;
using QuameLor.Core.ClassExtensions;

namespace QuameLor.Core.eToken
{
    public class LoginExData
    {
        public LoginExData(string[] strData, int startingIndex)
        {
            if (strData == null || startingIndex < 0) return;

            for (int index = startingIndex ; index < strData.Length ; index++)
            {
                // The last match wins; with none, CertAlias stays null. Replace removes every
                // occurrence of ALIAS=, not only the prefix.
                if (strData[index].StartsWith("ALIAS="))
                {
                    CertAlias = strData[index].Replace("ALIAS=", string.Empty);
                }
            }
        }
        public string CertAlias { get; private set; }
   }
}
