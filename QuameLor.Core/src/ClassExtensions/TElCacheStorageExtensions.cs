/*
 * Works on a certificate cache: it logs the cache contents, removes one certificate found by
 * SHA-1, or removes a certificate together with the issuers that the cache links to it.
 * Certificates are matched by comparing their hex SHA-1 strings without regard to case. The chain
 * removal first collects cache indices and then deletes them from the highest index to the lowest.
 * That order keeps the lower indices valid if a removal shifts the entries after it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuameLor.Core.Logging;
using SBCertValidator;
using SBCustomCertStorage;
using SBX509;

namespace QuameLor.Core.ClassExtensions
{
	public static class TElCacheStorageExtensions
	{
		public static void LogCertificates(this TElCacheCertStorage cache)
		{
			if (cache.Count == 0)
			{
				Logger.Log("The cache content is empty");
				return;
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < cache.Count; i++)
			{
				TElX509Certificate certificate = cache.get_Certificates(i);
				// Each line carries the common name or organization and the serial number in hex.
				stringBuilder.AppendLine("SubjectCN = " + certificate.GetCertDisplayName(1, CertDisplayNameOptions.CommonNameOrOrg) + " CertSN = " + certificate.GetSerialNumberAsHexString(true) + ")");
			}
			Logger.Log(string.Format("The cache content contains {0} certificates: {1}", cache.Count, stringBuilder));
			stringBuilder.Clear();
		}

		public static bool RemoveCertificate(this TElCacheCertStorage cache, TElX509Certificate cert)
		{
			string sHA1AsHexString = TElX509CertificateExtension.GetSHA1AsHexString(cert);
			for (int i = 0; i < cache.Count; i++)
			{
				TElX509Certificate certificate = cache.get_Certificates(i);
				// Only the first certificate that matches is removed, and the scan stops there.
				if (sHA1AsHexString.EqualsIgnoreCase(TElX509CertificateExtension.GetSHA1AsHexString(certificate)))
				{
					cache.Remove(i);
					return true;
				}
			}
			return false;
		}

		public static bool RemoveChainForCertificate(this TElCacheCertStorage cache, TElX509Certificate cert)
		{
			List<int> list = new List<int>();
			string sHA1AsHexString = TElX509CertificateExtension.GetSHA1AsHexString(cert);
			for (int i = 0; i < cache.ChainCount; i++)
			{
				// The value returned for chain i is used as an index into the certificate list,
				// and the certificate at that index is compared with cert.
				int chains = cache.get_Chains(i);
				TElX509Certificate certificate = cache.get_Certificates(chains);
				if (!sHA1AsHexString.EqualsIgnoreCase(TElX509CertificateExtension.GetSHA1AsHexString(certificate)))
				{
					continue;
				}
				list.Add(chains);
				// Climbs from the matched certificate toward its issuers. A negative issuer index
				// sets certificate to null, and continue then jumps to the while test, which ends
				// the loop.
				do
				{
					int issuerIndex = cache.GetIssuerCertificate(certificate);
					if (issuerIndex < 0)
					{
						certificate = null;
						continue;
					}
					list.Add(issuerIndex);
					certificate = cache.get_Certificates(issuerIndex);
				}
				while (certificate != null);
				// The indices are sorted in descending order, so [2, 5, 0] becomes [5, 2, 0]
				// before removal.
				list.Sort((int x, int y) => -1 * x.CompareTo(y));
				// Only the first chain that matches is collected.
				break;
			}
			// If no chain started with cert, nothing is removed, even when cert sits elsewhere in
			// the cache.
			if (list.Count == 0)
			{
				return false;
			}
			int removedCount = 0;
			for (int j = 0; j < list.Count; j++)
			{
				cache.Remove(list[j]);
				removedCount++;
			}
			return removedCount == list.Count;
		}
	}
}
