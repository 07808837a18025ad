/*
 * Reads names, qualified-certificate markers, the key provider and the validity period from
 * X509Certificate2 objects. Subject and issuer attributes are taken by scanning the
 * distinguished-name strings by hand, and quoted values may contain commas. The
 * qualified-certificate checks find the extension with OID 1.3.6.1.5.5.7.1.3 through
 * FindQCStatements, parse its raw bytes with ASN1Parser and search for fixed OIDs; IsQcSign,
 * IsQcSeal and IsPublic are built on GetQCType. Parse errors and key access errors are logged and
 * turned into a neutral result instead of being thrown.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using QuameLor.Core.ASN1.Model;
using QuameLor.Core.Logging;

namespace QuameLor.Core.ClassExtensions
{
    public static class X509Certificate2Extension
    {
        /// <summary>
        /// Uses the framework's simple-name lookup on the subject, or on the issuer when forIssuer
        /// is true, instead of the string scan below.
        /// </summary>
        public static string GetCN(this X509Certificate2 cert, bool forIssuer = false)
        {
            return cert.GetNameInfo(X509NameType.SimpleName, forIssuer);
        }

        public static string GetSubjectAttr(this X509Certificate2 cert, string attr)
        {
            if (attr == null) return null;
            var result = new StringBuilder();

            // The search ignores case and takes the first place where attr is followed by '='. No
            // match gives an empty string; only a null attr gives null.
            var index = cert.Subject.ToLower().IndexOf($"{attr.ToLower()}=");
            if (index >= 0)
            {
                var withQuotes = false;
                index += attr.Length + 1;
                // A value that opens with a quote is read without its quotes. For example, for
                // attr O in CN=Test, O="Org, Ltd", C=XX the result is Org, Ltd, while for CN it is
                // Test, ended by the first comma.
                if (cert.Subject[index] == '"')
                {
                    withQuotes = true;
                    index++;
                }

                while (index < cert.Subject.Length &&
                       (withQuotes && cert.Subject[index] != '"' || cert.Subject[index] != ','))
                {
                    // Reading ends at the closing quote for a quoted value, at the next comma for
                    // an unquoted one, or at the end of the string.
                    if (cert.Subject[index] == '"' && withQuotes || cert.Subject[index] == ',' && !withQuotes)
                    {
                        break;
                    }

                    result.Append(cert.Subject[index]);
                    index++;
                }
            }

            return result.ToString();
        }

        public static string GetSubjectCommonName(this X509Certificate2 cert)
        {
            var cn = cert.GetSubjectAttr("CN");
            if (string.IsNullOrEmpty(cn)) cn = cert.GetSubjectAttr("cn");
            return cn;
        }

        public static string GetSubjectOrganization(this X509Certificate2 cert)
        {
            var o = cert.GetSubjectAttr("O");
            if (string.IsNullOrEmpty(o)) o = cert.GetSubjectAttr("o");
            return o;
        }

        public static string GetSubjectOrganizationUnit(this X509Certificate2 cert)
        {
            var ou = cert.GetSubjectAttr("OU");
            if (string.IsNullOrEmpty(ou)) ou = cert.GetSubjectAttr("ou");
            return ou;
        }

        /// <summary>
        /// Works like GetSubjectAttr, with the same rules and results, but reads cert.Issuer
        /// instead of cert.Subject.
        /// </summary>
        public static string GetIssuerAttr(this X509Certificate2 cert, string attr)
        {
            if (attr == null) return null;
            var result = new StringBuilder();

            var index = cert.Issuer.ToLower().IndexOf($"{attr.ToLower()}=");
            if (index >= 0)
            {
                var withQuotes = false;
                index += attr.Length + 1;
                if (cert.Issuer[index] == '"')
                {
                    withQuotes = true;
                    index++;
                }

                while (index < cert.Issuer.Length)
                {
                    if (cert.Issuer[index] == '"' && withQuotes || cert.Issuer[index] == ',' && !withQuotes)
                    {
                        break;
                    }

                    result.Append(cert.Issuer[index]);
                    index++;
                }
            }

            return result.ToString();
        }

        public static string GetIssuerCommonName(this X509Certificate2 cert)
        {
            var cn = cert.GetIssuerAttr("CN");
            if (string.IsNullOrEmpty(cn)) cn = cert.GetIssuerAttr("cn");
            return cn;
        }

        public static string GetIssuerOrganization(this X509Certificate2 cert)
        {
            var o = cert.GetIssuerAttr("O");
            if (string.IsNullOrEmpty(o)) o = cert.GetIssuerAttr("o");
            return o;
        }

        public static string GetIssuerOrganizationUnit(this X509Certificate2 cert)
        {
            var ou = cert.GetIssuerAttr("OU");
            if (string.IsNullOrEmpty(ou)) ou = cert.GetIssuerAttr("ou");
            return ou;
        }

        /// <summary>
        /// Returns the extension enumerator left positioned on the extension with OID
        /// 1.3.6.1.5.5.7.1.3, so callers read that extension through Current. It returns null when
        /// the certificate, its extensions or a match is missing.
        /// </summary>
        public static X509ExtensionEnumerator FindQCStatements(this X509Certificate2 cert)
        {
            var enumerator = cert?.Extensions?.GetEnumerator();
            if (enumerator != null)
                while (enumerator.MoveNext())
                    if ("1.3.6.1.5.5.7.1.3".Equals(enumerator.Current?.Oid?.Value))
                        return enumerator;
            return null;
        }

        /// <summary>
        /// Returns null when FindQCStatements finds nothing, and ESIGN, ESEAL or WEB when a known
        /// type OID is found. Anything else gives Unknown, including null raw data and parse
        /// errors, which are logged.
        /// </summary>
        public static QualifiedCertificateType? GetQCType(this X509Certificate2 cert)
        {
            var enumerator = cert.FindQCStatements();
            if (enumerator == null)
                return null;
            try
            {
                var rawData = enumerator.Current?.RawData;
                if (rawData != null)
                {
                    var obj = ASN1Parser.GetObject(ref rawData);
                    // Finds the object with OID 0.4.0.1862.1.6 and takes the object after it. Its
                    // OID is compared only if that object is an object identifier; for example,
                    // 0.4.0.1862.1.6.2 gives ESEAL.
                    if (obj?.FindInnerObjectByOID("0.4.0.1862.1.6", false)?.GetNextInnerObject() is
                        ASN1ObjectIdentifier oid)
                    {
                        if ("0.4.0.1862.1.6.1".Equals(oid.OIDStr)) return QualifiedCertificateType.ESIGN;
                        if ("0.4.0.1862.1.6.2".Equals(oid.OIDStr)) return QualifiedCertificateType.ESEAL;
                        if ("0.4.0.1862.1.6.3".Equals(oid.OIDStr)) return QualifiedCertificateType.WEB;
                    }
                }
                else
                {
                    Logger.Log("The enumerator.Current's raw data is null");
                }
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to parse QCStatements from {cert.GetNameInfo(X509NameType.SimpleName, false)}: {e}");
            }

            return QualifiedCertificateType.Unknown;
        }

        /// <summary>
        /// True only when the parsed extension contains an object with OID 0.4.0.1862.1.1. A
        /// missing extension, null raw data or a parse exception all give false.
        /// </summary>
        public static bool IsQualified(this X509Certificate2 cert)
        {
            var enumerator = cert.FindQCStatements();
            if (enumerator != null)
                try
                {
                    var rawData = enumerator.Current?.RawData;
                    if (rawData != null)
                    {
                        return ASN1Parser.GetObject(ref rawData).FindInnerObjectByOID("0.4.0.1862.1.1", true) != null;
                    }
                    else
                    {
                        Logger.Log("The enumerator.Current's raw data is null");
                    }
                }
                catch (Exception e)
                {
                    Logger.Log($"Failed to parse QCStatements from {cert.GetNameInfo(X509NameType.SimpleName, false)}: {e}");
                }

            return false;
        }

        public static bool IsQcSign(this X509Certificate2 cert)
        {
            var qcType = cert.GetQCType();
            return qcType == QualifiedCertificateType.ESIGN;
        }

        public static bool IsQcSeal(this X509Certificate2 cert)
        {
            var qcType = cert.GetQCType();
            return qcType == QualifiedCertificateType.ESEAL;
        }

        /// <summary>
        /// True for every certificate that is neither ESIGN nor ESEAL, so WEB certificates, Unknown
        /// ones and those without the extension all count as public.
        /// </summary>
        public static bool IsPublic(this X509Certificate2 cert)
        {
            return !cert.IsQcSign() && !cert.IsQcSeal();
        }

        /// <summary>
        /// Returns a provider name only for keys exposed as RSACryptoServiceProvider or
        /// DSACryptoServiceProvider that have container info. Other key types, no private key, or
        /// an exception while reading the key all give null, and the exception is logged.
        /// </summary>
        public static string GetProviderName(this X509Certificate2 cert)
        {
            try
            {
                if (cert.HasPrivateKey)
                {
                    var csp = cert.PrivateKey as System.Security.Cryptography.RSACryptoServiceProvider;
                    if (csp != null)
                    {
                        var cspki = csp.CspKeyContainerInfo;
                        if (cspki != null) return cspki.ProviderName;
                    }

                    var cspd = cert.PrivateKey as System.Security.Cryptography.DSACryptoServiceProvider;
                    if (cspd != null)
                    {
                        var cspki = cspd.CspKeyContainerInfo;
                        if (cspki != null) return cspki.ProviderName;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to obtain the provider name of certificate {cert.GetNameInfo(X509NameType.SimpleName, false)}: {e}");
            }

            return null;
        }

        /// <summary>
        /// Compares the local DateTime.Now with the validity period. comparison is -1 before
        /// NotBefore and 1 from NotAfter onward, so the NotAfter instant itself already counts as
        /// expired. In between it is 0, the only case that returns true.
        /// </summary>
        public static bool IsValid(this X509Certificate2 cert, out int comparison)
        {
            var date = DateTime.Now;
            if (date.CompareTo(cert.NotBefore) < 0)
            {
                comparison = -1;
                return false;
            }
            else if (date.CompareTo(cert.NotAfter) >= 0)
            {
                comparison = 1;
                return false;
            }
            else
            {
                comparison = 0;
                return true;
            }
        }
    }
}
