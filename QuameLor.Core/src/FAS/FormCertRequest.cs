using System;

namespace QuameLor.Core.FAS
{
    /// <summary>
    /// A certificate request (PKCS#10, DER) made for a FormCertRequestData task.
    /// </summary>
    public class FormCertRequest
    {
        private readonly byte[] mRequest;

        public FormCertRequest(byte[] request)
        {
            mRequest = request;
        }

        /// <summary>
        /// Null when there is no request, so the caller reports an error.
        /// </summary>
        public string GetRequestInBase64()
        {
            return mRequest == null ? null : Convert.ToBase64String(mRequest);
        }
    }
}
