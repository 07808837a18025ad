using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using static System.FormattableString;
using m_Logger = QuameLor.Core.Logging.Logger;

namespace QuameLor.Core
{
    /// <summary>
    /// Holds a map of CRL (hashed) signature ID (as a string key) to DateTime value that
    /// tells what time the CRL was downloaded.  This is used to track
    /// how old the crl is.
    /// </summary>
    /// <remarks>
    /// Theory of operation:
    /// - We need to associate CRL:Age with each use of CRL:Signature
    /// - We need to remove the CRL:Age entry when a CRL is rebuilt fresh
    /// - We need to return 0.0 (NOT -1.0) for CRL:Age if CRL is new
    /// </remarks>
    public static class MyCRLAgeInfo
    {
        /// <summary>
        /// Dictionary consists of key: Hex rep of CRL sig
        ///                       val: UTC DateTime time CRL was downloaded
        /// </summary>

        static Dictionary<string, DateTime> mDictCRLAge = new Dictionary<string, DateTime>();

        /// <summary>
        /// Compute the SHA256 of the signature provided, representing it as a string
        /// </summary>
        /// <param name="crlSignature"></param>
        /// <returns></returns>
        static string CRLSigHex(byte[] crlSignature)
        {
            // A null signature gives a null key, and callers treat that as "skip".
            if (crlSignature == null)
            {
                return null;
            }
            // The key is the lower-case hex of the SHA-256 of the signature, 64 characters long,
            // so signatures of any size map to keys of one fixed length.
            return BitConverter.ToString(SHA256.Create().ComputeHash(crlSignature)).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Add a new or existing CRL signature with a DateTime value representing when it was downloaded.
        /// </summary>
        /// <param name="crlSignature"></param>
        /// <param name="utcDownloaded"></param>
        public static void Add(byte[] crlSignature, DateTime utcDownloaded)
        {
            if (crlSignature == null)
            {
                m_Logger.Log("CRL signature is null; skipping Add", m_Logger.Verbosity.DEFAULT);
                return;
            }
            string sigHex = CRLSigHex(crlSignature);
            if (sigHex == null)
            {
                m_Logger.Log("CRL hex rep is null; skipping Add", m_Logger.Verbosity.DEFAULT);
                return;
            }
            // Removing first makes Add overwrite, because Dictionary.Add throws on a duplicate
            // key.
            mDictCRLAge.Remove(sigHex);
            mDictCRLAge.Add(sigHex, utcDownloaded);
        }

        /// <summary>
        /// Compute the age (in minutes) using the anchor date (normally the current time) and the DateTime value mapped to the CRL signature provided.
        /// </summary>
        /// <param name="crlSignature"></param>
        /// <param name="utcAnchor"></param>
        /// <returns></returns>
        public static double GetCRLAge(byte[] crlSignature, DateTime utcAnchor)
        {
            // Every failure path returns 0.0, never -1, even though the log messages mention -1;
            // callers must not read 0 as "fresh" for certain.
            double age = 0;
            try
            {
                if (crlSignature == null)
                {
                    m_Logger.Log("CRL signature is null; returning -1 for age", m_Logger.Verbosity.DEFAULT);
                    return age;
                }
                string sigHex = CRLSigHex(crlSignature);
                if (sigHex == null)
                {
                    m_Logger.Log("CRL hex rep is null; returning -1 for age", m_Logger.Verbosity.DEFAULT);
                    return age;
                }
                if (mDictCRLAge.Count > 0)
                {
                    DateTime value;
                    if (mDictCRLAge.TryGetValue(sigHex, out value))
                    {
                        // Whole minutes as a fraction, rounded to 3 places; for example 90 seconds
                        // gives 1.5. An anchor earlier than the download time gives a negative
                        // value.
                        age = Math.Round(utcAnchor.Subtract(value).TotalMinutes, 3);
                    } else
                    {
                        Logging.Logger.Log("Potential internal error; cannot find corresponding DateTime mark for sigHex: " + sigHex, Logging.Logger.Verbosity.DEFAULT);
                    }
                }
                else
                {
                    m_Logger.Log("CRL age information is gone CRL hex sig: " + sigHex + ":returning 0.0 for age", m_Logger.Verbosity.DEFAULT);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so the age falls back to 0.
                m_Logger.Log("Error trying to track CRL Age:" + e, m_Logger.Verbosity.DEFAULT);
            }
            return age;
        }

        /// <summary>
        /// When a CRL is removed from the cache, we declare the CRL's age information
        /// as no longer meaningful.  If the CRL signature provided is not cached, nothing is removed
        /// </summary>
        /// <param name="crlSignature"></param>
        public static void Remove(byte[] crlSignature)
        {
            // Checking Count first avoids hashing the signature when the map is empty.
            if (crlSignature == null || mDictCRLAge.Count == 0)
            {
                return;
            }
            string sigHex = CRLSigHex(crlSignature);
            if (sigHex == null)
            {
                return;
            }
            mDictCRLAge.Remove(sigHex);
        }

        /// <summary>
        /// Clear everything we've collected.
        /// </summary>
        public static void Clear()
        {
            if (mDictCRLAge.Count > 0)
            {
                m_Logger.Log(string.Format("Clearing CRL Age collection {0} items", mDictCRLAge.Count), m_Logger.Verbosity.DEFAULT);
                mDictCRLAge.Clear();
            }
        }
    }
}
