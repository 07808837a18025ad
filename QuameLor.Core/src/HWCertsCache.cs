using System.Collections.Concurrent;

namespace QuameLor.Core
{
    /// <summary>
    /// Helper cache for automatically created signatures to avoid entering of a HW device if its state cannot be changed
    /// </summary>
    public class HWCertsCache
    {
        readonly ConcurrentDictionary<string, bool> m_cache;

        public HWCertsCache()
        {
            this.m_cache = new ConcurrentDictionary<string, bool>();
        }

        /// <summary>
        /// Check whether CertCacheID can be found in the cache. Returns null if cert is not in the cache.
        /// </summary>
        /// <param name="cert">El Certificate instance</param>
        public bool? GetForCertID(SBX509.TElX509Certificate cert)
        {
            string key = QuameLor.Core.ClassExtensions.TElX509CertificateExtension.CreateCertificateID(cert);
            // Check-then-read is not atomic; concurrent Clear between the two calls could make the
            // indexer throw.
            if (m_cache.ContainsKey(key))
                return m_cache[key];
            return null;
        }

        /// <summary>
        /// Set result for a certificate
        /// </summary>
        public void Set(SBX509.TElX509Certificate cert, bool privateKeyOnHWDevice)
        {
            string key = QuameLor.Core.ClassExtensions.TElX509CertificateExtension.CreateCertificateID(cert);
            // Overwrites any earlier result for the same certificate ID.
            m_cache[key] = privateKeyOnHWDevice;
        }

        /// <summary>
        /// Clears all cached values
        /// </summary>
        public void Clear()
        {
            m_cache.Clear();
        }
    }
}
