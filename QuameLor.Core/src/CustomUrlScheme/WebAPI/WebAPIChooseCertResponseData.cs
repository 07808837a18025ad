/*
 * Holds the reply to a certificate choice, which XmlSerializer writes as a ChooseCertResponse
 * element with the dialog result as an attribute and the chosen certificate, in base64, and its ID
 * as child elements.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using QuameLor.Core.ClassExtensions;
using SBX509;

namespace QuameLor.Core.CustomUrlScheme.WebAPI
{
	[XmlRoot(ElementName = "ChooseCertResponse", Namespace = "", IsNullable = false)]
	public class WebAPIChooseCertResponseData
	{
		[XmlAttribute]
		public string Result;

		[XmlElement(IsNullable=false)]
		public string Certificate;

		[XmlElement(IsNullable=false)]
		public string CertID;

		public WebAPIChooseCertResponseData()
		{
		}

		/// <summary>
		/// Result holds the DialogResult name, such as OK or Cancel; with a null certificate,
		/// Certificate and CertID keep their prior values, null on a fresh object, and
		/// XmlSerializer then leaves those null elements out of the XML.
		/// </summary>
		public void Set(DialogResult dialogResult, TElX509Certificate certificate)
		{
			Result = dialogResult.ToString();
			if (certificate != null)
			{
				Certificate = Convert.ToBase64String(certificate.CertificateBinary);
				CertID = certificate.CreateCertificateID();
			}
		}
	}
}
