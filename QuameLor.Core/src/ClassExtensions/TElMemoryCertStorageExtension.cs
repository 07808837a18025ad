/*
 * Builds a display string from the subject common names of all certificates in a memory
 * certificate storage, each wrapped in curly quotes and joined by the separator, a comma by
 * default. For example, A and B give “A”,“B”, and an empty storage gives an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using SBCustomCertStorage;
using SBUtils;
using SBX509;

namespace QuameLor.Core.ClassExtensions
{
    public static class TElMemoryCertStorageExtension
    {
        public static string JoinToString(this TElMemoryCertStorage certStorage, string separator = ",")
        {
            var IDs = new List<string>();
            for (var i = 0; i < certStorage.CertificateList.Count; i++)
            {
                IDs.Add(certStorage.get_Certificates(i).SubjectName.CommonName);
            }

            return "" + string.Join(separator, IDs.Select(cc => $"“{cc}”")) + "";
        }
    }
}
