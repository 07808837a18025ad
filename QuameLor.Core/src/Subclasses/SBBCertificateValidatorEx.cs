/*
 * Extends the certificate validator with five flags that callers set through the Report methods;
 * each flag starts false and can only be raised, never cleared, since its setter is private.
 */
namespace QuameLor.Core.Subclasses
{
    public class SBBCertificateValidatorEx : SBCertValidator.TElX509CertificateValidator
    {
        public bool CRLUsed { get; private set; }
        public bool OCSPUsed { get; private set; }
        public bool CRLError { get; private set; }
        public bool OCSPError { get; private set; }
        public bool Revoked { get; private set; }

        public void ReportCRLUsed() => CRLUsed = true;

        public void ReportOCSPUsed() => OCSPUsed = true;

        public void ReportCRLError() => CRLError = true;

        public void ReportOCSPError() => OCSPError = true;

        public void ReportRevoked() => Revoked = true;
    }
}
