/*
 * Holds file extension names as string constants, in lowercase and with no leading dot, for use
 * across the program.
 */
namespace QuameLor.Core {
	/// <summary>
	/// Global constants: file extensions, written without the leading dot.
	/// </summary>
	public static class GLB
	{
		/// <summary>
		/// A path extension from Path.GetExtension starts with a dot, so it must lose the dot
		/// before it can equal one of these values. Compare without regard to case if the path's
		/// case may differ.
		/// </summary>
		public const string EXT_7Z = "7z";
		public const string EXT_ASICE = "asice";
		public const string EXT_BMP = "bmp";
		public const string EXT_BZ2 = "bz2";
		public const string EXT_CDOC = "cdoc";
		public const string EXT_CER = "cer";
		public const string EXT_CMS = "cms";
		public const string EXT_DOC = "doc";
		public const string EXT_DOCX = "docx";
		public const string EXT_DOTM = "dotm";
		public const string EXT_DOTX = "dotx";
		public const string EXT_GIF = "gif";
		public const string EXT_HTML = "html";
		public const string EXT_JPEG = "jpeg";
		public const string EXT_ODP = "odp";
		public const string EXT_ODS = "ods";
		public const string EXT_ODT = "odt";
		public const string EXT_PDF = "pdf";
		public const string EXT_PNG = "png";
		public const string EXT_RAR = "rar";
		public const string EXT_TIF = "tif";
		public const string EXT_TPM = "tpm";
		public const string EXT_TST = "tst";
		public const string EXT_TXT = "txt";
		public const string EXT_XLSX = "xlsx";
		public const string EXT_XML = "xml";
	}
}
