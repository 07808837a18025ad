using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace QuameLor.Core.ASN1
{
    /// <summary>
    /// Object identifiers of distinguished-name attributes and their usual short names.
    /// </summary>
    public static class OID
    {
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
        {
            { "2.5.4.3", "CN" },
            { "2.5.4.4", "SN" },
            { "2.5.4.5", "SERIALNUMBER" },
            { "2.5.4.6", "C" },
            { "2.5.4.7", "L" },
            { "2.5.4.8", "S" },
            { "2.5.4.9", "STREET" },
            { "2.5.4.10", "O" },
            { "2.5.4.11", "OU" },
            { "2.5.4.12", "T" },
            { "2.5.4.42", "G" },
            { "2.5.4.43", "I" },
            { "2.5.4.97", "organizationIdentifier" },
            { "1.2.840.113549.1.9.1", "E" },
            { "0.9.2342.19200300.100.1.25", "DC" },
        };

        private static readonly Regex AttributeOid = new Regex(@"(?<=^|[,+]\s*)(?:OID\.)?(\d+(?:\.\d+)+)(?=\s*=)");

        /// <summary>
        /// Replaces the attribute types written as object identifiers ("2.5.4.97=…" or
        /// "OID.2.5.4.97=…") in a distinguished name with their short names; unknown ones stay.
        /// </summary>
        public static string OIDsToAliases(string dn)
        {
            if (string.IsNullOrEmpty(dn))
            {
                return dn;
            }
            return AttributeOid.Replace(dn, m => Aliases.TryGetValue(m.Groups[1].Value, out string alias) ? alias : m.Value);
        }
    }
}
