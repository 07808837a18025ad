using QuameLor.Core.HSMService;

namespace QuameLor.Core.HSM {
    /// <summary>
    /// Stores information about an HSM request<br></br>
    /// REQUIRED: PKCS10Request, ModuleSerial, CardSerial, CertificateID<br></br>
    /// OPTIONAL: KeyParams, SKID
    /// </summary>
    public abstract class HSMCertRequestResponseData {
        /// <summary>
        /// The abstract base holds the fields shared by new-certificate and renewal HSM responses.
        /// The required and optional split is only documented and is not enforced.
        /// </summary>
        public byte[] PKCS10Request;
        public string ModuleSerial;
        public string CardSerial;
        public byte[] SKID;
        public byte[] SignedCSR;
    }

    /// <summary>
    /// Stores information about a PIN reset request<br></br>
    /// REQUIRED: PKCS10Request, ModuleSerial, CardSerial, SignedRenewRequest, NewCertificateID<br></br>
    /// </summary>
    public class HSMCertRenewalRequestResponseData : HSMCertRequestResponseData {
        /// <summary>
        /// Renewal responses add the ID of the replacement certificate and the signed renewal
        /// request.
        /// </summary>
        public string NewCertificateID;
        public string RequestText;
        public byte[] SignedRenewRequest;
    }

    public class HSMNewCertRequestResponseData : HSMCertRequestResponseData {
        /// <summary>
        /// New-certificate responses carry the certificate ID and optional key parameters.
        /// </summary>
        public string CertificateID;
        public KeyParams KeyParams;
    }
}
