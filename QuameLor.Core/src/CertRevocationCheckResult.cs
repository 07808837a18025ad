using System.Linq;
using QuameLor.Core.Logging;
using QuameLor.Core.Subclasses;

namespace QuameLor.Core
{
    /// <summary>
    /// Result of revocation check execution with detailed results.
    /// Successful check - assumes that the certificate is NOT revoked
    /// </summary>
    public class CertRevocationCheckResult
    {
        /// <summary>
        /// Certificate revocation check constructor
        /// </summary>
        public CertRevocationCheckResult(bool revoked, bool crlCheckError, bool ocspCheckError)
        {
            this.Revoked = revoked;
            this.CRLError = crlCheckError;
            this.OCSPError = ocspCheckError;
            // Success as long as at least one of CRL and OCSP completed without error.
            this.CheckSuccessful = !(crlCheckError && ocspCheckError);

            Logger.Log($"Revocation check proceeded with success: {this.CheckSuccessful}, CRLError: {this.CRLError}, OCSPError: {this.OCSPError}, Revoked: {this.Revoked}");


        }

        /// <summary>
        /// Certificate revocation see: GetCertificateRevocationResult in RevocationUtils. It sets Error and Revoked from the certificate validator results
        /// </summary>
        public CertRevocationCheckResult(SBBCertificateValidatorEx validator)
        {
            // A null validator leaves every flag false, including CheckSuccessful.
            if (validator is null)
                return;

            this.Revoked = validator.Revoked;
            this.CRLUsed = validator.UsedCRLs != null && validator.UsedCRLs.Count > 0;
            this.CRLError = validator.CRLError;
            this.OCSPUsed = validator.UsedOCSPResponses != null && validator.UsedOCSPResponses.Count > 0;
            this.OCSPError = validator.OCSPError;
            // Stricter than the other constructor: any error in either CRL or OCSP makes the check
            // unsuccessful.
            this.CheckSuccessful = !CRLError && !OCSPError;

            Logger.Log($"Revocation check proceeded with success: {this.CheckSuccessful}, CRL used: {this.CRLUsed}, CRLError: {this.CRLError}, OCSP used: {this.OCSPUsed}, OCSPError: {this.OCSPError}, Revoked: {this.Revoked}");
        }

        /// <summary>
        /// True if certificate has been revoked. This prop is valid only if when check was successful AND no error occured.
        /// </summary>
        public bool Revoked { get; private set; }
        /// <summary>
        /// True if the revocation status cannot be determined. Indeterminate check is NOT revoked nor error. It means, that all methods
        /// ended with the same result e.g. OCSP server does not reply, CRL cannot be obtained, etc.
        /// </summary>
        public bool Indeterminate { get; private set; }
        /// <summary>
        /// A string which should presented to the user if the check result of the certificate is indeterminate. Valid in combination with
        /// cchr.Indeterminate = true
        /// </summary>
        public string IndeterminateReason { get; private set; }
        /// <summary>
        /// True if the check ended at least with unsuccessful try on obtaining revocation information
        /// Indeterminate check is NOT revoked, but neither error.
        /// </summary>
        public bool CheckSuccessful { get; private set; }

        public bool CRLUsed { get; private set; }
        public bool CRLError { get; private set; }
        public bool OCSPUsed { get; private set; }
        public bool OCSPError { get; private set; }


        // this is special type like already created, we just have a string to pass to user via GUI
        public static CertRevocationCheckResult CreateIndeterminateLansaTroResult(string subindication)
        {
            // All error flags false so CheckSuccessful is true; callers need Indeterminate to tell
            // it apart from a real not-revoked result.
            return new CertRevocationCheckResult(false, false, false) { Indeterminate = true, IndeterminateReason = subindication };
        }

    }
}
