/*
 * Extracts timestamp-related objects from a CMS [1] unsigned-attributes block by searching for
 * OIDs. It first finds the signature timestamp token, then the TSTInfo inside that token, and
 * separately collects all archive timestamp v3 attributes. A null input leaves every property
 * null.
 */
using System.Collections.Generic;
using QuameLor.Core.ASN1.Model;

namespace QuameLor.Core.ASN1.Classes
{
    public class UnsignedAttributes
    {
        public UnsignedAttributes(ASN1A1Attribute obj) {
            ASN1 = obj;
            TimeStampToken = obj?.FindInnerObjectByOID(Utils.OIDConstants.OID_UNSIGNED_ATTRIBUTE_IETF_CADES_TST);
            // This lookup searches only within the found timestamp token, so it is skipped
            // whenever no token is found.
            TSTSignedData = TimeStampToken?.FindInnerObjectByOID(Utils.OIDConstants.OID_TST_INFO);
            ArchiveTimeStamps = obj?.FindInnerObjectsByOID(Utils.OIDConstants.OID_UNSIGNED_ATTRIBUTE_CADES_ARCHIVE_TIMESTAMP_V3);
        }

        public QuameLor.Core.ASN1.Model.ASN1Object ASN1 { get; private set; }
        public QuameLor.Core.ASN1.Model.ASN1Object TimeStampToken { get; private set; }
        public QuameLor.Core.ASN1.Model.ASN1Object TSTSignedData { get; private set; }
        public List<QuameLor.Core.ASN1.Model.ASN1Object> ArchiveTimeStamps { get; private set; }
    }
}
