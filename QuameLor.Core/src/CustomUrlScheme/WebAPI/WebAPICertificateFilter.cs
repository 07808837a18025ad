/*
 * Decides whether an X.509 certificate meets requirements read from an XML element, and renders
 * those requirements as text for logs and for display. The constructor parses the element once
 * into a kind mask, an HSM flag, optional subject and issuer name rules and an optional serial.
 * EvaluateCertificate checks kind, then subject, then issuer, then serial, and logs and returns
 * false at the first mismatch. RequiredSubject and RequiredIssuer share RequiredEntity's field
 * parsing and matching, and differ only in which certificate name they inspect.
 * EvaluateCertificate does not consult HSMAllowed; it appears only in the two text renderings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using SBRDN;
using SBX509;
using static SBConstants.__Global;

namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	public class WebAPICertificateFilter
	{
		/// <summary>
		/// Null when the element has no matching descendant; a null Subject or Issuer imposes no
		/// name rule in EvaluateCertificate.
		/// </summary>
		public WebAPICertificateFilter.RequiredIssuer Issuer;
		public WebAPICertificateFilter.RequiredSubject Subject;

		/// <summary>
		/// Serial in the exact textual form compared against the certificate's rendered serial;
		/// null or empty disables the serial check.
		/// </summary>
		private string requiredSerial;

		/// <summary>
		/// Defaults to true, and stays true when the attribute is absent or is not a valid bool.
		/// </summary>
		private bool hsmAllowed = true;

		public WebAPICertificateFilter(XmlElement node)
		{
			// A null node leaves every rule unset, so EvaluateCertificate then accepts any
			// non-null certificate.
			if (node != null)
			{
				// XmlElement.GetAttribute returns an empty string for a missing attribute, which
				// splits into one empty token that matches no kind, leaving CertificateType at
				// None.
				string attribute = node.GetAttribute("aw0W/ORFZGQ=");
				if (attribute != null)
				{
					string[] array = attribute.Split(new char[]
					{
						','
					});
					// Tokens are matched exactly and case-sensitively, without trimming, and
					// accumulate as flags; unknown tokens are ignored.
					for (int i = 0; i < array.Length; i++)
					{
						string text = array[i];
						if (text.Equals("a0tFpDYxQPg=") || text.Equals("hdnhD+QQA/k="))
						{
							this.CertificateType |= CertDlg.CertDlgOptions.CertificateType.Public;
						}
						else if (text.Equals("a0tFpDYxQPg=") || text.Equals("lypKad3DOQA="))
						{
							this.CertificateType |= CertDlg.CertDlgOptions.CertificateType.QualifiedSigning;
						}
						else if (text.Equals("ntbh3e21xOM=") || text.Equals("ogUN64Ys2Ss="))
						{
							this.CertificateType |= CertDlg.CertDlgOptions.CertificateType.QualifiedSeal;
						}
					}
					// Requesting every kind is treated as no restriction: when HasAllFlagsSet
					// reports the full mask, the type is reset to None so the kind check is
					// skipped.
					if (this.CertificateType != CertDlg.CertDlgOptions.CertificateType.None && EnumExtensions.HasAllFlagsSet(this.CertificateType))
					{
						this.CertificateType = CertDlg.CertDlgOptions.CertificateType.None;
					}
				}
				attribute = node.GetAttribute("tlx8k3FkcM0=");
				// bool.TryParse accepts true or false in any letter case; anything else keeps the
				// current value.
				if (attribute != null && bool.TryParse(attribute, out var value))
				{
					this.HSMAllowed = value;
				}
				// GetElementsByTagName searches all descendants, not only direct children, and
				// only the first match is used, so later duplicates are ignored.
				XmlNodeList elementsByTagName = node.GetElementsByTagName("a6Ci/BNPuWbVI4+FYDnUhA==");
				if (elementsByTagName != null && elementsByTagName.Count > 0)
				{
					this.Subject = new WebAPICertificateFilter.RequiredSubject((XmlElement)elementsByTagName[0]);
				}
				elementsByTagName = node.GetElementsByTagName("afreFxmR+Aw=");
				if (elementsByTagName != null && elementsByTagName.Count > 0)
				{
					this.Issuer = new WebAPICertificateFilter.RequiredIssuer((XmlElement)elementsByTagName[0]);
				}
				elementsByTagName = node.GetElementsByTagName("agXKcbtgCyE=");
				if (elementsByTagName != null && elementsByTagName.Count > 0)
				{
					// InnerText is stored as is, so surrounding whitespace or a different letter
					// case makes the exact serial comparison fail.
					this.RequiredSerial = ((XmlElement)elementsByTagName[0]).InnerText;
				}
			}
		}

		/// <summary>
		/// Bit mask of accepted certificate kinds; None means any kind is accepted.
		/// </summary>
		public CertDlg.CertDlgOptions.CertificateType CertificateType { get; private set; }

		public string RequiredSerial
		{
			get
			{
				return this.requiredSerial;
			}
			private set
			{
				this.requiredSerial = value;
			}
		}

		public bool HSMAllowed
		{
			get
			{
				return this.hsmAllowed;
			}
			private set
			{
				this.hsmAllowed = value;
			}
		}

		/// <summary>
		/// Returns true only if the certificate passes every configured rule; unset rules are
		/// skipped, so a filter with no rules accepts any non-null certificate.
		/// </summary>
		public bool EvaluateCertificate(TElX509Certificate cert)
		{
			if (cert == null)
			{
				return false;
			}
			// The kind rule is an OR: the certificate passes if it satisfies at least one
			// requested kind, e.g. with Public|QualifiedSeal a qualified-seal certificate that is
			// not public still passes.
			if (this.CertificateType != CertDlg.CertDlgOptions.CertificateType.None)
			{
				bool flag = false;
				if ((this.CertificateType & CertDlg.CertDlgOptions.CertificateType.Public) != CertDlg.CertDlgOptions.CertificateType.None && cert.IsPublic())
				{
					flag = true;
				}
				else if ((this.CertificateType & CertDlg.CertDlgOptions.CertificateType.QualifiedSigning) != CertDlg.CertDlgOptions.CertificateType.None && cert.IsQcSign())
				{
					flag = true;
				}
				else if ((this.CertificateType & CertDlg.CertDlgOptions.CertificateType.QualifiedSeal) != CertDlg.CertDlgOptions.CertificateType.None && cert.IsQcSeal())
				{
					flag = true;
				}
				if (!flag)
				{
					// On a kind mismatch the subject common name, the serial and the requested
					// mask are logged before rejecting.
					string text = "tai3G3RF5/X3SZyzMNkMtj7mpiPv908g9oiZ/PSnJhwpTI5C11/QvcmilE3ouIwm35LX0b2eYDPLK6Wk6PRiZn05xDHk4KC+AtA75wOxo+E=";
					TName subjectName = cert.SubjectName;
					Logger.Log(string.Format(text, subjectName.CommonName, Util.BytesToHex(cert.SerialNumber, true, false), this.CertificateType), Logger.Verbosity.DEFAULT);
					return false;
				}
			}
			// Name rules run only after the kind check passes; each returns false on its first
			// mismatched field and logs that field itself.
			if (this.Subject != null && !this.Subject.EvaluateCertificate(cert))
			{
				return false;
			}
			if (this.Issuer != null && !this.Issuer.EvaluateCertificate(cert))
			{
				return false;
			}
			if (!string.IsNullOrEmpty(this.RequiredSerial))
			{
				// BitConverter.ToString renders bytes as uppercase hex pairs separated by hyphens
				// (bytes 0x0A, 0xFF give 0A-FF); a fixed token is then removed and the result
				// compared to RequiredSerial exactly and case-sensitively.
				string serialText = BitConverter.ToString(cert.SerialNumber).Replace("6yEE", "");
				if (!this.RequiredSerial.Equals(serialText))
				{
					// Log message built from fixed text pieces interleaved with the subject common
					// name, the certificate's serial text and the required serial.
					string[] obj = new string[6]
					{
						"iV0njGKQusDWrjkv4629cV6gihpwYAZ4Ha4FV0u0cuXnGVJarxsiFQ==",
						null,
						null,
						null,
						null,
						null
					};
					TName subjectName = cert.SubjectName;
					obj[1] = subjectName.CommonName;
					obj[2] = "j1Z38GylQ7NmOu9n/Vvm63fVUAuJph6RDjgJTrfOISQN";
					obj[3] = serialText;
					obj[4] = "iV0njGKQusDWrjkv4629cV6gihp1JUgYTKGz/So5p4uXQ0zwnQa5aw==";
					obj[5] = this.RequiredSerial;
					Logger.Log(string.Concat(obj), Logger.Verbosity.DEFAULT);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True when the filter sets any rule (kind, subject, issuer or serial) that the
		/// certificate is then held to; HSMAllowed alone is no rule for a certificate.
		/// </summary>
		public bool HasCertificateFilteringRule(TElX509Certificate cert)
		{
			// A null certificate gives false even when rules exist; otherwise the answer depends
			// only on this filter's own fields.
			return cert != null &&
				(this.CertificateType != CertDlg.CertDlgOptions.CertificateType.None ||
				this.Subject != null || this.Issuer != null || !string.IsNullOrEmpty(this.RequiredSerial));
		}

		/// <summary>
		/// Builds a multi-line, localized description: a heading when the kind or HSM is
		/// restricted, one line per requested kind, then subject, issuer and serial sections.
		/// </summary>
		public string GetAsDetailedText()
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (this.CertificateType != CertDlg.CertDlgOptions.CertificateType.None || !this.HSMAllowed)
			{
				stringBuilder.AppendLine(Resources.WebAPICertFilter_OfferOnly);
			}
			if (this.CertificateType != CertDlg.CertDlgOptions.CertificateType.None)
			{
				// Each kind line gets the not-in-HSM suffix when HSMAllowed is false; for
				// Public|QualifiedSigning with HSMAllowed false that yields the heading, two
				// suffixed lines and a blank line.
				if (this.CertificateType.HasFlag(CertDlg.CertDlgOptions.CertificateType.Public))
				{
					stringBuilder.AppendLine("vPSonxh1ZNGKjl3eXr6dTA==" + Resources.WebAPICertFilter_PublicCertificates + "YBFatHsP2Cfs3nu/4jWJIw==" + (this.HSMAllowed ? string.Empty : Resources.WebAPICertFilter_NotInHSM));
				}
				if (this.CertificateType.HasFlag(CertDlg.CertDlgOptions.CertificateType.QualifiedSigning))
				{
					stringBuilder.AppendLine("vPSonxh1ZNGKjl3eXr6dTA==" + Resources.WebAPICertFilter_QualifiedSigningCertificates + "YBFatHsP2Cfs3nu/4jWJIw==" + (this.HSMAllowed ? string.Empty : Resources.WebAPICertFilter_NotInHSM));
				}
				if (this.CertificateType.HasFlag(CertDlg.CertDlgOptions.CertificateType.QualifiedSeal))
				{
					stringBuilder.AppendLine("vPSonxh1ZNGKjl3eXr6dTA==" + Resources.WebAPICertFilter_QualifiedSealingCertificates + "YBFatHsP2Cfs3nu/4jWJIw==" + (this.HSMAllowed ? string.Empty : Resources.WebAPICertFilter_NotInHSM));
				}
				stringBuilder.AppendLine();
			}
			else if (!this.HSMAllowed)
			{
				// With no kind restriction, an HSM ban gets a line of its own.
				stringBuilder.AppendLine("vPSonxh1ZNGKjl3eXr6dTA==" + Resources.WebAPICertFilter_CertificatesNotInHSM);
				stringBuilder.AppendLine();
			}
			// A subject or issuer whose fields are all blank produces an empty string and so adds
			// no section.
			string subjectDetails = ((Subject != null) ? Subject.GetAsDetailedString() : null);
			if (!string.IsNullOrWhiteSpace(subjectDetails))
			{
				stringBuilder.AppendLine(Resources.WebAPICertFilter_Detail_Subject).AppendLine(subjectDetails);
			}
			string issuerDetails = ((Issuer != null) ? Issuer.GetAsDetailedString() : null);
			if (!string.IsNullOrWhiteSpace(issuerDetails))
			{
				stringBuilder.AppendLine(Resources.WebAPICertFilter_Detail_Issuer).AppendLine(issuerDetails);
			}
			if (!string.IsNullOrWhiteSpace(this.RequiredSerial))
			{
				stringBuilder.AppendLine(string.Format(Resources.WebAPICertFilter_Detail_SerialNumber, this.RequiredSerial));
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Single-line summary; the HSM entry is always added, so the result is never empty even
		/// for a filter without rules.
		/// </summary>
		public override string ToString()
		{
			List<string> list = new List<string>();
			if (this.CertificateType != CertDlg.CertDlgOptions.CertificateType.None)
			{
				list.Add(string.Format("tezkslmJ8afMxc70g0kYXA==", this.CertificateType));
			}
			string text = ((Subject != null) ? Subject.ToString() : null);
			if (!string.IsNullOrEmpty(text))
			{
				list.Add("nRCZDJBxh1U=" + text + "dtUL0X8Bwl8=");
			}
			text = ((Issuer != null) ? Issuer.ToString() : null);
			if (!string.IsNullOrEmpty(text))
			{
				list.Add("fFTR5YmG53s=" + text + "dtUL0X8Bwl8=");
			}
			if (!string.IsNullOrEmpty(this.RequiredSerial))
			{
				list.Add("q6gAzsOT/gMRd4l/hu+QAw==" + this.RequiredSerial);
			}
			list.Add(string.Format("tezkslmJ8afMxc70g0kYXFpXN49t+bDasx+0NepQo4g=", this.HSMAllowed));
			return string.Join("SA==", list);
		}

		/// <summary>
		/// Shared storage and matching for a distinguished-name rule; each property is one required
		/// name component, with empty meaning not required.
		/// </summary>
		public abstract class RequiredEntity
		{
			private string c;

			private string cn;

			private string gn;

			private string l;

			private string o;

			private string ou;

			private string sn;

			public string C
			{
				get
				{
					return this.c;
				}
				private set
				{
					this.c = value;
				}
			}

			public string CN
			{
				get
				{
					return this.cn;
				}
				private set
				{
					this.cn = value;
				}
			}

			public string GN
			{
				get
				{
					return this.gn;
				}
				private set
				{
					this.gn = value;
				}
			}

			public string L
			{
				get
				{
					return this.l;
				}
				private set
				{
					this.l = value;
				}
			}

			public string O
			{
				get
				{
					return this.o;
				}
				private set
				{
					this.o = value;
				}
			}

			public string OU
			{
				get
				{
					return this.ou;
				}
				private set
				{
					this.ou = value;
				}
			}

			public string SN
			{
				get
				{
					return this.sn;
				}
				private set
				{
					this.sn = value;
				}
			}

			public abstract bool EvaluateCertificate(TElX509Certificate cert);

			/// <summary>
			/// Missing attributes become empty strings through GetAttribute, which the checks treat
			/// as no requirement; a null element leaves all fields null, which is treated the same
			/// way.
			/// </summary>
			public RequiredEntity(XmlElement entity)
			{
				if (entity != null)
				{
					this.C = entity.GetAttribute("sIkFRUNCKok=");
					this.CN = entity.GetAttribute("rUW4GUN8qf0=");
					this.GN = entity.GetAttribute("74uW+7xIwH4=");
					// GN is read from a second attribute when the first is missing or empty.
					if (string.IsNullOrEmpty(this.GN))
					{
						this.GN = entity.GetAttribute("rz97e3eT/LY=");
					}
					this.L = entity.GetAttribute("rsa3ZVEIgTI=");
					this.O = entity.GetAttribute("noWHLKGSUQI=");
					this.OU = entity.GetAttribute("h5sINoOLMM0ZGBojzqQNKw==");
					this.SN = entity.GetAttribute("qh2N/iYUjuo=");
				}
			}

			/// <summary>
			/// evalSubject selects the subject name and RDN when true and the issuer's when false;
			/// fields are checked in the order C, CN, GN, L, O, OU, SN, and the first failure is
			/// logged and returns false.
			/// </summary>
			protected bool EvaluateCertificate(TElX509Certificate cert, bool evalSubject)
			{
				if (cert == null)
				{
					return false;
				}
				TName? tName = ((!evalSubject) ? new TName?(cert.IssuerName) : new TName?(cert.SubjectName));
				TElRelativeDistinguishedName tElRelativeDistinguishedName = (evalSubject ? cert.SubjectRDN : cert.IssuerRDN);
				string nameLabel = (evalSubject ? "a6Ci/BNPuWbVI4+FYDnUhA==" : "afreFxmR+Aw=");
				if (!string.IsNullOrEmpty(this.C))
				{
					string country = tName.HasValue ? tName.Value.Country : null;
					// Country must match the required value as a whole, compared with
					// EqualsIgnoreCase, unlike the other fields, which use substring matching.
					if (country == null || !country.EqualsIgnoreCase(this.C))
					{
						Logger.Log(string.Format("fU6klUErt8818j179LojWrG4zR/vtxS9e4iXsRFBZU+sH+H5f4BxPWGUExZaxa78", nameLabel, (tName.HasValue ? tName.Value.CommonName : null), country, this.C), Logger.Verbosity.DEFAULT);
						return false;
					}
				}
				if (!string.IsNullOrEmpty(this.CN))
				{
					string commonName = (tName.HasValue ? tName.Value.CommonName : null);
					// Case-insensitive substring match via ToLower: a required CN of smith accepts
					// a certificate common name of John SMITH; a missing value always fails.
					if (commonName == null || !commonName.ToLower().Contains(this.CN.ToLower()))
					{
						Logger.Log(string.Format("fU6klUErt8818j179LojWk4W9Gz06IInyAdPoTfJBvNCK9Wa/GyruBJkbxlECBhQ", nameLabel, commonName, this.CN), Logger.Verbosity.DEFAULT);
						return false;
					}
				}
				if (!string.IsNullOrEmpty(this.GN))
				{
					// GN and SN are read from the RDN by OID, taking only the first value; a null
					// RDN or an absent attribute fails the check.
					string givenName = ((tElRelativeDistinguishedName != null) ? tElRelativeDistinguishedName.GetFirstStringValueByOID(SB_CERT_OID_GIVEN_NAME) : null);
					if (givenName == null || !givenName.ToLower().Contains(this.GN.ToLower()))
					{
						Logger.Log(string.Format("fU6klUErt8818j179LojWk4uNvZmIF/0ZCryGR/yLkU7Pb8KEheNJyoN7WtNJQFuqQ2FydM5I4+kauWN2WdWJA==", nameLabel, (tName.HasValue ? tName.Value.CommonName : null), givenName, this.GN), Logger.Verbosity.DEFAULT);
						return false;
					}
				}
				if (!string.IsNullOrEmpty(this.L))
				{
					string locality = tName.HasValue ? tName.Value.Locality : null;
					if (locality == null || !locality.ToLower().Contains(this.L.ToLower()))
					{
						Logger.Log(string.Format("fU6klUErt8818j179LojWk4W9Gz06IInyAdPoTfJBvO+LFIMzTZHdgTm2Zu+oENL2K6hcYGrNrpQVMQO35rCYAA==", nameLabel, (tName.HasValue ? tName.Value.CommonName : null), locality, this.L), Logger.Verbosity.DEFAULT);
						return false;
					}
				}
				if (!string.IsNullOrEmpty(this.O))
				{
					string organization = tName.HasValue ? tName.Value.Organization : null;
					if (organization == null || !organization.ToLower().Contains(this.O.ToLower()))
					{
						Logger.Log(string.Format("fU6klUErt8818j179LojWk4W9Gz06IInyAdPoTfJBvNq08GYlN1ujLalgVg5TfldRyg9qscBhEjrCHXOl4HmSRw==", nameLabel, (tName.HasValue ? tName.Value.CommonName : null), organization, this.O), Logger.Verbosity.DEFAULT);
						return false;
					}
				}
				if (!string.IsNullOrEmpty(this.OU))
				{
					string organizationUnit = tName.HasValue ? tName.Value.OrganizationUnit : null;
					if (organizationUnit == null || !organizationUnit.ToLower().Contains(this.OU.ToLower()))
					{
						Logger.Log(string.Format("fU6klUErt8818j179LojWk4W9Gz06IInyAdPoTfJBvNX9mrXUPPDFUc4ZwRxiT3x460Fja4kV/G+um8nvrQGUwA==", nameLabel, (tName.HasValue ? tName.Value.CommonName : null), organizationUnit, this.OU), Logger.Verbosity.DEFAULT);
						return false;
					}
				}
				if (!string.IsNullOrEmpty(this.SN))
				{
					string surname = ((tElRelativeDistinguishedName != null) ? tElRelativeDistinguishedName.GetFirstStringValueByOID(SB_CERT_OID_SURNAME) : null);
					if (surname == null || !surname.ToLower().Contains(this.SN.ToLower()))
					{
						Logger.Log(string.Format("fU6klUErt8818j179LojWk4W9Gz06IInyAdPoTfJBvNY+dcYz8o0RTAZOWYuv+j3M8XFG3qIVcqcrSKk1RuhDHJQ==", nameLabel, (tName.HasValue ? tName.Value.CommonName : null), surname, this.SN), Logger.Verbosity.DEFAULT);
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Lists fields in the order C, CN, GN, SN, L, O, OU, one localized line each; it uses
			/// IsNullOrWhiteSpace, so a field of only spaces is omitted here though
			/// EvaluateCertificate still tests it.
			/// </summary>
			public string GetAsDetailedString()
			{
				StringBuilder stringBuilder = new StringBuilder();
				if (!string.IsNullOrWhiteSpace(this.C))
				{
					stringBuilder.AppendFormat(Resources.WebAPICertFilter_Detail_C, this.C).AppendLine();
				}
				if (!string.IsNullOrWhiteSpace(this.CN))
				{
					stringBuilder.AppendFormat(Resources.WebAPICertFilter_Detail_CN, this.CN).AppendLine();
				}
				if (!string.IsNullOrWhiteSpace(this.GN))
				{
					stringBuilder.AppendFormat(Resources.WebAPICertFilter_Detail_GN, this.GN).AppendLine();
				}
				if (!string.IsNullOrWhiteSpace(this.SN))
				{
					stringBuilder.AppendFormat(Resources.WebAPICertFilter_Detail_SN, this.SN).AppendLine();
				}
				if (!string.IsNullOrWhiteSpace(this.L))
				{
					stringBuilder.AppendFormat(Resources.WebAPICertFilter_Detail_L, this.L).AppendLine();
				}
				if (!string.IsNullOrWhiteSpace(this.O))
				{
					stringBuilder.AppendFormat(Resources.WebAPICertFilter_Detail_O, this.O).AppendLine();
				}
				if (!string.IsNullOrWhiteSpace(this.OU))
				{
					stringBuilder.AppendFormat(Resources.WebAPICertFilter_Detail_OU, this.OU).AppendLine();
				}
				return stringBuilder.ToString();
			}

			/// <summary>
			/// Reflects over the runtime type's public properties, keeps the string-typed ones with
			/// non-empty values and joins each as name, separator and value, in the order
			/// reflection returns them.
			/// </summary>
			public override string ToString()
			{
				PropertyInfo[] properties = base.GetType().GetProperties();
				return string.Join("xF2dJF4DpyU=", from property in properties
					where property.PropertyType == typeof(string)
					where !string.IsNullOrEmpty((string)property.GetValue(this))
					select property.Name + "xfcptrDwlA0=" + (string)property.GetValue(this));
			}
		}

		/// <summary>
		/// Applies RequiredEntity's rules to the certificate's subject name and subject RDN.
		/// </summary>
		public class RequiredSubject : WebAPICertificateFilter.RequiredEntity
		{
			public RequiredSubject(XmlElement subject) : base(subject)
			{
			}

			public override bool EvaluateCertificate(TElX509Certificate cert)
			{
				return base.EvaluateCertificate(cert, true);
			}
		}

		/// <summary>
		/// Applies RequiredEntity's rules to the certificate's issuer name and issuer RDN.
		/// </summary>
		public class RequiredIssuer : WebAPICertificateFilter.RequiredEntity
		{
			public RequiredIssuer(XmlElement issuer) : base(issuer)
			{
			}

			public override bool EvaluateCertificate(TElX509Certificate cert)
			{
				return base.EvaluateCertificate(cert, false);
			}
		}
	}
}
