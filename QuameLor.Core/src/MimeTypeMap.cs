/*
 * Maps file extensions to MIME type strings and MIME types back to extensions, using two
 * independent hard-coded switch tables. GetMimeType normalizes its input to a lowercase extension
 * with a leading dot before matching. GetExtension matches a lowercased MIME type and takes most
 * results from GLB constants. The two tables are not inverses of each other, so converting one way
 * and then back can give a different value or null.
 */
using System;
using System.Web;

using QuameLor.Core;

namespace QuameLor.Core {
	/// <summary>
	/// Slouží pro převod přípony na MIME type a naopak.
	/// </summary>
	public class MimeTypeMap
	{ 
		#region enum Mode

		/// <summary>
		/// Režim zápisu přípon.
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// Obecný režim.
			/// </summary>
			General = 0,

			/// <summary>
			/// Režim používaný isds serverem.
			/// </summary>
			ISDS = 1
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Vrátí MIME type podle přípony souboru.
		/// </summary>
		public static string GetMimeType(string extension,
			MimeTypeMap.Mode mode = MimeTypeMap.Mode.General)
		{
			// Null or empty input returns null before any normalization, so callers must handle
			// null both here and for unknown extensions.
			if (String.IsNullOrEmpty(extension))
				return null;

			// Lowercasing and adding a missing leading dot let callers pass either form in any
			// case; for example "PDF" becomes ".pdf" and matches the pdf case, and ".Jpg" becomes
			// ".jpg".
			string sExtension = extension.ToLower();
			if (!sExtension.StartsWith("."))
				sExtension = "." + sExtension;

			// Several extensions share one MIME type through stacked case labels; for example
			// .zfo, .isdoc and .asice all return application/zip.
			switch (sExtension)
			{
				case ".zfo":
				case ".isdoc":
				case ".isdocx":
				case ".odt":
				case ".sign":
				case ".asice":
					return "application/zip";

				case ".txt":
					return "text/plain";

				case ".mes":
				case ".gab":
				case ".prf":
				case ".signature":
				case ".dat":
				case ".pem":
				case ".dg":
				case ".rn":
					return "application/octet-stream";
				case ".pdf":
					return "application/pdf";
				case ".xml":
					return "application/xml";
				case ".tst":
					return "application/timestamp-reply";
				case ".p7s":
				case ".p7m":
					return "application/pkcs7-mime";
				case ".der":
					return "application/pkix-cert";
				case ".tpm":
				case ".sgnx":
					return "chemical/x-isostar";
				case ".7z":
					return "application/x-7z-compressed";
				case ".bz2":
					return "application/x-bzip2";
				case ".rar":
					return "application/x-rar-compressed";
				case ".key":
					return "application/x-abiword";
					
				case ".cdoc":
					return "application/x-envelope";

				case ".jpg":
				case ".jpeg":
					return "image/jpeg";

				case ".png":
					return "image/png";

				case ".gif":
					return "image/gif";

				case ".tiff":
				case ".tif":
					return "image/tiff";

				case ".bmp":
					return "image/bmp";

				case ".xls":
					return "application/msexcel";
				case ".xlsx":
					return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
				case ".doc":
				case ".dot":
					return "application/msword";
				case ".docx":
				case ".docm":
					return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
				case ".dotm":
					return "application/msword.template.macroenabled";
				case ".dotx":
					return "application/vnd.openxmlformats-officedocument.wordprocessingml.template";
				case ".ods":
					return "application/vnd.oasis.opendocument.spreadsheet";
				case ".odp":
					return "application/vnd.oasis.opendocument.presentation";
				// This second group of extensions also returns the generic binary type; it is kept
				// apart from the earlier octet-stream group but gives the same result.
				case ".tel":
				case ".template":
				case ".time":
				case ".ou":
				case ".inf":
				case ".cpp":
				case ".hpp":
				case ".h":
					return "application/octet-stream";
			}

			// Any extension not listed, such as ".html", falls through to null, even though
			// GetExtension does map text/html.
			return null;
		}

		/// <summary>
		/// Vrací příponu podle MIME type.
		/// </summary>
		/// <param name="bIncludeDot">Zda brát v úvahu tečku.</param>
		public static string GetExtension(string mimeType, bool bIncludeDot)
		{
			// The variable stays null unless a case below assigns it, so unmatched types reach the
			// final null check.
			string extension = null;

			if (string.IsNullOrEmpty(mimeType))
				return extension;

			// Matching ignores case only; nothing is trimmed or stripped, so "text/plain;
			// charset=utf-8" matches no case and returns null.
			string type = mimeType.ToLower();
			switch (type)
			{
				// The generic binary type and both XML types map to the XML extension constant, so
				// a .dat file's MIME type from GetMimeType converts back to the XML extension
				// here.
				case "application/octet-stream":
				case "application/xml":
				case "text/xml":
					extension = GLB.EXT_XML;
					break;

				case "text/plain":
					extension = GLB.EXT_TXT;
					break;

				case "application/pdf":
					extension = GLB.EXT_PDF;
					break;

				case "image/jpeg":
					extension = GLB.EXT_JPEG;
					break;
				case "image/png":
					extension = GLB.EXT_PNG;
					break;
				case "image/gif":
					extension = GLB.EXT_GIF;
					break;
				case "image/tiff":
					extension = GLB.EXT_TIF;
					break;
				case "image/bmp":
					extension = GLB.EXT_BMP;
					break;

				// The Excel type returns a literal "xls" instead of a GLB constant.
				case "application/msexcel":
					extension = "xls";
					break;
				case "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet":
					extension = GLB.EXT_XLSX;
					break;
				case "application/msword":
					extension = GLB.EXT_DOC;
					break;
				case "application/vnd.openxmlformats-officedocument.wordprocessingml.document":
					extension = GLB.EXT_DOCX;
					break;
				case "application/msword.template.macroenabled":
					extension = GLB.EXT_DOTM;
					break;
				case "application/vnd.openxmlformats-officedocument.wordprocessingml.template":
					extension = GLB.EXT_DOTX;
					break;
				case "application/vnd.oasis.opendocument.spreadsheet":
					extension = GLB.EXT_ODS;
					break;
				// The ODT constant is reached only through this type, while GetMimeType gives
				// application/zip for .odt, and that type has no case here.
				case "text/vnd.sun.xml.impress.template":
					extension = GLB.EXT_ODT;
					break;
				case "application/vnd.oasis.opendocument.presentation":
					extension = GLB.EXT_ODP;
					break;
				case "text/html":
					extension = GLB.EXT_HTML;
					break;
				case "application/timestamp-reply":
					extension = GLB.EXT_TST;
					break;
				case "application/pkix-cert":
					extension = GLB.EXT_CER;
					break;
				case "chemical/x-isostar":
					extension = GLB.EXT_TPM;
					break;
				case "application/x-7z-compressed":
					extension = GLB.EXT_7Z;
					break;
				case "application/x-bzip2":
					extension = GLB.EXT_BZ2;
					break;
				case "application/x-rar-compressed":
					extension = GLB.EXT_RAR;
					break;
				case "application/x-asice":
					extension = GLB.EXT_ASICE;
					break;
				case "application/x-abiword":
					extension = GLB.EXT_CMS;
					break;
				case "application/x-envelope":
					extension = GLB.EXT_CDOC;
					break;
			}

			// This guard returns null both when no case matched and when the matched constant is
			// empty.
			if (string.IsNullOrEmpty(extension))
				return null;

			// With bIncludeDot true, a dot is prepended, so "xls" becomes ".xls"; with false, the
			// stored value is returned unchanged.
			return (bIncludeDot ? "." : "") + extension;
		}

		#endregion
	}
}
