using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuameLor.Core.ClassExtensions;
using SBX509;

namespace QuameLor.Core.FAS
{
    /// <summary>
    /// A request for the list of usable certificates, in the format the task asks for. Only the
    /// JSON format has a content.
    /// </summary>
    public class FormListCertsData : FormData
    {
        public string Format { get; set; }

        public List<TElX509Certificate> Certificates { get; } = new List<TElX509Certificate>();

        /// <summary>
        /// One object per certificate: its ID, subject and issuer common names, serial number,
        /// validity (UTC, ISO 8601) and the certificate itself in Base64.
        /// </summary>
        public string GetJSONString()
        {
            return JsonConvert.SerializeObject(Certificates.Where(c => c != null).Select(c => new
            {
                id = c.CreateCertificateID(),
                subject = c.SubjectName.CommonName,
                issuer = c.IssuerName.CommonName,
                serial = BitConverter.ToString(c.SerialNumber),
                validFrom = c.ValidFrom.ToString("o"),
                validTo = c.ValidTo.ToString("o"),
                data = Convert.ToBase64String(c.CertificateBinary)
            }));
        }
    }
}
