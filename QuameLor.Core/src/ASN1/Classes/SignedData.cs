/*
 * Walks the children of the first sequence inside an [0] node and fills in the version, the
 * content info and the certificate data. The OID read from an inner sequence is kept in
 * actionFlag, and that flag decides how a later [0] child is stored. The content sequence must
 * therefore come before the [0] certificates, or those certificates are dropped.
 */
using QuameLor.Core.ASN1.Model;

namespace QuameLor.Core.ASN1.Classes
{
    public class SignedData
    {
        public string Version { get; private set; }

        /// <summary>
        /// Holds either a parsed TSTInfo or the raw ASN.1 object, depending on the content OID.
        /// </summary>
        public object ContentInfo { get; private set; }

        public string ContentInfoOID { get; private set; }

        public ExtendedCertificate ExtCertificate { get; private set; }

        public ASN1Object PKCS7CertificateData { get; private set; }

        private readonly string actionFlag;

        public SignedData(ASN1A0Attribute a0)
        {
            // A null or empty node leaves every property at its default.
            if (a0 == null || a0.ObjectCount == 0) { return; }

            ASN1Object firstinner = a0.GetFirstChild();

            if (firstinner is ASN1Sequence seq)
            {
                foreach (ASN1Object asn1seq in seq.objects)
                {
                    if (asn1seq is ASN1Integer asn1int)
                    {
                        Version = asn1int.getValueAsString();
                    }

                    else if (asn1seq is ASN1Set) { }

                    else if (asn1seq is ASN1Sequence asn1ses2)
                    {
                        ASN1Object objident = asn1seq.GetNextInnerObject();
                        // A sequence whose next inner object is not an OID sets nothing, and
                        // actionFlag stays as it was.
                        if (objident is ASN1ObjectIdentifier objID)
                        {
                            actionFlag = objID.OIDStr;
                            // Only the time-stamp content OID is parsed into a TSTInfo; any other
                            // OID keeps the raw object.
                            if (ASN1Const.SignedData.TSTInfo.Equals(actionFlag))
                            {
                                ContentInfo = new TSTInfo(asn1seq.GetNextInnerObject() as ASN1A0Attribute);
                            }
                            else
                            {
                                ContentInfo = asn1seq.GetNextInnerObject();
                            }
                            continue;
                        }
                    }

                    else if (asn1seq is ASN1A0Attribute asn1a0attr)
                    {
                        // While actionFlag is still null neither Equals matches, so an [0] child
                        // met before the content sequence is ignored.
                        if (ASN1Const.SignedData.TSTInfo.Equals(actionFlag))
                        {
                            ExtCertificate = new ExtendedCertificate(asn1seq as ASN1A0Attribute);
                        }
                        else if (ASN1Const.SignedData.PKCS7.Equals(actionFlag))
                        {
                            PKCS7CertificateData = asn1seq;
                        }
                    }
                }
            }
        }
    }
}
