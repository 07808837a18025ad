/*
 * Stores and restores one entry of the signature history: the signed input, signing time, signing
 * certificate and where its key is kept, timestamp details, the visual flag, signature type,
 * reason, location, signer identity and a hash of the output. The static SaveSignRecord methods
 * fill a record from the signing properties, the certificate and the signer's last timestamp
 * response. They then call Save, which uses GetSaveString to write the fields as elements, protect
 * the text for the current user and append it to the record file. The string constructor reverses
 * that path: it unprotects, repairs one known badly escaped form, parses the XML and
 * percent-decodes the text fields. ToListViewItem and ToCSVRow render the same nine columns in the
 * same order.
 */
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using QuameLor.Signer;
using SBX509;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using QuameLor.Core;
using QuameLor.Core.ClassExtensions;
using StringTable = A.cdf737f97909ca679823dea3805220f8d;

namespace QuameLor.Core.SignLog {
  #region SignRecord

  /// <summary>
  /// Public fields are set by the static factories or by the parsing constructor. The properties
  /// with private setters (LegacyFormat, OutputHashHex, NeedsResaving, Identity, LoadFailure)
  /// change only inside this class.
  /// </summary>
  public class SignRecord {
    /// <summary>
    /// These element names are the on-disk format. Renaming one makes existing records lose that
    /// field without an error, because lookups by tag return null and the field keeps its default.
    /// </summary>
    private const string ELEM_DOCUMENT_INPUT = "DocumentInput";
    private const string ELEM_SIGNING_TIME = "SigningTime";
    private const string ELEM_SIGNING_CERT_SUBJECT = "SigningCertSubject";
    private const string ELEM_SIGNING_CERT_SERIAL = "SigningCertSerial";
    private const string ELEM_SIGNING_CERT_ID = "SigningCertID";
    private const string ELEM_SIGNING_CERT_STORAGE = "SigningCertStorage";
    private const string ELEM_TIMESTAMP_USED = "TimestampUsed";
    /// <summary>
    /// Attributes on the TimestampUsed element. GetSaveString writes them only when TimeStampUsed
    /// is true, and writes the certificate ones only when the timestamp is not standalone.
    /// </summary>
    private const string ATT_STANDALONE = "standalone";
    private const string ATT_CERT_SUBJECT = "certSubject";
    private const string ATT_CERT_SERIAL = "certSerial";
    private const string ELEM_VISUALIZED = "Visualized";
    /// <summary>
    /// Only read, never written: its presence marks a legacy record. Saving writes SignatureType
    /// instead, so a resaved record no longer has it.
    /// </summary>
    private const string ELEM_PADES = "PAdES";
    private const string ELEM_SIGNATURE_TYPE = "SignatureType";
    private const string ELEM_REASON = "Reason";
    private const string ELEM_LOCATION = "Location";
    private const string ELEM_IDENTITY = "Identity";
    private const string ELEM_OUTPUT_HASH = "OutputHash";

    /// <summary>
    /// Tokens stored in DocumentInput when there is no file path. The constructor maps the
    /// localized texts found in older records to these tokens, and EvaluateInputPlaceholder maps
    /// them back for display.
    /// </summary>
    public const string PLACEHOLDER_FORM_DATA = "{form-data}";
    public const string PLACEHOLDER_DYNAMIC_DOCUMENT = "{dynamic-document}";
    public const string PLACEHOLDER_VERIFICATION_CLAUSE = "{verification-clause}";

    public string DocumentInput; // relevant always. Path to file or one of the placeholders
    /// <summary>
    /// DateTime.MinValue means unknown. GetSaveString then omits the element, and both display
    /// methods show the unknown text.
    /// </summary>
    public DateTime SigningTime = DateTime.MinValue;  // relevant always
    public string SigningCertSubjectCN; // relevant always
    public string SigningCertSerial; // relevant always
    public string SigningCertID; // relevant always
    /// <summary>
    /// Stays Windows unless SaveSignRecord's origin checks match, the standalone factory sets TSA,
    /// or a stored value is parsed. A stored value that fails to parse becomes 0, which is no named
    /// member.
    /// </summary>
    public KeyStorageType SigningCertStorageType = KeyStorageType.Windows; // relevant always

    public bool TimeStampUsed; // relevant always
    public bool TimeStampStandalone; // relevant if TimestampUsed == true
    public string TimeStampCertSubjectCN; // relevant if TimestampUsed == true && TimestampStandalone == false
    public string TimeStampCertSerial; // relevant if TimestampUsed == true && TimestampStandalone == false

    public bool Visualized; // relevant always

    /// <summary>
    /// Set only when the record held the old PAdES element. It is not reset anywhere in this class.
    /// </summary>
    private bool legacyFormat;
    public bool LegacyFormat {
      get {
        return legacyFormat;
      }
      private set {
        legacyFormat = value;
      }
    } // "PAdES" element was added later on, the signature type had to be guessed from "DocumentInput"

    public string Reason; // relevant if can be visual
    public string Location; // relevant if can be visual
    public SignatureType SigType;

    private string outputHashHex;
    public string OutputHashHex {
      get {
        return outputHashHex;
      }
      private set {
        outputHashHex = value;
      }
    } // hash of the output; older records don't have it

    /// <summary>
    /// Set when the constructor changed how a value must be stored: it escaped raw element text, or
    /// it mapped a localized input text to a placeholder. The stored form then differs from what
    /// GetSaveString would write.
    /// </summary>
    private bool needsResaving;
    public bool NeedsResaving {
      get {
        return needsResaving;
      }
      private set {
        needsResaving = value;
      }
    }

    /// <summary>
    /// Set from the current user by the parameterless constructor, or from the stored element by
    /// the parsing one.
    /// </summary>
    private string identity;
    public string Identity {
      get {
        return identity;
      }
      private set {
        identity = value;
      }
    }  // Identity of the one who signed

    /// <summary>
    /// Kept so a record that fails to parse can be written back unchanged by GetSaveString.
    /// </summary>
    private string originalRecord; // the string from which the object was created

    /// <summary>
    /// True when parsing threw. Fields read before the exception keep their values; the rest keep
    /// their defaults.
    /// </summary>
    private bool loadFailure;
    public bool LoadFailure {
      get {
        return loadFailure;
      }
      private set {
        loadFailure = value;
      }
    }

    [Flags]
    public enum KeyStorageType : int {
      Windows = 1,
      SBT = 2,
      QSCD = 4,
      NonQualifiedHWToken = 8,
      HSM = 16,
      TSA = 32,
    }

    //---------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------

    #region Constructor
    public SignRecord() {
      // setup basic attributes
      try {
        // Prefers the application's user name and falls back to the Windows account name. If that
        // throws, the message is logged and Identity stays null.
        Identity = !string.IsNullOrEmpty(Common.UserData?.UserName) ?
          Common.UserData.UserName :
          WindowsIdentity.GetCurrent()?.Name;
      }
      catch (Exception ex) {
        Logger.Log(StringTable.c08f9929d101551add6612a6850e54c32(65112) + ex.Message, Logger.Verbosity.DEFAULT);
      }
    }

    /// <summary>
    /// Does not chain to the parameterless constructor, so Identity comes only from the record. A
    /// null or empty record returns with every default and LoadFailure false.
    /// </summary>
    public SignRecord(string record) {
      if (string.IsNullOrEmpty(record))
        return;

      string sr = null;
      originalRecord = record;
      try {
        bool wasText;
        // Uses the current-user scope. This must match the scope GetSaveString passes to
        // Util.Protect, or saved records cannot be read back.
        sr = Util.Unprotect(record, string.Empty, out wasText, DataProtectionScope.CurrentUser); // decrypt and get text

        // Sanitize complicated characters before even trying to convert to XML
        if (sr != null) {
          // this is to fix a problem where the file for some reason contained just one line unescaped and preceeded with <root>
          if (sr.StartsWith(StringTable.c08f9929d101551add6612a6850e54c32(64032))) {
            // Unescaping leaves the text equal (ignoring case), so the string holds no percent
            // sequences that would decode. The raw values of these four elements are then escaped,
            // e.g. inner text "a&b" becomes "a%26b". NeedsResaving is ORed so any single fix marks
            // the record.
            if (Uri.UnescapeDataString(sr).EqualsIgnoreCase(sr)) {
              // it's one underencoded line!
              bool valueFixed;
              sr = FixUnescapedValueInElement(sr, ELEM_DOCUMENT_INPUT, out valueFixed);
              NeedsResaving |= valueFixed;
              sr = FixUnescapedValueInElement(sr, ELEM_SIGNING_CERT_SUBJECT, out valueFixed);
              NeedsResaving |= valueFixed;
              sr = FixUnescapedValueInElement(sr, ELEM_LOCATION, out valueFixed);
              NeedsResaving |= valueFixed;
              sr = FixUnescapedValueInElement(sr, ELEM_REASON, out valueFixed);
              NeedsResaving |= valueFixed;
            }
          }
        }

        // LoadXml throws on malformed text. The catch below then marks the record as a load
        // failure.
        XmlDocument xs = new XmlDocument();
        xs.LoadXml(sr); // parse XML

        // Compared before the percent-decoding further down, against the localized texts older
        // records stored. Saved records hold the escaped token, e.g. "%7Bform-data%7D", which
        // matches none of these and decodes to "{form-data}" later.
        string input = GetElementStringOrNull(ref xs, ELEM_DOCUMENT_INPUT, null);
        if (Resources.SignRecord_FormData.EqualsIgnoreCase(input)) {
          input = PLACEHOLDER_FORM_DATA;
          NeedsResaving = true;
        }
        else if (Resources.SignRecord_DynamicDocument.EqualsIgnoreCase(input)) {
          input = PLACEHOLDER_DYNAMIC_DOCUMENT;
          NeedsResaving = true;
        }
        else if (Resources.SignRecord_DynamicDocument_VerClause.EqualsIgnoreCase(input)) {
          input = PLACEHOLDER_VERIFICATION_CLAUSE;
          NeedsResaving = true;
        }
        DocumentInput = input;

        // A missing element, or text DateTime.TryParse rejects, yields DateTime.MinValue, because
        // TryParse overwrites its out value on failure.
        SigningTime = GetElementDateTime_Local(ref xs, ELEM_SIGNING_TIME, DateTime.MinValue);
        SigningCertSubjectCN = GetElementStringOrNull(ref xs, ELEM_SIGNING_CERT_SUBJECT, null);
        SigningCertSerial = GetElementStringOrNull(ref xs, ELEM_SIGNING_CERT_SERIAL, null);
        SigningCertID = GetElementStringOrNull(ref xs, ELEM_SIGNING_CERT_ID, null);
        XmlElement storageNode = GetElementNodeOrNull(ref xs, ELEM_SIGNING_CERT_STORAGE);
        if (storageNode != null) {
          // Enum.TryParse overwrites the field even when parsing fails, leaving 0 instead of the
          // Windows default.
          Enum.TryParse(storageNode.InnerText, out SigningCertStorageType);
        }
        XmlElement timestampUsedNode = GetElementNodeOrNull(ref xs, ELEM_TIMESTAMP_USED);
        if (timestampUsedNode != null) {
          Boolean.TryParse(timestampUsedNode.InnerText, out TimeStampUsed);
          if (TimeStampUsed) {
            // GetAttribute returns an empty string for a missing attribute. A missing standalone
            // flag therefore leaves TimeStampStandalone false, and the certificate attributes are
            // read.
            string standalone = timestampUsedNode.GetAttribute(ATT_STANDALONE);
            if (!string.IsNullOrEmpty(standalone)) {
              Boolean.TryParse(standalone, out TimeStampStandalone);
            }
            if (!TimeStampStandalone) {
              TimeStampCertSubjectCN = timestampUsedNode.GetAttribute(ATT_CERT_SUBJECT);
              TimeStampCertSerial = timestampUsedNode.GetAttribute(ATT_CERT_SERIAL);
            }
          }
        }
        // Reads the first Visualized element anywhere in the document. A missing element or
        // unparsable text gives false.
        Visualized = GetElementBool_TrueOnFirstOccurrence(ref xs, ELEM_VISUALIZED);
        XmlElement padesNode = GetElementNodeOrNull(ref xs, ELEM_PADES);
        if (padesNode != null) {
          // Legacy records store only a PAdES flag. True means PAdES, except when the input has an
          // Office extension, which means a detached XAdES signature. False or unparsable text
          // leaves SigType at its default. DocumentInput is still in its stored percent-encoded
          // form at this point.
          LegacyFormat = true;
          bool isPades;
          bool.TryParse(padesNode.InnerText, out isPades);
          if (isPades) {
            SigType = SignatureType.PAdES;
            if (Util.HasOfficeExtension(DocumentInput))
              SigType = SignatureType.XAdES_detached;
          }
        }
        else {
          // Newer records store the enum name. A missing element leaves SigType unchanged; a name
          // that fails to parse sets it to the enum's default.
          string sigType = GetElementStringOrNull(ref xs, ELEM_SIGNATURE_TYPE);
          if (sigType != null)
            Enum.TryParse(sigType, out SigType);
        }
        Reason = GetElementStringOrNull(ref xs, ELEM_REASON);
        Location = GetElementStringOrNull(ref xs, ELEM_LOCATION);

        // Undoes the Uri.EscapeDataString applied in GetSaveString, e.g. "C%3A%5Ca%20b.pdf"
        // becomes "C:\a b.pdf". SigningCertID and the output hash are written unescaped, so they
        // are not decoded here.
        if (!string.IsNullOrWhiteSpace(DocumentInput))
          DocumentInput = Uri.UnescapeDataString(DocumentInput);
        if (!string.IsNullOrWhiteSpace(SigningCertSubjectCN))
          SigningCertSubjectCN = Uri.UnescapeDataString(SigningCertSubjectCN);
        if (!string.IsNullOrWhiteSpace(SigningCertSerial))
          SigningCertSerial = Uri.UnescapeDataString(SigningCertSerial);
        if (!string.IsNullOrWhiteSpace(Reason))
          Reason = Uri.UnescapeDataString(Reason);
        if (!string.IsNullOrWhiteSpace(Location))
          Location = Uri.UnescapeDataString(Location);
        // A record without an Identity element leaves Identity null, because this constructor
        // never looks up the current user.
        Identity = GetElementStringOrNull(ref xs, ELEM_IDENTITY, null);
        if (!string.IsNullOrEmpty(Identity)) {
          Identity = Uri.UnescapeDataString(Identity);
        }
        // Older records lack this element, so the hash stays null.
        OutputHashHex = GetElementStringOrNull(ref xs, ELEM_OUTPUT_HASH, null);
      }
      catch (Exception ex) {
        // the record is broken, mark it so that it is saved back unchanged
        LoadFailure = true;

        // The raw unprotected text goes only to the debug log; the exception details go to the
        // normal log.
        Logger.Log(StringTable.c08f9929d101551add6612a6850e54c32(65234), Logger.Verbosity.DEFAULT);
        Logger.DebugLog(StringTable.c08f9929d101551add6612a6850e54c32(4368) + sr);
        Logger.Log(string.Format(StringTable.c08f9929d101551add6612a6850e54c32(19504), ex), Logger.Verbosity.DEFAULT);
      }
    }
    #endregion

    #region misc functions

#pragma warning disable S1144

    private string ReplacePlaceholderInputWithEmpty(string cs) {
      int i = 0;
      StringBuilder temp = new StringBuilder();
      while (i < cs.Length) {
        int start = cs.IndexOf(StringTable.c08f9929d101551add6612a6850e54c32(64024), i);
        if (start > 0) {
          // found one, focus on characters up to and including it
          temp.Append(cs.Substring(i, start - i + 1));
          i = start + 1;
        }
        int end = cs.IndexOf(StringTable.c08f9929d101551add6612a6850e54c32(64027), i);
        if (end > 0) {
          string complicated = cs.Substring(start, end);
          // escape whatever complicated stuff we found
          temp.Append(Uri.EscapeDataString(complicated));
          i = end + 1;
        }
      }

      return temp.ToString();
    }

    private bool IsComplicatedStringEncoded(string cs) {
      if (string.IsNullOrWhiteSpace(cs))
        return false;

      if (cs.Contains(StringTable.c08f9929d101551add6612a6850e54c32(41764)) || cs.Contains(StringTable.c08f9929d101551add6612a6850e54c32(3243)) || cs.Contains(StringTable.c08f9929d101551add6612a6850e54c32(8162)))
        return true;

      return false;
    }
#pragma warning restore S1144

    #endregion
    #region Utils

    /// <summary>
    /// Finds the first opening and closing tag for the element, built from table strings around the
    /// name. It escapes the text between them and substitutes it when escaping changed it, e.g. "x
    /// y" becomes "x%20y" and valueFixed is true. Empty input, a missing tag, or text that escaping
    /// leaves equal returns the string unchanged with valueFixed false.
    /// </summary>
    public string FixUnescapedValueInElement(string xmlString, string elementName, out bool valueFixed) {
      if (!string.IsNullOrWhiteSpace(xmlString)) {
        string openElement = StringTable.c08f9929d101551add6612a6850e54c32(64032) + elementName + StringTable.c08f9929d101551add6612a6850e54c32(64024);
        string closeElement = StringTable.c08f9929d101551add6612a6850e54c32(64027) + elementName + StringTable.c08f9929d101551add6612a6850e54c32(64024);
        int open = xmlString.IndexOf(openElement);
        if (open >= 0) {
          int close = xmlString.IndexOf(closeElement, open);
          if (open >= 0 && close > open) {
            int innerStart = open + openElement.Length;
            int innerLength = close - innerStart;
            string innerText = xmlString.Substring(innerStart, innerLength);
            string escapedInnerText = Uri.EscapeDataString(innerText);
            if (!innerText.EqualsIgnoreCase(escapedInnerText)) {
              valueFixed = true;
              return xmlString.Replace(innerText, escapedInnerText);
            }
          }
        }
      }
      valueFixed = false;
      return xmlString;
    }

    /// <summary>
    /// Each call appends a new entry, so saving the same record twice stores it twice. A null or
    /// empty save string writes nothing.
    /// </summary>
    public void Save() {
      try {
        string strToSave = GetSaveString();
        if (!string.IsNullOrEmpty(strToSave)) {
          string file = SignRecordsManager.GetRecordFile();
          File.AppendAllText(file, strToSave, Encoding.UTF8);
          // try set file hidden
          try {
            // Hiding the file is best effort. A failure here is ignored and does not undo the
            // append.
            File.SetAttributes(file, File.GetAttributes(file) | FileAttributes.Hidden);
          }
          catch (Exception) { }
        }
      }
      catch (Exception ex) {
        // Errors are logged and not rethrown, so callers cannot tell whether the entry was
        // written.
        Logger.Log(StringTable.c08f9929d101551add6612a6850e54c32(64035) + ex.ToString(), Logger.Verbosity.DEFAULT);
      }
    }

    /// <summary>
    /// Returns the first element with that tag in document order, at any depth, or null when there
    /// is none.
    /// </summary>
    private XmlElement GetElementNodeOrNull(ref XmlDocument xmlDoc, string elementName) {
      if (xmlDoc == null || string.IsNullOrEmpty(elementName))
        return null;

      XmlNodeList xlst = xmlDoc.GetElementsByTagName(elementName);
      if (xlst == null || xlst.Count == 0)
        return null;

      return (XmlElement)xlst[0];
    }
    /// <summary>
    /// A missing element returns defaultValue. Present but unparsable text gives false, because
    /// TryParse overwrites result.
    /// </summary>
    private bool GetElementBool_TrueOnFirstOccurrence(ref XmlDocument xmlDoc, string elementName, bool defaultValue = false) {
      bool result = defaultValue;
      XmlElement node = GetElementNodeOrNull(ref xmlDoc, elementName);
      if (node != null)
        Boolean.TryParse(node.InnerText, out result);

      return result;
    }

    /// <summary>
    /// Applies RevertStrConvention to undo EscapeStrConventions, which was applied when writing.
    /// </summary>
    private string GetElementStringOrNull(ref XmlDocument xmlDoc, string elementName, string defaultValue = null) {
      XmlElement node = GetElementNodeOrNull(ref xmlDoc, elementName);
      if (node != null)
        return RevertStrConvention(node.InnerText);

      return defaultValue;
    }
    /// <summary>
    /// DateTime.TryParse uses the current culture. ToLocalTime treats a value of unspecified kind
    /// as UTC, which matches GetSaveString writing the time with ToUniversalTime.
    /// </summary>
    private DateTime GetElementDateTime_Local(ref XmlDocument xmlDoc, string elementName, DateTime defaultValue) {
      DateTime result = defaultValue;
      XmlElement node = GetElementNodeOrNull(ref xmlDoc, elementName);
      if (node != null) {
        if (DateTime.TryParse(node.InnerText, out result)) {
          // stored in UTC, convert to local
          result = result.ToLocalTime();
        }
      }
      return result;
    }

    /// <summary>
    /// Empty inner text writes no element at all, so empty fields read back as missing (null or
    /// default). The attribute is written only when both its name and value are non-empty. The
    /// attribute value and the text both pass through EscapeStrConventions.
    /// </summary>
    private void AddElementToStringBuilder(ref StringBuilder sb, string elementName, string innerText, string attName = null, string attValue = null) {
      if (sb == null || string.IsNullOrEmpty(elementName) || string.IsNullOrEmpty(innerText))
        return;

      if (!string.IsNullOrEmpty(attName) && !string.IsNullOrEmpty(attValue)) {
        // write the element with an attribute
        sb.Append(StringTable.c08f9929d101551add6612a6850e54c32(64032) + elementName + StringTable.c08f9929d101551add6612a6850e54c32(4368) + attName + StringTable.c08f9929d101551add6612a6850e54c32(64106) + EscapeStrConventions(attValue) + StringTable.c08f9929d101551add6612a6850e54c32(64111) + EscapeStrConventions(innerText) + StringTable.c08f9929d101551add6612a6850e54c32(64027) + elementName + StringTable.c08f9929d101551add6612a6850e54c32(64024));
      } else {
        // no attribute to write
        sb.Append(StringTable.c08f9929d101551add6612a6850e54c32(64032) + elementName + StringTable.c08f9929d101551add6612a6850e54c32(64024) + EscapeStrConventions(innerText) + StringTable.c08f9929d101551add6612a6850e54c32(64027) + elementName + StringTable.c08f9929d101551add6612a6850e54c32(64024));
      }
    }

    /// <summary>
    /// Writes each key of the collection as an attribute. A null or empty collection gives a plain
    /// element, as for TimestampUsed when no timestamp was used.
    /// </summary>
    private void AddElementToStringBuilder(ref StringBuilder sb, string elementName, string innerText, NameValueCollection atts) {
      if (sb == null || string.IsNullOrEmpty(elementName) || string.IsNullOrEmpty(innerText))
        return;

      sb.Append(StringTable.c08f9929d101551add6612a6850e54c32(64032) + elementName);
      if (atts != null) {
        foreach (string key in atts) {
          sb.Append(StringTable.c08f9929d101551add6612a6850e54c32(4368) + key + StringTable.c08f9929d101551add6612a6850e54c32(64106) + EscapeStrConventions(atts[key]) + StringTable.c08f9929d101551add6612a6850e54c32(8162));
        }
      }
      sb.Append(StringTable.c08f9929d101551add6612a6850e54c32(64024) + EscapeStrConventions(innerText) + StringTable.c08f9929d101551add6612a6850e54c32(64027) + elementName + StringTable.c08f9929d101551add6612a6850e54c32(64024));
    }

    /// <summary>
    /// Swaps two marker strings for substitutes so stored values cannot break the element markup.
    /// RevertStrConvention must stay its exact inverse, or read values change.
    /// </summary>
    private string EscapeStrConventions(string str) {
      if (string.IsNullOrEmpty(str))
        return str;
      return str.Replace(StringTable.c08f9929d101551add6612a6850e54c32(64032), StringTable.c08f9929d101551add6612a6850e54c32(64116)).Replace(StringTable.c08f9929d101551add6612a6850e54c32(64024), StringTable.c08f9929d101551add6612a6850e54c32(64125));
    }
    private string RevertStrConvention(string str) {
      if (string.IsNullOrEmpty(str))
        return str;
      return str.Replace(StringTable.c08f9929d101551add6612a6850e54c32(64116), StringTable.c08f9929d101551add6612a6850e54c32(64032)).Replace(StringTable.c08f9929d101551add6612a6850e54c32(64125), StringTable.c08f9929d101551add6612a6850e54c32(64024));
    }

    public string GetSaveString() {
      if (LoadFailure) {
        // A broken record is written back as its original raw text. The entry terminator is added
        // only if the text lacks it, so entries stay delimited.
        if (!string.IsNullOrEmpty(originalRecord) && !originalRecord.EndsWith(StringTable.c08f9929d101551add6612a6850e54c32(24550)))
          return originalRecord + StringTable.c08f9929d101551add6612a6850e54c32(24550);
        else
          return originalRecord;
      } else {
        try {
          StringBuilder sr = new StringBuilder();

          AddElementToStringBuilder(ref sr, ELEM_DOCUMENT_INPUT, Uri.EscapeDataString(Util.StringOrEmpty(DocumentInput)));
          // Omitted when unknown. Otherwise stored in UTC with a fixed format that
          // GetElementDateTime_Local parses and converts back to local time.
          if (SigningTime.CompareTo(DateTime.MinValue) > 0)
            AddElementToStringBuilder(ref sr, ELEM_SIGNING_TIME, SigningTime.ToUniversalTime().ToString(StringTable.c08f9929d101551add6612a6850e54c32(64184)));
          // A standalone timestamp has no signing certificate, so the timestamp certificate's
          // values are stored in the signing fields. For example, TS subject "X" with a null
          // signing subject stores "X". Reloading then puts "X" in SigningCertSubjectCN, because
          // standalone records never read the timestamp attributes.
          AddElementToStringBuilder(ref sr, ELEM_SIGNING_CERT_SUBJECT, Uri.EscapeDataString(Util.StringOrEmpty(TimeStampStandalone ? (TimeStampCertSubjectCN ?? SigningCertSubjectCN) : SigningCertSubjectCN)));
          AddElementToStringBuilder(ref sr, ELEM_SIGNING_CERT_SERIAL, Uri.EscapeDataString(Util.StringOrEmpty(TimeStampStandalone ? (TimeStampCertSerial ?? SigningCertSerial) : SigningCertSerial)));
          AddElementToStringBuilder(ref sr, ELEM_SIGNING_CERT_ID, Util.StringOrEmpty(SigningCertID));
          // The enum name is written so the constructor's Enum.TryParse can read it back. A
          // combined value would be written as a comma-separated list of names.
          AddElementToStringBuilder(ref sr, ELEM_SIGNING_CERT_STORAGE, SigningCertStorageType.ToString());
          NameValueCollection atts = new NameValueCollection();
          if (TimeStampUsed) {
            atts.Add(ATT_STANDALONE, TimeStampStandalone.ToString());
            if (!TimeStampStandalone) {
              if (TimeStampCertSubjectCN != null)
                atts.Add(ATT_CERT_SUBJECT, TimeStampCertSubjectCN);
              if (TimeStampCertSerial != null)
                atts.Add(ATT_CERT_SERIAL, TimeStampCertSerial);
            }
          }
          AddElementToStringBuilder(ref sr, ELEM_TIMESTAMP_USED, TimeStampUsed.ToString(), atts);
          AddElementToStringBuilder(ref sr, ELEM_VISUALIZED, Visualized.ToString());

          AddElementToStringBuilder(ref sr, ELEM_SIGNATURE_TYPE, SigType.ToString());

          AddElementToStringBuilder(ref sr, ELEM_REASON, Uri.EscapeDataString(Util.StringOrEmpty(Reason)));
          AddElementToStringBuilder(ref sr, ELEM_LOCATION, Uri.EscapeDataString(Util.StringOrEmpty(Location)));
          AddElementToStringBuilder(ref sr, ELEM_IDENTITY, Uri.EscapeDataString(Util.StringOrEmpty(Identity)));
          AddElementToStringBuilder(ref sr, ELEM_OUTPUT_HASH, OutputHashHex);

          // finish, return it if there was anything
          if (sr.Length > 0)
            return Util.Protect(string.Format(StringTable.c08f9929d101551add6612a6850e54c32(64567), StringTable.c08f9929d101551add6612a6850e54c32(64596), sr.ToString()), string.Empty, DataProtectionScope.CurrentUser) + StringTable.c08f9929d101551add6612a6850e54c32(24550);
        }
        catch (Exception ex) {
          Logger.Log(StringTable.c08f9929d101551add6612a6850e54c32(64617) + ex.ToString(), Logger.Verbosity.DEFAULT);
        }
      }

      return null;
    }
    #endregion

    #region Static functions

    /// <summary>
    /// Util.CheckInitialized runs first. Null signing properties are logged and return null. Any
    /// later exception is also logged and returns null, so null means that no record exists. The
    /// record is returned whether or not history logging saved it.
    /// </summary>
    public static SignRecord SaveSignRecord(List<string> files, TElX509Certificate cert, SignatureProperties sigProps, string signedFile) {
      Util.CheckInitialized();

      if (sigProps == null) {
        Logger.Log(StringTable.c08f9929d101551add6612a6850e54c32(64688), Logger.Verbosity.DEFAULT);
        return null;
      }

      try {
        SignRecord sr = new SignRecord();
        // set up time
        if (sigProps.AddTimestamp) {
          // if timestamp, take the last accessed TS time or current time
          DateTime tsTime = Common.Signer?.LastTSResponseAttributes?.LocalTime ?? DateTime.Now;
          sr.SigningTime = tsTime == DateTime.MinValue ? DateTime.Now : tsTime;
        } else {
          // CompareTo returns 1 only when SignatureTime is after DateTime.MinValue, so an unset
          // time falls back to the current time.
          if (sigProps.SignatureTime.CompareTo(DateTime.MinValue) == 1)  // if the SP doesn't have it specified, use current time
            sr.SigningTime = sigProps.SignatureTime;
          else
            sr.SigningTime = DateTime.Now;
        }

        // A null or empty list becomes the dynamic-document placeholder; otherwise the paths are
        // joined with a table separator. The single-input overload wraps even a null input in a
        // one-item list, which gives an empty DocumentInput instead.
        sr.DocumentInput = files == null || files.Count == 0 ? PLACEHOLDER_DYNAMIC_DOCUMENT : string.Join(StringTable.c08f9929d101551add6612a6850e54c32(18604), files);
        sr.SigType = sigProps.SigType;
        sr.Reason = sigProps.Reason;
        sr.Location = sigProps.Locality;

        if (cert != null) {
          // Bytes become dash-separated hex, e.g. {0x0A, 0xFF} gives "0A-FF".
          sr.SigningCertSerial = BitConverter.ToString(cert.SerialNumber);
          sr.SigningCertSubjectCN = cert.SubjectName.CommonName;
          sr.SigningCertID = cert.CreateCertificateID();
          // Storage is classified only when GetSkipCertOriginCheck returns false. The checks run
          // in order: native HSM or eToken gives HSM, then QSCD, then any hardware gives
          // NonQualifiedHWToken. With no match the type stays Windows.
          if (RegistrySettings.DocumentSignatures.GetSkipCertOriginCheck(out bool skip) == false) {
            if (cert.IsFromNativeHSM() || cert.IsFromEToken())
              sr.SigningCertStorageType = KeyStorageType.HSM;
            else if (cert.IsQualifiedOnQSCD())
              sr.SigningCertStorageType = KeyStorageType.QSCD;
            else if (cert.IsOnHardware(out bool hardware))
              sr.SigningCertStorageType = KeyStorageType.NonQualifiedHWToken;
          }
          else {
            Logger.Log(StringTable.c08f9929d101551add6612a6850e54c32(64794), Logger.Verbosity.DEFAULT);
          }
        }

        sr.TimeStampUsed = sigProps.AddTimestamp;
        if (sigProps.AddTimestamp) {
          // Copies the certificate details from the signer's last timestamp response. Without one,
          // timestamp use is still recorded but the certificate fields stay null.
          if (Common.Signer?.LastTSResponseAttributes != null) {
            sr.TimeStampCertSubjectCN = Common.Signer.LastTSResponseAttributes.SubjectCN;
            sr.TimeStampCertSerial = Common.Signer.LastTSResponseAttributes.CertSerial;
          }
        }

        sr.Visualized = sigProps.VisSignRect != null;

        // save output file hash if exists
        if (!string.IsNullOrEmpty(signedFile)) {
          // The SHA-256 hash of the signed output, kept as hex in OutputHashHex.
          FileProperties outProps = new FileProperties(signedFile, HashAlg.SHA256);
          sr.OutputHashHex = outProps.HashHex;
        }

        // save the record
        if (RegistrySettings.LogSignaturesHistory)
          sr.Save();

        return sr;
      }
      catch (Exception ex) {
        Logger.Log(StringTable.c08f9929d101551add6612a6850e54c32(64911) + ex.ToString(), Logger.Verbosity.DEFAULT);
      }
      return null;
    }

    public static SignRecord SaveSignRecord ( string input, TElX509Certificate cert, SignatureProperties sigProps, string signedFile ) { 
      return SaveSignRecord ( new List < string > () { input }, cert, sigProps, signedFile);
    }

    /// <summary>
    /// Has no signing certificate: storage is TSA, and both timestamp flags are set to true.
    /// Without a last timestamp response, SigningTime stays DateTime.MinValue and the timestamp
    /// certificate fields stay null. GetSaveString writes the timestamp certificate values into the
    /// signing certificate elements.
    /// </summary>
    public static SignRecord SaveSignRecord_StandaloneTimeStamp ( List <string> inputFiles, SignatureProperties sigProps, string timestampedFile ) {
      Util.CheckInitialized ( );
      try {
        SignRecord sr = new SignRecord ( ) {
          SigningCertStorageType = KeyStorageType.TSA
        };
        sr.DocumentInput = inputFiles == null || inputFiles.Count == 0 ? PLACEHOLDER_DYNAMIC_DOCUMENT : string.Join ( StringTable.c08f9929d101551add6612a6850e54c32(34579), inputFiles );
        sr.TimeStampUsed = true;
        sr.TimeStampStandalone = true;
        
        if ( sigProps != null )
          sr.SigType = sigProps.SigType;

        if ( Common.Signer?.LastTSResponseAttributes != null ) {
          sr.SigningTime = Common.Signer.LastTSResponseAttributes.LocalTime;
          sr.TimeStampCertSubjectCN = Common.Signer.LastTSResponseAttributes.SubjectCN;
          sr.TimeStampCertSerial = Common.Signer.LastTSResponseAttributes.CertSerial;
        }

        // save output file hash if exists
        if ( timestampedFile != null ) {
          FileProperties outProps = new FileProperties( timestampedFile, HashAlg.SHA256 );
          sr.OutputHashHex = outProps.HashHex;
        }

        // save the record
        if ( RegistrySettings.LogSignaturesHistory == true )
          sr.Save( );

        return sr;
      }
      catch ( Exception ex ) {
        Logger.Log ( StringTable.c08f9929d101551add6612a6850e54c32(64968) + ex.ToString ( ), Logger.Verbosity.DEFAULT );
      }

      return null;
    }

    public static SignRecord SaveSignRecord_StandaloneTimeStamp ( string inputFile, SignatureProperties sigProps, string timestampedFile ) { 
      return SaveSignRecord_StandaloneTimeStamp ( new List < string > () { inputFile }, sigProps, timestampedFile); 
    }

    #endregion

    #region Outstream

    public ListViewItem ToListViewItem() {
      // The certificate column is the subject name, or the unknown text, with the serial appended
      // between two table strings when one exists.
      string cert = string.IsNullOrEmpty(SigningCertSubjectCN) ? Resources.Unknown_Masculinum : SigningCertSubjectCN;
      if (!string.IsNullOrWhiteSpace(SigningCertSerial)) {
        cert += StringTable.c08f9929d101551add6612a6850e54c32(5546) + SigningCertSerial + StringTable.c08f9929d101551add6612a6850e54c32(4075);
      }

#pragma warning disable S3358 // Ternary operators should not be nested
      string input = EvaluateInputPlaceholder();

      // The column order is time, input, certificate, timestamp mark, type, visual mark, reason,
      // location and identity, the same order ToCSVRow writes.
      var item = new ListViewItem(new string[] {
        SigningTime.Equals(DateTime.MinValue) ? Resources.Unknown_Masculinum : SigningTime.ToString( Resources.Format_DateTime_HM ),
        string.IsNullOrEmpty ( input ) ? Resources.Unknown_Masculinum : input,
        cert,
        TimeStampUsed ? TimeStampStandalone ? Resources.SignRecord_StandaloneTimeStamp : Resources.CheckMark : "",
        SignatureTypeToLocalizedString ( SigType ),
        Visualized ? Resources.CheckMark : "",
        Util.StringOrEmpty(Reason),
        Util.StringOrEmpty(Location),
        Util.StringOrEmpty(Identity)
      });
#pragma warning restore S3358 // Ternary operators should not be nested

      // Sets the text colour by storage type. Windows, TSA, 0 and combined values keep the default
      // colour.
      switch (SigningCertStorageType) {
        case KeyStorageType.NonQualifiedHWToken:
            item.ForeColor = Constants.Colors.LVI_NONQSCD;
            break;
        case KeyStorageType.QSCD:
            item.ForeColor = Constants.Colors.LVI_QSCD;
            break;
        case KeyStorageType.SBT:
            item.ForeColor = Constants.Colors.LVI_BLUETOOTH;
            break;
        case KeyStorageType.Windows:
            item.Tag = SigningCertSerial;
            break;
        case KeyStorageType.HSM:
            item.ForeColor = Constants.Colors.LVI_HSM;
            break;
        default:
            break;
      }

      item.Tag = this; // override whatever was previously set as tag, the record object is more important here

      return item;
    }

    public string ToCSVRow() {
      string cert = string.IsNullOrEmpty(SigningCertSubjectCN) ? Resources.Unknown_Masculinum : SigningCertSubjectCN;
      if (!string.IsNullOrWhiteSpace(SigningCertSerial)) {
        cert += StringTable.c08f9929d101551add6612a6850e54c32(5546) + SigningCertSerial + StringTable.c08f9929d101551add6612a6850e54c32(4075);
      }

      string input = EvaluateInputPlaceholder();

      StringBuilder sb = new StringBuilder();
      // Writes the same nine values as ToListViewItem, separated by a table string, with the
      // identity last and no separator after it.
      sb.Append ( SigningTime.Equals ( DateTime.MinValue ) ? Resources.Unknown_Masculinum : SigningTime.ToString( Resources.Format_DateTime_HM ) ); sb.Append ( StringTable.c08f9929d101551add6612a6850e54c32(65043) );
      sb.Append ( string.IsNullOrEmpty ( input ) ? Resources.Unknown_Masculinum : input ); sb.Append ( StringTable.c08f9929d101551add6612a6850e54c32(65043) );
      sb.Append ( cert ); sb.Append ( StringTable.c08f9929d101551add6612a6850e54c32(65043) );
      sb.Append ( TimeStampUsed ? TimeStampStandalone ? Resources.SignRecord_StandaloneTimeStamp : Resources.CheckMark : "" ); sb.Append ( StringTable.c08f9929d101551add6612a6850e54c32(65043) );
      sb.Append ( SignatureTypeToLocalizedString(SigType) ); sb.Append ( StringTable.c08f9929d101551add6612a6850e54c32(65043) );
      sb.Append ( Visualized ? Resources.CheckMark : string.Empty ); sb.Append ( StringTable.c08f9929d101551add6612a6850e54c32(65043) );
      sb.Append ( Util.StringOrEmpty(Reason) ); sb.Append ( StringTable.c08f9929d101551add6612a6850e54c32(65043) );
      sb.Append ( Util.StringOrEmpty(Location) ); sb.Append ( StringTable.c08f9929d101551add6612a6850e54c32(65043) );
      sb.Append ( Util.StringOrEmpty(Identity)?? "");

      return sb.ToString ( );
    }

    /// <summary>
    /// Compares case-sensitively, so only the exact tokens are replaced with localized text. Any
    /// other value, including a file path, is returned unchanged.
    /// </summary>
    public string EvaluateInputPlaceholder() {
      if (DocumentInput == null)
        return null;

      if (PLACEHOLDER_DYNAMIC_DOCUMENT.Equals(DocumentInput))
        return Resources.SignRecord_DynamicDocument;
      if (PLACEHOLDER_FORM_DATA.Equals(DocumentInput))
        return Resources.SignRecord_FormData;
      if (PLACEHOLDER_VERIFICATION_CLAUSE.Equals(DocumentInput))
        return Resources.SignRecord_DynamicDocument_VerClause;

      return DocumentInput;
    }

    /// <summary>
    /// Any type not listed here, including the enum's default, maps to the default localized text.
    /// </summary>
    public static string SignatureTypeToLocalizedString(SignatureType type) {
      if (type == SignatureType.PAdES)
        return Resources.SignLog_Type_PAdES;
      if (type == SignatureType.CAdES)
        return Resources.SignLog_Type_CAdES;
      if (type == SignatureType.CAdES_detached)
        return Resources.SignLog_Type_CAdES_detached;
      if (type == SignatureType.XAdES_detached)
        return Resources.SignLog_Type_XAdES_detached;
      if (type == SignatureType.XAdES_enveloped)
        return Resources.SignLog_Type_XAdES_enveloped;
      if (type == SignatureType.XAdES_enveloping)
        return Resources.SignLog_Type_XAdES_enveloping;
      if (type == SignatureType.ASiC_XAdES)
        return Resources.SignLog_Type_ASiC_XAdES;
      if (type == SignatureType.ASiC_CAdES)
        return Resources.SignLog_Type_ASiC_CAdES;
      if (type == SignatureType.ASiC_timestamp)
        return Resources.SignLog_Type_ASiC_TS;

      return Resources.SignLog_Type_Default;
    }

    /// <summary>
    /// Compares ignoring case, unlike EvaluateInputPlaceholder's exact match. Null returns false.
    /// </summary>
    public bool HasInputPlaceholder() {
      if (DocumentInput == null)
        return false;

      if (DocumentInput.EqualsIgnoreCase(PLACEHOLDER_DYNAMIC_DOCUMENT) ||
        DocumentInput.EqualsIgnoreCase(PLACEHOLDER_FORM_DATA) ||
        DocumentInput.EqualsIgnoreCase(PLACEHOLDER_VERIFICATION_CLAUSE)
      )
        return true;

      return false;
    }
    #endregion
  }
  #endregion

}
