/*
 * Checks a PKCS#11 certificate record: whether its stored certificate bytes match a given X.509
 * certificate, and whether its status string marks it as disabled or revoked.
 */
using QuameLor.Core.HSMService;
using SBX509;

namespace QuameLor.Core.ClassExtensions
{
	public static class PKCS11CertInfoExtensions
	{
		public static bool CompareBinary(this PKCS11CertInfo certInfo, TElX509Certificate with)
		{
			return Util.Equals(certInfo.X509CertData, with.CertificateBinary);
		}

		public static bool IsDisabled(this PKCS11CertInfo certInfo)
		{
			// The comparison is ordinal and case-sensitive, so "Disabled" gives false and a null
			// status also gives false.
			return "disabled".Equals(certInfo.Status);
		}

		public static bool IsRevoked(this PKCS11CertInfo certInfo)
		{
			return "revoked".Equals(certInfo.Status);
		}
	}
}
