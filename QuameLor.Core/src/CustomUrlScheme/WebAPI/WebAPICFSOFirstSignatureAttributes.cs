/*
 * Collects the settings for a first signature in a Web API request: reason, locality, signing
 * certificate ID and chain, visual appearance and timestamp parameters. Every property is publicly
 * read-only and is filled through its matching Set method, so callers configure an instance step
 * by step after the empty constructor. SetSigningCertificateChain keeps the certificate ID and the
 * chain together by deriving the ID from the chain's first certificate.
 */
using System;
using SBCustomCertStorage;
using QuameLor.Core.ClassExtensions;

namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
      public class WebAPICFSOFirstSignatureAttributes
    {
        private string _Reason;
        private string _Locality;
        private string _SigningCertificateID;
        private TElMemoryCertStorage _SigningCertificateChain;
        private WebAPIVisualParams _VisualParams;
        private WebAPITimestampParams _TimestampParams;

        public WebAPICFSOFirstSignatureAttributes()
        {

        }

        /// <summary>
        /// Null until SetReason is called; each other property likewise stays null until its setter
        /// runs.
        /// </summary>
        public string Reason { 
            get => _Reason; 
            private set => _Reason = value; 
        }

        public string Locality 
        { 
            get => _Locality; 
            private set => _Locality = value; 
        }

        public string SigningCertificateID 
        {
            get => _SigningCertificateID;
            private set => _SigningCertificateID = value;
        }

        public TElMemoryCertStorage SigningCertificateChain 
        { 
            get => _SigningCertificateChain; 
            private set => _SigningCertificateChain = value; 
        }

        public WebAPIVisualParams VisualParams { 
            get => _VisualParams; 
            private set => _VisualParams = value; 
        }
        public WebAPITimestampParams TimestampParams { 
            get => _TimestampParams; 
            private set => _TimestampParams = value; 
        } 

        public void SetReason(string reason)
        {
            Reason = reason;
        }

        public void SetLocality(string locality)
        {
            Locality = locality;
        }

        /// <summary>
        /// Sets the ID alone, so it can disagree with SigningCertificateChain; a later
        /// SetSigningCertificateChain call overwrites an ID set here.
        /// </summary>
        [Obsolete]
        public void SetSigningCertificateID(string id)
        {
            SigningCertificateID = id;
        }

        /// <summary>
        /// The certificate at index 0 is taken as the signing certificate. A null or empty chain
        /// gives a null SigningCertificateID, while the chain itself is stored as passed, even when
        /// it is null.
        /// </summary>
        public void SetSigningCertificateChain(TElMemoryCertStorage certChain)
        {
            SBX509.TElX509Certificate cert = null;

            if (certChain != null)
            {
                if (certChain.Count > 0)
                    cert = certChain.Certificates[0];
            }
            SigningCertificateID = cert?.CreateCertificateID();
            SigningCertificateChain = certChain;
        }

        public void SetVisualParams(WebAPIVisualParams visualParams)
        {
            VisualParams = visualParams;
        }

        public void SetTimestampParams(WebAPITimestampParams timestampParams)
        {
            TimestampParams = timestampParams;
        }
    }
}
