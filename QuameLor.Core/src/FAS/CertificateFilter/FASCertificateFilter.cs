using System.Collections.Generic;
using System.Linq;
using QuameLor.Core.ClassExtensions;
using SBX509;

namespace QuameLor.Core.FAS.CertificateFilter
{
    /// <summary>
    /// The certificates a form server task allows; a certificate passes when one of them has the
    /// same certificate ID.
    /// </summary>
    public class FASCertificateFilter
    {
        private readonly List<TElX509Certificate> mCertificates;

        public FASCertificateFilter(IEnumerable<TElX509Certificate> certificates)
        {
            mCertificates = certificates?.Where(c => c != null).ToList() ?? new List<TElX509Certificate>();
        }

        /// <summary>
        /// On a match cert is replaced by the allowed certificate of the same ID, so the caller
        /// goes on with that object.
        /// </summary>
        public bool Resolve(ref TElX509Certificate cert)
        {
            if (cert == null)
            {
                return false;
            }
            string id = cert.CreateCertificateID();
            TElX509Certificate match = mCertificates.FirstOrDefault(c => c.CreateCertificateID() == id);
            if (match == null)
            {
                return false;
            }
            cert = match;
            return true;
        }
    }
}
