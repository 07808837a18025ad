/*
 * Holds one signing profile: the certificate it signs with, its visible signature settings (image,
 * header and text), reason and location, and whether and where a timestamp is added. The XML
 * constructor reads a profile element, and ToXml writes one back. While reading, older layouts set
 * NeedsResaving so the caller can store the current layout; these include a top-level Reason or
 * Location, the legacy timestamp attribute, the old original-path attribute and an unusable
 * creation time. The Signature or StandaloneTimeStamp element decides Type, and only the Signature
 * form stores a certificate hash, which ResolveCertificate turns into a certificate through the
 * HSM service or the local certificate store. A per-profile folder derived from ID holds
 * downloaded signature images and is removed by DeleteHomeFolderDataDirectory.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.HSM;
using QuameLor.Core.Logging;
using QuameLor.Core.Properties;
using SBCustomCertStorage;
using SBX509;

namespace QuameLor.Core.SigningProfiles
{
    /// <summary>
    /// Represents one record in the signing profile table.
    /// </summary>
    public class SigningProfile
    {
        /// <summary>
        /// Written to the lastUpdatedBy attribute as the member name. When that attribute is
        /// missing or cannot be parsed, the loader keeps the field default, User.
        /// </summary>
        public enum eLastUpdatedBy
        {
            Wizard,
            User
        }

        /// <summary>
        /// Value stored in User for a machine-wide profile. ForAll compares User with it as a whole
        /// string, so it is not treated as a wildcard pattern.
        /// </summary>
        public const string FOR_ALL_USERS = "*";

        /// <summary>
        /// Root element name that ToXml creates. The loading constructor accepts any element and
        /// does not check its name.
        /// </summary>
        public const string NODE_SIGNINGPROFILE = "SigningProfile";
        /// <summary>
        /// Used as an element name despite the ATTR prefix. ToXml appends an empty Default child,
        /// and the loader treats the presence of any Default element beneath the profile as
        /// IsDefault. ReadOnly works the same way.
        /// </summary>
        private const string ATTR_DEFAULT = "Default";
        private const string NODE_SIGNATURE = "Signature";
        private const string NODE_VISUALIZATION = "Visualization";
        private const string NODE_IMAGE = "Image";
        private const string NODE_HEADER = "Header";
        private const string NODE_TEXT = "Text";
        private const string NODE_TIMESTAMP = "TimeStamp";
        private const string NODE_URL = "URL";
        private const string NODE_USER = "User";
        private const string NODE_PASSWORD = "Password";
        private const string NODE_REASON = "Reason";
        private const string NODE_LOCATION = "Location";
        /// <summary>
        /// When a profile has no Signature element, finding this element makes it a
        /// StandaloneTimeStamp profile: AddTimeStamp is set and the TSA settings are read from
        /// inside it.
        /// </summary>
        private const string NODE_STANDALONE_TIMESTAMP = "StandaloneTimeStamp"; //!< Samostatny casove razitko (bez podepisovani)

        private const string ATTR_READ_ONLY = "ReadOnly";
        private const string ATTR_ALIAS = "alias";
        private const string ATTR_ID = "id";
        private const string ATTR_USER = "user";
        private const string ATTR_CREATED = "created";
        private const string ATTR_LAST_UPDATED_BY = "lastUpdatedBy";
        private const string ATTR_COPIED_FROM = "copiedFrom";
        private const string ATTR_HASH = "hash";
        /// <summary>
        /// Legacy timestamp flag kept as an attribute on the Signature element. The loader still
        /// reads it and requests a resave, while ToXml writes a TimeStamp element instead.
        /// </summary>
        [Obsolete("Pouziva se jako samostatny element")]
        private const string NODE_TIMESTAMP_CHECKBOX = "timestamp";
        private const string ATTR_PADES = "pades";
        private const string ATTR_IMAGE = "image";
        private const string ATTR_USE = "use";
        /// <summary>
        /// Older name of the image source attribute. When it holds a non-blank value, the loader
        /// prefers it over originalPath and requests a resave, so ToXml rewrites the value under
        /// originalPath.
        /// </summary>
        private const string ATTR_ORIGINAL_PATH_OLD = "original-path";
        private const string ATTR_ORIGINAL_PATH = "originalPath";
        /// <summary>
        /// Like created, the updated attribute stores DateTime ticks as a decimal string.
        /// </summary>
        private const string ATTR_LAST_UPDATED = "updated";

        /// <summary>
        /// Indikuje, zda se bude tento podpis pouzivat uplne vsude (pocitac).
        /// </summary>
        public bool ForAll { get { return User != null && User.Equals(FOR_ALL_USERS); } }

        /// <summary>
        /// Zda je profil prirazen k aktualnimu uzivateli
        /// </summary>
        public bool AvailableToCurrentUser
        {
            // A profile is available when it is for all users, when both the current user name and
            // User are empty, or when the two match exactly (string.Equals is ordinal and
            // case-sensitive). For example, UserName "userA" with User "userA" gives true.
            // UserName " " with User "" gives false, because the whitespace name is neither empty
            // nor usable for matching. Without Common.UserData even a for-all profile is
            // unavailable.
            get
            {
                if (Common.UserData == null) return false;
                if (ForAll) return true;
                var nameIsNull = string.IsNullOrEmpty(Common.UserData.UserName) && string.IsNullOrEmpty(User);
                var userNamesMatch = !string.IsNullOrWhiteSpace(Common.UserData.UserName) &&
                                     Common.UserData.UserName.Equals(User);
                return nameIsNull || userNamesMatch;
            }
        }

        /// <summary>
        /// Indikuje, zda ID profilu je GUID.
        /// </summary>
        public bool IdIsGuid
        {
            // IDs read from XML are taken verbatim from the id attribute, so this tells GUID-style
            // IDs apart from any other stored value.
            get
            {
                Guid guid;
                return ID != null && Guid.TryParse(ID, out guid);
            }
        }

        /// <summary>
        /// Indikuje, zda profil muze byt pouzivan pri podepisovani.
        /// </summary>
        public enum SigningProfileType
        {
            /// <summary>
            /// Signature profiles are stored under a Signature element with certificate and
            /// visualization data. StandaloneTimeStamp profiles store only TSA settings, and
            /// ResolveCertificate returns null for them. Signature is the enum default, so a
            /// profile loaded without either element stays of this type.
            /// </summary>
            Signature,
            StandaloneTimeStamp
        };

        /// <summary>
        /// Typ obrazku vizualizace.
        /// </summary>
        public enum ImageType
        {
            /// <summary>
            /// Kind of visualization image, chosen by GetImageType from the value held in
            /// SignatureImageFile.
            /// </summary>
            Default,
            FromSettings,
            Custom
        };

        /// <summary>
        /// Vytvori novy profil (ID a datum je automaticky vygenerovan).
        /// </summary>
        /// <param name="forUser">Jmeno uzivatele, pro ktereho bude profil dostupny. Lze pouzit konstantu <see cref="FOR_ALL_USERS"/></param>
        public SigningProfile(string forUser)
        {
            Util.CheckInitialized();
            // A new profile gets a fresh GUID string as ID and the current UTC time as CreatedUTC.
            // UpdatedUTC is left null, and visualization and timestamp settings keep their field
            // defaults: UseImage, UseHeader and UseText are true, while Visualize and AddTimeStamp
            // are false.
            User = Util.StringOrEmpty(forUser);
            CreatedUTC = DateTime.UtcNow;
            ID = Util.CreateGUIDString(true);
        }

        /// <summary>
        /// Loads with no error dialogs and no parent window: the predicate built from showError
        /// answers false. A certificate lookup that throws in the HSM path is therefore rethrown by
        /// ResolveCertificate and propagates out of this constructor.
        /// </summary>
        public SigningProfile(XmlElement el, bool resolveCert)
            : this(el, resolveCert, false, null)
        {
        }

        /// <summary>
        /// Reads a profile element. With resolveCert the certificate is looked up during loading;
        /// showError becomes the answer for every error kind the lookup reports, and errorParent
        /// owns any dialog shown.
        /// </summary>
        public SigningProfile(XmlElement el, bool resolveCert, bool showError, IWin32Window errorParent)
        {
            // These flags record that Reason or Location appeared as direct children of the
            // profile element. Those values then win over copies under Signature, which are read
            // later only when the flags are still false.
            var hasReasonNode = false;
            var hasLocationNode = false;
            // The doubled braces print one "{" that opens a log block. Indent here and Unindent in
            // the finally keep the log nesting balanced even when loading throws or returns early.
            Logger.Log($@"SigningProfile(el,{resolveCert}) {{", Logger.Verbosity.DEFAULT);
            Logger.Indent();

            try
            {
                Util.CheckInitialized();
                // A null element yields a profile with field defaults only: ID, Alias and
                // CreatedUTC stay null, and Type stays Signature.
                if (el == null)
                {
                    Logger.Log(@"el is null", Logger.Verbosity.DEFAULT);
                    return;
                }

                // XmlElement.GetAttribute returns an empty string for a missing attribute, so ID,
                // Alias and CopiedFrom end up empty rather than null when absent.
                ID = el.GetAttribute(ATTR_ID);
                Alias = el.GetAttribute(ATTR_ALIAS);
                User = Util.StringOrEmpty(el.GetAttribute(ATTR_USER));
                CopiedFrom = el.GetAttribute(ATTR_COPIED_FROM);
                Logger.Log($@"Loading profile {Util.StringValueOrNullStr(Alias)}@{ID}. {{", Logger.Verbosity.DEFAULT);
                var createdValueError = false;
                var createdStr = el.GetAttribute(ATTR_CREATED);
                long ticks;
                // The created attribute holds DateTime ticks. A numeric value outside DateTime's
                // range, such as "-1", parses as a long but makes the DateTime constructor throw,
                // which the catch below turns into an error. A time later than now is rejected
                // too. The comparison with UtcNow ignores DateTimeKind, so the stored ticks are
                // read as UTC.
                if (long.TryParse(createdStr, out ticks))
                {
                    try
                    {
                        var created = new DateTime(ticks);
                        if (created > DateTime.UtcNow)
                        {
                            Logger.Log($@"Cas vytvoreni profilu je v budoucnosti: {created.ToString(Resources.Format_DateTime_HMS)}", Logger.Verbosity.DEFAULT);
                            createdValueError = true;
                        }
                        else
                            CreatedUTC = created;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($@"Chyba precteni casu vytvoreni profilu {createdStr}: {ex.Message}",
                            Logger.Verbosity.DEFAULT);
                        createdValueError = true;
                    }
                }
                else if (!string.IsNullOrEmpty(createdStr))
                {
                    // A non-numeric value such as "abc" counts as an error. A missing or empty
                    // attribute does not: CreatedUTC then stays null and no resave is requested.
                    Logger.Log($@"Hodnota casu vytvoreni profilu neni validni: {Util.StringValueOrNullStr(createdStr)}",
                        Logger.Verbosity.DEFAULT);
                    createdValueError = true;
                }

                // An unusable value is replaced with the load time, and the profile is flagged so
                // that the repaired creation time gets written back.
                if (createdValueError)
                {
                    Logger.Log($@"Nastavuju datum vytvoreni na datum nacteni (nedostупную nebo chybnou hodnotu nelze pouzit).", Logger.Verbosity.DEFAULT);
                    CreatedUTC = DateTime.Now;
                    NeedsResaving = true;
                }

                // The update time is parsed the same way as the creation time, but failures are
                // only logged: UpdatedUTC stays null and no resave is requested.
                var updatedStr = el.GetAttribute(ATTR_LAST_UPDATED);
                if (long.TryParse(updatedStr, out ticks))
                {
                    try
                    {
                        var updated = new DateTime(ticks);
                        if (updated > DateTime.UtcNow)
                        {
                            Logger.Log($@"Cas aktualizace profilu je v budoucnosti: {updated.ToString(Resources.Format_DateTime_HMS)}", Logger.Verbosity.DEFAULT);
                        }
                        else
                            UpdatedUTC = updated;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($@"Chyba precteni casu aktualizace profilu {updatedStr}: {ex.Message}",
                            Logger.Verbosity.DEFAULT);
                    }
                }
                else if (!string.IsNullOrEmpty(updatedStr))
                {
                    Logger.Log($@"Hodnota casu aktualizace profilu neni validni: {Util.StringValueOrNullStr(updatedStr)}",
                        Logger.Verbosity.DEFAULT);
                }

                // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "1"
                // loads as User and an undefined number loads as that number. A non-numeric value
                // that names no member leaves the default User in place.
                if (Enum.TryParse(el.GetAttribute(ATTR_LAST_UPDATED_BY), out eLastUpdatedBy updatedBy))
                    LastUpdatedBy = updatedBy;

                // GetElementsByTagName searches all descendants, so a Default or ReadOnly element
                // anywhere inside the profile sets the flag. The element's content is ignored.
                var nl = el.GetElementsByTagName(ATTR_DEFAULT);
                IsDefault = nl != null && nl.Count > 0;
                nl = el.GetElementsByTagName(ATTR_READ_ONLY);
                ReadOnly = nl != null && nl.Count > 0;

                // Only direct children are examined here. Reason and Location at profile level are
                // an older layout; ToXml writes them under Signature, so finding them here
                // requests a resave that moves them.
                foreach (XmlElement elChild in el.ChildNodes)
                {
                    if (NODE_REASON.Equals(elChild.Name))
                    {
                        Reason = elChild.InnerText;
                        hasReasonNode = true;
                        NeedsResaving = true;
                    }
                    else if (NODE_LOCATION.Equals(elChild.Name))
                    {
                        Location = elChild.InnerText;
                        hasLocationNode = true;
                        NeedsResaving = true;
                    }
                }

                nl = el.GetElementsByTagName(NODE_SIGNATURE);
                // The first Signature descendant makes this a signing profile. Without one, the
                // else branch looks for a standalone timestamp element instead.
                if (nl != null && nl.Count > 0 && nl.Item(0) is XmlElement elSignature)
                {
                    Type = SigningProfileType.Signature;

                    // The hash goes through the private setter rather than the Certificate setter,
                    // so Certificate stays null until it is resolved.
                    CertificateHash = elSignature.GetAttribute(ATTR_HASH);

                    // Certificates are resolved only when requested and only for profiles the
                    // current user may use, so loading other users' profiles does not query the
                    // HSM service or the certificate store. The lambda ignores the error kind and
                    // answers showError for every case.
                    if (resolveCert && AvailableToCurrentUser)
                    {
                        ResolveCertificate(
                            showErrorPredicate: (check, o) => showError,
                            errorParentWindow: errorParent);

                        if (Certificate == null)
                            Logger.Log($@"Certificate {CertificateHash} not found in profile {Alias}.", Logger.Verbosity.DEFAULT);
                    }

                    // The legacy attribute sets AddTimeStamp only as a starting value; a TimeStamp
                    // element read further down replaces it when present.
                    if (elSignature.HasAttribute(NODE_TIMESTAMP_CHECKBOX))
                    {
                        NeedsResaving = true;
                        Logger.Log($@"Nastavuju pro zpsetnou kompatibilitu hodnotu atributu {NODE_TIMESTAMP_CHECKBOX}.",
                            Logger.Verbosity.DEFAULT);
                        var tsString = elSignature.GetAttribute(NODE_TIMESTAMP_CHECKBOX);
                        AddTimeStamp = tsString != null &&
                                       tsString.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
                    }

                    nl = elSignature.GetElementsByTagName(NODE_VISUALIZATION);
                    if (nl != null)
                    {
                        if (nl.Count > 0)
                        {
                            if (nl.Item(0) is XmlElement elVis)
                            {
                                // Visualize needs an explicit "true" (in any case) or "1"; a
                                // missing or different value leaves it false. The image, header
                                // and text parts below use the opposite rule.
                                var attr = elVis.GetAttribute(ATTR_USE);
                                if (attr != null)
                                {
                                    if (attr.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase)
                                        || attr.Equals("1"))
                                    {
                                        Visualize = true;
                                    }
                                }

                                // Nacitani hodnot i v pripade, ze jsou nastaveny na false.

                                nl = elVis.GetElementsByTagName(NODE_IMAGE);
                                if (nl != null)
                                {
                                    if (nl.Count > 0)
                                    {
                                        if (nl[0] is XmlElement elImage)
                                        {
                                            // Only an explicit "0" or "false" (in any case) turns
                                            // the image off; a missing use attribute keeps
                                            // UseImage at its default true. For example, use="no"
                                            // leaves the image enabled.
                                            attr = elImage.GetAttribute(ATTR_USE);
                                            if ("0".Equals(attr) ||
                                                bool.FalseString.Equals(attr, StringComparison.OrdinalIgnoreCase))
                                            {
                                                UseImage = false;
                                            }

                                            // With the image turned off, neither path is read, so
                                            // SignatureImageFile and OriginalSignatureImagePath
                                            // keep their defaults.
                                            if (UseImage)
                                            {
                                                // The old attribute name wins when it has a
                                                // non-blank value. The resave request lets ToXml
                                                // store that value under originalPath.
                                                OriginalSignatureImagePath = elImage.GetAttribute(ATTR_ORIGINAL_PATH_OLD);
                                                if (!string.IsNullOrWhiteSpace(OriginalSignatureImagePath))
                                                {
                                                    NeedsResaving |= true;
                                                }
                                                else
                                                {
                                                    OriginalSignatureImagePath =
                                                        elImage.GetAttribute(ATTR_ORIGINAL_PATH);
                                                }

                                                // The element text is the stored image path, or one
                                                // of the marker values that GetImageType compares
                                                // against.
                                                SignatureImageFile = elImage.InnerText;
                                            }
                                        }
                                    }
                                }

                                nl = elVis.GetElementsByTagName(NODE_HEADER);
                                if (nl != null)
                                {
                                    if (nl.Count > 0)
                                    {
                                        if (nl[0] is XmlElement elHeader)
                                        {
                                            // Same rule as for the image: an explicit "0" or
                                            // "false" disables the header, and its text is then
                                            // not read.
                                            attr = elHeader.GetAttribute(ATTR_USE);
                                            if ("0".Equals(attr) ||
                                                bool.FalseString.Equals(attr, StringComparison.OrdinalIgnoreCase))
                                            {
                                                UseHeader = false;
                                            }

                                            if (UseHeader)
                                            {
                                                Header = elHeader.InnerText;
                                            }
                                        }
                                    }
                                }

                                nl = elVis.GetElementsByTagName(NODE_TEXT);
                                if (nl != null)
                                {
                                    if (nl.Count > 0)
                                    {
                                        if (nl[0] is XmlElement elText)
                                        {
                                            // Same disabling rule as for Image and Header; a
                                            // disabled text part leaves Text unread.
                                            attr = elText.GetAttribute(ATTR_USE);
                                            if ("0".Equals(attr) ||
                                                bool.FalseString.Equals(attr, StringComparison.OrdinalIgnoreCase))
                                            {
                                                UseText = false;
                                            }

                                            if (UseText)
                                            {
                                                Text = elText.InnerText;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Nacitani hodnot i v pripade, ze jsou nastaveny na false.
                    nl = elSignature.GetElementsByTagName(NODE_TIMESTAMP);
                    if (nl != null)
                    {
                        if (nl.Count > 0)
                        {
                            if (nl[0] is XmlElement elTimestamp)
                            {
                                var attr = elTimestamp.GetAttribute(ATTR_USE);
                                // AddTimeStamp takes "1" or "true" (in any case) from the
                                // TimeStamp element, replacing any value from the legacy
                                // attribute. The TSA server settings are read from inside the same
                                // element whatever the flag says.
                                AddTimeStamp = ("1".Equals(attr) ||
                                                bool.TrueString.Equals(attr, StringComparison.OrdinalIgnoreCase));

                                // Nacteni povinnych parametru
                                LoadEmbeddedTSAParams(elTimestamp);
                            }
                        }
                    }

                    if (!hasReasonNode)
                    {
                        // Reason under Signature is read only when no profile-level Reason child
                        // was found, so during migration the older profile-level value takes
                        // precedence.
                        nl = elSignature.GetElementsByTagName(NODE_REASON);
                        if (nl != null && nl.Count > 0)
                        {
                            if (nl[0] is XmlElement elReason)
                            {
                                Reason = elReason.InnerText;
                            }
                        }
                    }

                    if (!hasLocationNode)
                    {
                        // This fallback searches the descendants of the whole profile element. It
                        // therefore also finds Location under Signature, which is where ToXml
                        // writes it.
                        nl = el.GetElementsByTagName(NODE_LOCATION);
                        if (nl != null && nl.Count > 0)
                        {
                            if (nl[0] is XmlElement elLocation)
                            {
                                Location = elLocation.InnerText;
                            }
                        }
                    }
                }
                else
                {
                    nl = el.GetElementsByTagName(NODE_STANDALONE_TIMESTAMP);
                    if (nl != null)
                    {
                        if (nl.Count > 0)
                        {
                            if (nl[0] is XmlElement elStandaloneTimeStamp)
                            {
                                // A standalone timestamp profile implies a timestamp, so
                                // AddTimeStamp is set regardless of attributes. If neither element
                                // is present, Type keeps its default Signature and no hash or TSA
                                // data is loaded.
                                Type = SigningProfileType.StandaloneTimeStamp;
                                AddTimeStamp = true;

                                // Nacteni povinnych parametru
                                LoadEmbeddedTSAParams(elStandaloneTimeStamp);
                            }
                        }
                    }
                }
                Logger.Log($@"Profile {Alias} loaded. }}", Logger.Verbosity.DEFAULT);
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(@"} profile loaded.", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SigningProfile"/> class.
        /// </summary>
        /// <param name="from">The instance to of SigningProfile to copy.</param>
        public SigningProfile(SigningProfile from)
        {
            // The copy keeps the source ID and also records it in CopiedFrom. Until a caller
            // assigns a new ID, both profiles therefore map to the same data folder in
            // GetHomeFolderDataDirectory. CreatedUTC is reset to now, IsDefault is cleared and
            // LastUpdatedBy is set to User, while NeedsResaving and CertificateError start unset.
            AddTimeStamp = from.AddTimeStamp;
            Alias = from.Alias;
            // The certificate and its stored hash are copied as they are, so an unresolved or
            // HSM certificate keeps its stored reference.
            _certificate = from.Certificate;
            CertificateHash = from.CertificateHash;
            CreatedUTC = DateTime.Now;
            CopiedFrom = from.ID;
            Header = from.Header;
            ID = from.ID;
            IsDefault = false;
            LastUpdatedBy = eLastUpdatedBy.User;
            Location = from.Location;
            OriginalSignatureImagePath = from.OriginalSignatureImagePath;
            ReadOnly = from.ReadOnly;
            Reason = from.Reason;
            SignatureImageFile = from.SignatureImageFile;
            Text = from.Text;
            TSA = from.TSA;
            Type = from.Type;
            UseHeader = from.UseHeader;
            UseImage = from.UseImage;
            User = from.User;
            UseText = from.UseText;
            Visualize = from.Visualize;
            UpdatedUTC = from.UpdatedUTC;
        }

        /// <summary>
        /// Public alias of the profile.
        /// </summary>
        public string Alias;

        /// <summary>
        /// Identifier taken from the id attribute or created as a new GUID string. It names the
        /// profile's data folder and is what copies store in CopiedFrom; ToXml omits it when blank.
        /// </summary>
        public string ID;

        /// <summary>
        /// Jmeno uzivatele, pro ktereho je profil dostupny.
        /// </summary>
        public string User;

        /// <summary>
        /// Datum a čas poslední úpravy profilu (v GMT).
        /// </summary>
        public DateTime? UpdatedUTC;

        /// <summary>
        /// Datum a čas vytvoření profilu (v GMT). Nemusí být inicializováný v případě, že profil byl vytvořen ve starší verzi.
        /// V takovém případě se nastaví aktuální datum (datum načtení) a označí se pro uložení (přemapování).
        /// </summary>
        public DateTime? CreatedUTC
        {
            // Null when the XML had no created attribute. Only the constructors assign it.
            get => _createdUtc;
            private set => _createdUtc = value;
        }

        /// <summary>
        /// Stored as the presence of an empty Default element rather than as an attribute value.
        /// Copies start with it cleared.
        /// </summary>
        public bool IsDefault;

        /// <summary>
        /// Whether to embed a timestamp into the finished PDF document (false by default). <see cref="TSA"/> contains the source server data.
        /// </summary>
        public bool AddTimeStamp;

        /// <summary>
        /// Důvod podpisu
        /// </summary>
        public string Reason;

        /// <summary>
        /// Mísot podpisu
        /// </summary>
        public string Location;

        /// <summary>
        /// Indikuje, zda se má vizualizace použít (false = normální podpis).
        /// </summary>
        public bool Visualize;

        /// <summary>
        /// Indikuje, zda se bude obrázek vizualizace používat.
        /// </summary>
        public bool UseImage = true;

        /// <summary>
        /// Indikuje, zda se bude hlavička vizualizace používat.
        /// </summary>
        public bool UseHeader = true;

        /// <summary>
        /// Indikuje, zda se bude text vizualizace používat.
        /// </summary>
        public bool UseText = true;

        /// <summary>
        /// Originální podoba cesty k podpisovému obrázku před jeho stažením (absolutní cesta nebo adresa).
        /// </summary>
        public string OriginalSignatureImagePath;

        /// <summary>
        /// Cesta k obrázku vizualizace.
        /// </summary>
        public string SignatureImageFile;

        /// <summary>
        /// Indikuje, zda je profil používán při podepisování nebo jde o profil určený pouze k připojování časových razítek.
        /// </summary>
        public SigningProfileType Type;

        /// <summary>
        /// Text hlavičky vizualizace.
        /// </summary>
        public string Header;

        /// <summary>
        /// Text podpisu vizualizace.
        /// </summary>
        public string Text;

        /// <summary>
        /// Vlastnosti a parametry tzv. privatni casovy server pouzivany k pripojovani casovych razitek
        /// </summary>
        public TSAParams TSA;

        /// <summary>
        /// Stored as an empty ReadOnly element and copied unchanged by the copy constructor.
        /// </summary>
        public bool ReadOnly;

        /// <summary>
        /// ID of the profile this one was copied from. ToXml writes it only when it is non-blank.
        /// </summary>
        public string CopiedFrom;

        /// <summary>
        /// Defaults to User; the loader overwrites it only when the lastUpdatedBy attribute parses.
        /// </summary>
        public eLastUpdatedBy LastUpdatedBy = eLastUpdatedBy.User;

        private string _certificateHash;
        /// <summary>
        /// Written directly by ResolveCertificate and the copy constructor, so the stored
        /// CertificateHash is kept even when it carries an HSM marker. Going through the public
        /// setter would replace the hash with the certificate's own ID.
        /// </summary>
        private TElX509Certificate _certificate;
        /// <summary>
        /// Set to true by the loader when it meets older or damaged data. Nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool _needsResaving;
        private DateTime? _createdUtc;
        /// <summary>
        /// Set by ResolveCertificate when a lookup fails, holding the message that describes the
        /// failure.
        /// </summary>
        private Error _certificateError;

        /// <summary>
        /// Stored identifier of the certificate, and its prefix chooses how ResolveCertificate
        /// looks it up. The HSM constant selects the HSM service, the SBT constant selects no
        /// lookup, and any other value selects the local store.
        /// </summary>
        public string CertificateHash
        {
            get => _certificateHash;
            private set => _certificateHash = value;
        }

        /// <summary>
        /// Reading returns the cached certificate and does not start a lookup; ResolveCertificate
        /// is what fills it from CertificateHash.
        /// </summary>
        public TElX509Certificate Certificate
        {
            get => _certificate;
            set
            {
                _certificate = value;
                // Assigning a certificate always rewrites CertificateHash, and assigning null
                // clears it. The copy constructor bypasses this and copies the stored hash
                // directly.
                CertificateHash = (value == null) ? null : value.CreateCertificateID();
            }
        }

        public bool IsCertificateExpiring
        {
            get
            {
                // Counts the days from now to ValidTo. For example, 2.5 days left gives true,
                // exactly 3.0 days also gives true, and 3.1 days gives false. An already expired
                // certificate gives false, and so does a missing one.
                if (Certificate == null) return false;
                var period = Certificate.ValidTo.Subtract(DateTime.Now);
                if (period.TotalDays < 0)
                    return false;
                return period.TotalDays <= CERT_EXPIRATION_DAYS_WARNING_THRESHOLD;
            }
        }

        /// <summary>
        /// Number of days before ValidTo from which IsCertificateExpiring reports true; the bound
        /// is inclusive.
        /// </summary>
        public const int CERT_EXPIRATION_DAYS_WARNING_THRESHOLD = 3; //!< Prah pocatu vydavani varovani o brzkem konci platnosti certifikatu

        /// <summary>
        /// Indikuje, zda je potreba profil znovu ulozit (napr. z duvodu odstraneni nepotrebnych mezer v detailu DigitalSignature/Reason, apod).
        /// </summary>
        public bool NeedsResaving
        {
            // Signals that the loaded element used an older or damaged form, so writing the
            // profile back with ToXml would store the current layout.
            get => _needsResaving;
            private set => _needsResaving = value;
        }

        /// <summary>
        /// Represents whether the signature profile is for all (ForAll=true) / no user name set (ForUser == null) /ForUser corresponds to events defined in SigningProfilesScope.
        /// </summary>
        public bool FitsInScope(SigningProfilesScope scope)
        {
            // The flags are tested in order and the first match wins. AllProfiles accepts
            // everything, and a for-all profile passes with the ForAll flag even without
            // Common.UserData. The remaining tests need UserData and use the same name rules as
            // AvailableToCurrentUser. For example, scope ForCurrentUser with UserName "userA" and
            // User "userA" passes at the ForCurrentUser test.
            if (scope.HasFlag(SigningProfilesScope.AllProfiles))
                return true;
            if (ForAll && scope.HasFlag(SigningProfilesScope.ForAll))
                return true;
            if (Common.UserData == null)
                return false;
            var nameIsNull = string.IsNullOrEmpty(Common.UserData.UserName) && string.IsNullOrEmpty(User);
            var userNamesMatch = !string.IsNullOrWhiteSpace(Common.UserData.UserName) &&
                                 Common.UserData.UserName.Equals(User);
            if (scope.HasFlag(SigningProfilesScope.WithoutUserName) && nameIsNull)
                return true;
            if (scope.HasFlag(SigningProfilesScope.ForCurrentUser) && userNamesMatch)
                return true;
            if (scope.HasFlag(SigningProfilesScope.ForOtherUsers))
                return true;
            return false;
        }

        public Error CertificateError
        {
            get => _certificateError;
            private set => _certificateError = value;
        }

        private void LoadEmbeddedTSAParams(XmlElement embeddingNode)
        {
            // TSA is built only when a URL element exists; User and Password are then read from
            // the first matching descendants. Without a URL, the TSA field keeps its previous
            // value, which is null for a freshly loaded profile. The literal names match NODE_URL,
            // NODE_USER and NODE_PASSWORD used when saving.
            if (embeddingNode == null) return;
            var nl = embeddingNode.GetElementsByTagName("URL");
            if (nl != null)
            {
                if (nl.Count > 0)
                {
                    if (nl.Item(0) is XmlElement node)
                    {
                        TSA = new TSAParams { Url = node.InnerText };
                        nl = embeddingNode.GetElementsByTagName("User");
                        if (nl != null)
                        {
                            if (nl.Count > 0)
                            {
                                if (nl.Item(0) is XmlElement userNode)
                                {
                                    TSA.User = userNode?.InnerText;
                                }
                            }
                        }
                        nl = embeddingNode.GetElementsByTagName("Password");
                        if (nl != null)
                        {
                            if (nl.Count > 0)
                            {
                                if (nl.Item(0) is XmlElement pwdNode)
                                {
                                    TSA.Password = pwdNode?.InnerText;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SaveEmbeddedTSAParams(XmlDocument doc, XmlElement embeddingNode)
        {
            // Writing is nested: URL needs a non-empty Url, User is written only after URL, and
            // Password only after User. For example, Url set, User empty and Password set writes
            // just URL, so the password is not stored.
            if (TSA == null || doc == null || embeddingNode == null) return;
            if (!string.IsNullOrEmpty(TSA.Url))
            {
                var elUrl = doc.CreateElement(NODE_URL);
                elUrl.AppendChild(doc.CreateTextNode(TSA.Url));
                embeddingNode.AppendChild(elUrl);
                if (!string.IsNullOrEmpty(TSA.User))
                {
                    var elUser = doc.CreateElement(NODE_USER);
                    elUser.AppendChild(doc.CreateTextNode(TSA.User));
                    embeddingNode.AppendChild(elUser);
                    if (!string.IsNullOrEmpty(TSA.Password))
                    {
                        var elPass = doc.CreateElement(NODE_PASSWORD);
                        elPass.AppendChild(doc.CreateTextNode(TSA.Password));
                        embeddingNode.AppendChild(elPass);
                    }
                }
            }
        }

        public enum CertValidity { NotYetValid, Valid, Expired };

        public CertValidity GetCertificateValidity()
        {
            // Both bounds are converted to local time and compared with the local now. NotYetValid
            // is checked first, and a time exactly on either bound counts as Valid. A cached
            // certificate is expected, for example one set by ResolveCertificate.
            var now = DateTime.Now;
            if (_certificate.ValidFrom.ToLocalTime().CompareTo(now) > 0)
                return CertValidity.NotYetValid;
            if (_certificate.ValidTo.ToLocalTime().CompareTo(now) < 0)
                return CertValidity.Expired;
            else return CertValidity.Valid;
        }

        /// <summary>
        /// Zobrazi varovani, pokud certifikat profilu neni platny.
        /// </summary>
        public bool DisplayWarningIfCertificateNotValid(IWin32Window parent, bool canChooseOtherProfile, out CertValidity cvResult)
        {
            // Returns true only when a warning was shown, and cvResult carries the validity that
            // was found. canChooseOtherProfile picks between two resource texts, one pointing to
            // another profile and one to another certificate. Both are formatted with the common
            // name, the alias and the relevant date.
            try
            {
                Logger.Log("DisplayWarningIfCertificateNotValid: {", Logger.Verbosity.DEFAULT);
                Logger.Indent();
                cvResult = GetCertificateValidity();
                if (cvResult != CertValidity.Valid)
                {
                    string msg;
                    if (cvResult == CertValidity.NotYetValid)
                    {
                        var validFrom = Certificate.ValidFrom.ToLocalTime().ToString(Resources.Format_DateTime_atHM);
                        Logger.Log("cert.ValidFrom cert ignored: " + Util.StringValueOrNullStr(Certificate.SubjectName.CommonName) + " - current profile: " +
                                   Util.StringValueOrNullStr(Alias) + "; profile->validity = " + validFrom, Logger.Verbosity.DEFAULT);
                        msg = string.Format(
                            canChooseOtherProfile ? Resources.Warning_SigningProfile_CertificateNotYetValid_OtherProfile : Resources.Warning_SigningProfile_CertificateNotYetValid_OtherCert,
                            Certificate.SubjectName.CommonName, Alias, validFrom);
                    }
                    else
                    {
                        // Only NotYetValid and Expired reach this branch, so the else case means
                        // Expired and reports ValidTo.
                        var validTo = Certificate.ValidTo.ToLocalTime().ToString(Resources.Format_DateTime_atHM);
                        Logger.Log("cert.ValidTo cert ignored: " + Util.StringValueOrNullStr(Certificate.SubjectName.CommonName) + " - current profile: " +
                                   Util.StringValueOrNullStr(Alias) + "; profile->validity = ", Logger.Verbosity.DEFAULT);
                        msg = string.Format(
                            canChooseOtherProfile ? Resources.Warning_SigningProfile_CertificateExpired_OtherProfile : Resources.Warning_SigningProfile_CertificateExpired_OtherCert,
                            Certificate.SubjectName.CommonName, Alias, validTo);
                    }

                    // The message box is shown before returning true. A Valid certificate skips it
                    // and reaches the final return false after the log is unindented.
                    Util.ShowMessage(
                        parent: parent,
                        text: msg,
                        caption: Resources.Warning,
                        buttons: MessageBoxButtons.OK,
                        icon: MessageBoxIcon.Exclamation,
                        addAppName: false);
                    return true;
                }
            }
            finally
            {
                Logger.Unindent();
            }

            return false;
        }

        /// <summary>
        /// Prevede vlastnosti profilu do XML, pro potreby zapisu do XML souboru (nastaveni programu).
        /// </summary>
        public XmlElement ToXml(XmlDocument document)
        {
            // Returns null for a null document or when building throws, because the catch discards
            // the exception. The element is created but not attached, so the caller must insert it
            // into its own tree.
            if (document == null) return null;
            try
            {
                var elSigningProfile = document.CreateElement(NODE_SIGNINGPROFILE);
                if (!string.IsNullOrWhiteSpace(ID))
                    elSigningProfile.SetAttribute(ATTR_ID, ID);
                elSigningProfile.SetAttribute(ATTR_ALIAS, Alias);
                elSigningProfile.SetAttribute(ATTR_USER, User);
                // Ticks are written as a decimal string, the form the loading constructor parses
                // back with long.TryParse. A saved time therefore reloads to the same tick.
                if (CreatedUTC.HasValue)
                    elSigningProfile.SetAttribute(ATTR_CREATED, CreatedUTC.Value.Ticks.ToString()); // Ukladame s milisekundovym rozlisenim.

                // Datum editace
                if (UpdatedUTC != null)
                    elSigningProfile.SetAttribute(ATTR_LAST_UPDATED, UpdatedUTC.Value.Ticks.ToString()); // Ukladame s milisekundovym rozlisenim.

                // The enum member name is written, which Enum.TryParse in the loader reads back.
                elSigningProfile.SetAttribute(ATTR_LAST_UPDATED_BY, LastUpdatedBy.ToString());

                if (!string.IsNullOrWhiteSpace(CopiedFrom))
                    elSigningProfile.SetAttribute(ATTR_COPIED_FROM, CopiedFrom);

                if (IsDefault)
                {
                    var el = elSigningProfile.AppendChild(document.CreateElement(ATTR_DEFAULT));
                }

                if (ReadOnly)
                {
                    var el = elSigningProfile.AppendChild(document.CreateElement(ATTR_READ_ONLY));
                }

                // Only the two Type values produce content. The Signature branch writes hash,
                // visualization, reason, location and timestamp; the standalone branch writes only
                // TSA data.
                if (Type == SigningProfileType.Signature)
                {
                    // hash certifikatu pro podpis.
                    var elSignature = document.CreateElement(NODE_SIGNATURE);
                    // The hash attribute is written even when the hash is empty, unlike the ID
                    // above.
                    elSignature.SetAttribute(ATTR_HASH, CertificateHash);

                    // vizualizace:
                    var elVisualization = document.CreateElement(NODE_VISUALIZATION);
                    elVisualization.SetAttribute(ATTR_USE, Visualize ? bool.TrueString : bool.FalseString);
                    // The Image element exists only when a file path is set. Without it, a reload
                    // keeps UseImage at its default true.
                    if (!string.IsNullOrEmpty(SignatureImageFile))
                    {
                        var elImage = document.CreateElement(NODE_IMAGE);
                        elImage.SetAttribute(ATTR_USE, UseImage ? bool.TrueString : bool.FalseString);
                        if (!string.IsNullOrWhiteSpace(OriginalSignatureImagePath))
                        {
                            elImage.SetAttribute(ATTR_ORIGINAL_PATH, OriginalSignatureImagePath);
                        }

                        elImage.AppendChild(document.CreateTextNode(SignatureImageFile));
                        elVisualization.AppendChild(elImage);
                    }

                    // Text and Header elements are written in this branch with their use flags,
                    // and their text node is added only when there is content. A disabled part
                    // therefore still saves its flag.
                    var elText = document.CreateElement(NODE_TEXT);
                    elText.SetAttribute(ATTR_USE, UseText ? bool.TrueString : bool.FalseString);
                    if (!string.IsNullOrEmpty(Text))
                    {
                        elText.AppendChild(document.CreateTextNode(Text));
                    }

                    elVisualization.AppendChild(elText);

                    var elHeader = document.CreateElement(NODE_HEADER);
                    elHeader.SetAttribute(ATTR_USE, UseHeader ? bool.TrueString : bool.FalseString);
                    if (!string.IsNullOrEmpty(Header))
                    {
                        elHeader.AppendChild(document.CreateTextNode(Header));
                    }

                    elVisualization.AppendChild(elHeader);

                    elSignature.AppendChild(elVisualization);

                    // Duvod/misto - efektivne nezavisle na vizualizaci.
                    if (!string.IsNullOrWhiteSpace(Reason))
                    {
                        // Reason and Location go under Signature, which is where the loader's
                        // fallback looks. This is how profile-level values found while loading get
                        // moved on the next save.
                        var elReason = document.CreateElement(NODE_REASON);
                        elReason.InnerText = Reason;
                        elSignature.AppendChild(elReason);
                    }

                    if (!string.IsNullOrWhiteSpace(Location))
                    {
                        var elLocation = document.CreateElement(NODE_LOCATION);
                        elLocation.InnerText = Location;
                        elSignature.AppendChild(elLocation);
                    }

                    // casove razitko
                    var el = document.CreateElement(NODE_TIMESTAMP);
                    // TimeStamp is written in this branch with its use flag, plus the TSA settings
                    // inside it when a URL is set.
                    el.SetAttribute(ATTR_USE, AddTimeStamp ? bool.TrueString : bool.FalseString);
                    SaveEmbeddedTSAParams(document, el);
                    elSignature.AppendChild(el);

                    elSigningProfile.AppendChild(elSignature);
                }
                else if (Type == SigningProfileType.StandaloneTimeStamp)
                {
                    // No use attribute is written here, because the loader sets AddTimeStamp to
                    // true for any standalone profile.
                    var el = document.CreateElement(NODE_STANDALONE_TIMESTAMP);
                    SaveEmbeddedTSAParams(document, el);
                    elSigningProfile.AppendChild(el);
                }

                return elSigningProfile;
            }
            catch (Exception)
            {
            }

            return null;
        }

        public override string ToString()
        {
            // The alias serves as the textual form of the profile and is passed through
            // Util.StringOrEmpty.
            return Util.StringOrEmpty(Alias);
        }

        public bool SignatureImageFileExists()
        {
            // Resolves the stored value to a file path through ImagePathResolver before checking
            // that the file exists.
            return Util.FileExistsSafe(ImagePathResolver.ResolveSignatureImagePath(SignatureImageFile, false));
        }

        /// <summary>
        /// Check whether image is Custom. Image which is used just in the profile. Profile guid and profile name are referred.
        /// </summary>
        public bool UsesCustomSignatureImage()
        {
            // A blank path is not custom. For example, a path that matches neither marker value
            // gives Custom, while ATTR_IMAGE_NULL gives Default.
            if (string.IsNullOrWhiteSpace(SignatureImageFile))
                return false;
            else
            {
                return GetImageType() == ImageType.Custom;
            }
        }
        
        public ImageType GetImageType()
        {
            // The marker values are matched exactly first. A blank value falls back to the image
            // path from the user's settings: if that file exists the image is FromSettings,
            // otherwise it is Default. Any other value is a custom path.
            if (SignatureImageFile == Constants.ATTR_IMAGE_NULL)
                return ImageType.Default;
            else if (SignatureImageFile == Constants.ATTR_IMAGE_PROGRAM)
                return ImageType.FromSettings;
            else if (string.IsNullOrWhiteSpace(SignatureImageFile))
            {
                if (Util.FileExistsSafe(Common.UserData?.SigImagePath))
                    return ImageType.FromSettings;
                else
                    return ImageType.Default;
            }
            else return ImageType.Custom;
        }
        
        public bool ImageIsTemplate()
        {
            // True when the path both begins and ends with the Rel_profile_desc resource string; a
            // blank path is not a template.
            if (string.IsNullOrWhiteSpace(SignatureImageFile) ||
                !SignatureImageFile.StartsWith(QuameLor.Core.Properties.Resources.Rel_profile_desc) ||
                !SignatureImageFile.EndsWith(QuameLor.Core.Properties.Resources.Rel_profile_desc))
                return false;
            else return true;
        }

        /// <summary>
        /// Returns the cached certificate without any lookup when one is already set. Otherwise the
        /// hash decides the source. The failures below record CertificateError and ask
        /// showErrorPredicate, given the error kind and a detail object, whether to show a dialog;
        /// a null predicate means the dialog is shown.
        /// </summary>
        public TElX509Certificate ResolveCertificate(Func<SigningProfileCheckError, object, bool> showErrorPredicate, IWin32Window errorParentWindow)
        {
            Logger.Log(@"ResolveCertificate {", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            try
            {
                // Standalone timestamp profiles have no certificate, so the method returns null
                // without touching CertificateError.
                if (Type == SigningProfileType.StandaloneTimeStamp)
                {
                    Logger.Log(@"signing profile there just for signing a standalone timestamp no certificate could be set: }", Logger.Verbosity.DEFAULT);
                    return null;
                }
                else if (showErrorPredicate == null)
                {
                    // This only logs. Execution continues into the lookup, where the null
                    // predicate makes every error show a dialog.
                    Logger.Log(@"signing profile is of type 'signing PDF document' and 'showErrorPredicate' is null. }", Logger.Verbosity.DEFAULT);
                }
                Logger.Log(@"Checking the certificate. SigningProfile=" + Alias + "}", Logger.Verbosity.DEFAULT);

                if (this.Certificate == null)
                {
                    string endPointException = null;
                    // A blank hash leaves nothing to look up, so the profile is reported as having
                    // no certificate set.
                    if (string.IsNullOrWhiteSpace(CertificateHash))
                    {
                        Logger.Log(@"Hash certifikatu neni v profilu nastaven. Nepracujuse s hashem.", Logger.Verbosity.DEFAULT);
                        CertificateError = new Error(Resources.SigningProfile_CertificateError_NotSet, null);
                        if (showErrorPredicate == null || showErrorPredicate.Invoke(SigningProfileCheckError.CertificateNotSet, null))
                            Util.InvokeMessageBox(errorParentWindow, string.Format(Resources.Error_Sign_ProfileCertificateNotSet, Alias),
                            Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        Logger.Log(@"Hash = " + CertificateHash + @"; hledam certifikat s timto hashem v profilech a na tomto stroji...", Logger.Verbosity.DEFAULT);
                        // HSM-marked hashes go to the HSM service. SBT-marked hashes skip both
                        // branches, leaving Certificate null with no CertificateError set. All
                        // other hashes are searched in the local store.
                        if (UsesCertFromNativeHSM())
                        {
                            Logger.Log(@"Using HSMService to get the certificate.", Logger.Verbosity.DEFAULT);
                            try
                            {
                                Logger.Log(@"Nacitam certifikat pres HSM service.", Logger.Verbosity.DEFAULT);
                                // The HSM service is created on first use and kept in Common, so
                                // later profiles reuse the same instance.
                                if (Common.HSMService == null)
                                    Common.HSMService = new HSMWebServiceEx(Common.UserData);
                                // The HSM marker is stripped before asking for the certificate by
                                // alias; Replace removes every occurrence of it, not only a
                                // leading one. The full stored hash is then kept as PKCS11Label.
                                _certificate = Common.HSMService.GetCertWithAlias(CertificateHash.Replace(Constants.CERT_HASH_SUFFIX_HSM, string.Empty), out endPointException);
                                if (Certificate != null)
                                {
                                    _certificate.PKCS11Label = CertificateHash;
                                    Logger.Log(@"Certificate loaded via HSM service.", Logger.Verbosity.DEFAULT);
                                }
                                else
                                {
                                    // A null result from the service counts as a resolving error.
                                    // The predicate receives, as its detail, the endpoint message
                                    // returned through the out parameter.
                                    CertificateError = new Error(Resources.SigningProfile_CertificateError_LoadingFromHSM, null);
                                    if (showErrorPredicate == null
                                        || showErrorPredicate(SigningProfileCheckError.HSMCertificateResolvingError, endPointException))
                                        Util.InvokeDetailedMessage(errorParentWindow, string.Format(Resources.Error_SigningProfile_ResolveCert_HSM, Alias), Resources.Error, endPointException, DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            catch (Exception exception)
                            {
                                Logger.Log("EXCEPTION: " + exception.ToString(), Logger.Verbosity.DEFAULT);
                                CertificateError = new Error(exception.Message, null);
                                // When the predicate declines to show the exception, it is
                                // rethrown, so a caller whose predicate answers false receives HSM
                                // exceptions. With a null predicate or a true answer, the dialog
                                // is shown and the method returns null.
                                if (showErrorPredicate == null
                                    || showErrorPredicate(SigningProfileCheckError.HSMCertificateResolvingException, exception))
                                    Util.InvokeDetailedMessage(errorParentWindow, string.Format(Resources.Error_SigningProfile_ResolveCert_HSM, Alias), Resources.Error, exception.ToString(), DetailedMessageDlg.DMButtons.OK, MessageBoxIcon.Error);
                                else
                                    throw;
                            }
                        }
                        else if (!UsesCertFromSBT()) // pouziva se standardni vyber certifikatu z uloziste
                        {
                            if (UsesCertFromEToken())
                            {
                                Logger.Log(@"SigningProfile using cert from eToken.", Logger.Verbosity.DEFAULT);
                            }

                            // A wait cursor is shown on the parent form during the store lookup.
                            // Invoke is used when the call comes from another thread, because form
                            // properties belong to the UI thread.
                            Form parent = null;
                            if (errorParentWindow is Form form)
                                parent = form;
                            if (parent != null)
                            {
                                if (parent.InvokeRequired)
                                    parent.Invoke(new MethodInvoker(() => parent.Cursor = Cursors.WaitCursor));
                                else parent.Cursor = Cursors.WaitCursor;
                            }

                            // Looks the certificate up by its ID in the local stores; when several
                            // match, the first one is taken.
                            var store = CertDlg.FindLocalCertificateById(CertificateHash, false);
                            if (store != null)
                            {
                                if (store.Count > 0)
                                    _certificate = store.get_Certificates(0);
                            }

                            if (parent != null)
                            {
                                if (parent.InvokeRequired)
                                    parent.Invoke(new MethodInvoker(() => parent.Cursor = Cursors.Default));
                                else parent.Cursor = Cursors.Default;
                            }
                            if (Certificate != null)
                            {
                                Logger.Log("Certificate found in local store. SerialNumber: " + Util.BytesToHex(Certificate.SerialNumber, false, false), Logger.Verbosity.DEFAULT);
                            }
                            else
                            {
                                CertificateError = new Error(Resources.SigningProfile_CertificateError_NotFoundOrExpired, null);
                                if (showErrorPredicate == null || showErrorPredicate(SigningProfileCheckError.CertificateNotFoundOrExpired, null))
                                    Util.InvokeMessageBox(errorParentWindow, string.Format(Resources.Error_Sign_CertificateMissingInProfile,
                                    Alias),
                                    Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
                // Returns null when resolution failed; CertificateError then holds the reason,
                // except in the SBT case.
                return Certificate;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(@"} ResolveCertificate", Logger.Verbosity.DEFAULT);
            }
        }

        public bool UsesCertFromNativeHSM()
        {
            // True when the stored hash begins with the HSM marker constant, which makes
            // ResolveCertificate use the HSM service.
            return (CertificateHash != null && CertificateHash.StartsWith(Constants.CERT_HASH_SUFFIX_HSM));
        }

        public bool UsesCertFromSBT()
        {
            // Hashes beginning with the SBT marker are excluded from the local-store lookup in
            // ResolveCertificate.
            return (CertificateHash != null && CertificateHash.StartsWith(Constants.CERT_HASH_SUFFIX_SBT));
        }

        public bool UsesCertFromEToken()
        {
            // Depends on a resolved certificate; while Certificate is null it returns false.
            return this.Certificate != null && Certificate.IsFromEToken();
        }

        /// <summary>
        /// Obtains directory for custom files related with the signature profile.
        /// </summary>
        /// <param name="create">Indicates whether directories should be created.</param>
        /// <returns>Directory or null for error</returns>
        private DirectoryInfo GetHomeFolderDataDirectory(bool create, bool logErrors = false)
        {
            // The folder is the home folder combined with C_SIGNING_PROFILES_DIR, followed
            // directly by the ID with invalid path characters replaced. A null ID throws
            // SigningProfileDataException. Any error is logged and then rethrown when logErrors is
            // true; otherwise null is returned.
            DirectoryInfo dataDir = null;
            try
            {
                Logger.Log($"GetHomeFolderDataDirectory(create={create},logErrors={logErrors}) for {GetIdAndAlias()}", Logger.Verbosity.DEFAULT);
                Logger.Indent();
                if (ID == null)
                    throw new SigningProfileDataException(Resources.Error_SigningProfile_DataDirectory_IdNotSet);
                var guidStr = Util.ReplaceInvalidPathCharacters(ID);
                var dirInfo = new DirectoryInfo(
                    Path.Combine(Util.GetHomeFolder(), Constants.C_SIGNING_PROFILES_DIR + guidStr));

                Logger.Log(@"checking: " + dirInfo.FullName + "}", Logger.Verbosity.DEFAULT);
                // When the folder exists, or create is false, the DirectoryInfo is returned
                // without checking Exists, so callers must test it, as
                // DeleteHomeFolderDataDirectory does.
                if (!dirInfo.Exists && create)
                {
                    Logger.Log("Creating dir.", Logger.Verbosity.DEFAULT);
                    dataDir = new DirectoryInfo(Util.GetHomeFolder()).CreateSubdirectory(Constants.C_SIGNING_PROFILES_DIR + guidStr);
                }
                else dataDir = dirInfo;

                return dataDir;
            }
            catch (Exception ex)
            {
                LogError(ex.ToString());
                if (logErrors) throw;
                else return dataDir;
            }
            finally
            {
                Logger.Unindent();
                // The finally runs after the return value is chosen, so this log line shows the
                // returned path or null.
                Logger.Log(@"return " + Util.StringValueOrNullStr(dataDir == null ? null : dataDir.FullName) + "}", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Returns true when the folder was deleted or there was nothing to delete. Because
        /// logErrors is passed as true, errors such as a null ID reach the catch, and rethrow then
        /// decides between throwing and returning false.
        /// </summary>
        public bool DeleteHomeFolderDataDirectory(bool rethrow)
        {
            Logger.Log($"DeleteHomeFolderDataDirectory(rethrow={rethrow}) for {GetIdAndAlias()}", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            try
            {
                var profileDir = this.GetHomeFolderDataDirectory(false, true);
                if (profileDir == null)
                {
                    return true;
                }
                else if (!profileDir.Exists)
                {
                    Logger.Log(@"Profilovy data neexistuji: " + profileDir.FullName + "}", Logger.Verbosity.DEFAULT);
                    return true;
                }
                // The recursive delete removes downloaded images and anything else stored in the
                // profile folder.
                profileDir.Delete(true);
                Logger.Log(@"Profilova data smazany: " + profileDir.FullName + "}", Logger.Verbosity.DEFAULT);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(@"EXCEPTION: " + ex + "}", Logger.Verbosity.DEFAULT);
                if (rethrow)
                    throw;
                else return false;
            }
            finally
            {
                Logger.Unindent();
                Logger.Log(@"} folder delete", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Names a downloaded image after the MD5 hash of the URL's UTF-8 bytes, written as hex
        /// between the file prefix constant and the URL's extension. The same URL gives the same
        /// name, so downloading again overwrites the earlier file. A blank URL gives an empty name.
        /// </summary>
        private static string DownloadedSignatureImageFileName(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(url));
                return Constants.C_SIGNING_PROFILES_FILE_PREFIX + Util.BytesToHex(hash, false, true) + Util.ExtractExtension(url, true);
            }
        }

        public bool SignatureImageFileIsOnline()
        {
            // Online means the original path uses the http or https scheme; other paths are
            // treated as local and are not downloaded.
            return OriginalSignatureImagePath != null &&
                   (OriginalSignatureImagePath.HasHttpScheme() || OriginalSignatureImagePath.HasHttpsScheme());
        }

        /// <summary>
        /// Downloads the signature image and sets this.SignatureImageFile.
        /// </summary>
        public async Task DownloadSignatureImageAsync(IWin32Window parentForm, Action<MessageType, string, object> msgHandler)
        {
            // Errors are reported through msgHandler, which may be null, instead of being thrown.
            // The new path is set only in memory; nothing here writes XML, so the profile must be
            // saved with ToXml for the change to last.
            Logger.Log($"{nameof(DownloadSignatureImageAsync)} for {GetIdAndAlias()}", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            try
            {
                if (SignatureImageFileIsOnline())
                {
                    // 0) Cesta k profilovemu adresari.
                    DirectoryInfo profileDir = null;
                    try
                    {
                        // Creates the folder if needed; with logErrors true, failures reach the
                        // catch. There a SigningProfileDataException, raised for a null ID, gets
                        // the download-failure message, and other errors get the storage message.
                        profileDir = GetHomeFolderDataDirectory(true, true);
                    }
                    catch (Exception ex)
                    {
                        LogError(ex.ToString());
                        if (ex is SigningProfileDataException dex)
                            msgHandler?.Invoke(
                                MessageType.Error, Resources.Error_SigningProfile_DownloadingImageFailure, dex);
                        else
                            msgHandler?.Invoke(
                                MessageType.Error, Resources.Error_SigningProfile_DownloadedImage_StorageError, ex);
                    }

                    // No folder means the error has already been logged and reported, so there is
                    // nowhere to download to.
                    if (profileDir == null)
                    {
                        return;
                    }

                    try
                    {
                        Logger.Log($@"Downloading from {OriginalSignatureImagePath} {{", Logger.Verbosity.DEFAULT);
                        // The wait indicator starts before the download, and the finally below
                        // ends it whatever the outcome.
                        if (parentForm is FormWithWait fWait) fWait.BeginWaiting(Resources.Message_Wait_SigningProfile_DownloadingImage);
                        string predictedPath = Path.Combine(profileDir.FullName, DownloadedSignatureImageFileName(OriginalSignatureImagePath));
                        Logger.Log($@"Downloading to {predictedPath}.", Logger.Verbosity.DEFAULT);

                        // 1) Stazeni
                        using (var stream = await Util.GetUrlStreamAsync(OriginalSignatureImagePath).ConfigureAwait(true))
                        using (var fs = new FileStream(predictedPath, FileMode.Create, FileAccess.Write))
                        {
                            // FileMode.Create overwrites an earlier download of the same URL.
                            // ConfigureAwait(true) resumes on the captured context, so the code
                            // that follows, including EndWaiting, runs on the caller's UI thread
                            // when the method is called from one.
                            await stream.CopyToAsync(fs).ConfigureAwait(true);
                        }

                        // 2) Overeni stazeni
                        // existence
                        FileInfo downloadedImageFile = new FileInfo(predictedPath);
                        // A missing or empty file leaves SignatureImageFile unchanged; an empty
                        // file stays on disk under the predicted name.
                        if (downloadedImageFile.Exists)
                        {
                            if (downloadedImageFile.Length > 0)
                            {
                                Logger.Log($"Loaded {downloadedImageFile.Length} bytes.", Logger.Verbosity.DEFAULT);

                                // 3) Smazat, pokud nahrazuje existujici tak, aby umoznil pozemne aktualizace souboru.
                                if (SignatureImageFileExists())
                                {
                                    // The old image is deleted only when it differs from the new
                                    // path and lies under the profile folder, so images stored
                                    // elsewhere are left alone.
                                    if (!SignatureImageFile.EqualsIgnoreCase(predictedPath))
                                    {
                                        if (SignatureImageFile.StartsWith(profileDir.FullName)) // smazat pouze, pokud je profil v adresari profilu, nejsou wildcards atp.
                                        {
                                            LogNotice(@"Deleting old signature image file from the signing profile: " + SignatureImageFile);
                                            var success = Util.Delete(SignatureImageFile, false, true);
                                        }
                                    }
                                }

                                // 4) Nastaveni v profilu.
                                SignatureImageFile = predictedPath;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Download and file errors are logged and passed to msgHandler with the
                        // download-failure message.
                        LogError(e.ToString());
                        msgHandler?.Invoke(MessageType.Error, Resources.Error_SigningProfile_DownloadingImageFailure, e);
                    }
                    finally
                    {
                        if (parentForm is FormWithWait fWait) fWait.EndWaiting();
                    }
                }
                else
                {
                    Logger.Log(@"Signature image is not online: " + Util.StringValueOrNullStr(OriginalSignatureImagePath) + "}", Logger.Verbosity.DEFAULT);
                }
            }
            finally
            {
                Logger.Unindent();
                Logger.Log("} DownloadSignatureImage()", Logger.Verbosity.DEFAULT);
            }
        }

        public string GetIdAndAlias()
        {
            // The trailing "}" closes a log block in the messages that include this text.
            return @"profile id= " + Util.StringValueOrNullStr(ID) + @" alias=" + Util.StringValueOrNullStr(Alias) + @"}";
        }

        /// <summary>
        /// Logs 'Notice' type of message into default output.
        /// </summary>
        private void LogNotice(string message)
        {
            // The three log helpers differ only in the word at the front. Each prefixes the ID and
            // alias so a message can be traced to its profile.
            Logger.Log(@"Notice in signing profile ID=" + Util.StringOrNullStr(ID) + @" Alias=" + Util.StringValueOrNullStr(Alias) + @": " + message, Logger.Verbosity.DEFAULT);
        }

        /// <summary>
        /// Logs 'Warning' type of message into default output.
        /// </summary>
        private void LogWarning(string message)
        {
            Logger.Log(@"Warning in signing profile ID=" + Util.StringOrNullStr(ID) + @" Alias=" + Util.StringValueOrNullStr(Alias) + @": " + message, Logger.Verbosity.DEFAULT);
        }

        /// <summary>
        /// Logs 'Error' type of message into default output.
        /// </summary>
        private void LogError(string message)
        {
            Logger.Log(@"Error in signing profile ID=" + Util.StringOrNullStr(ID) + @" Alias=" + Util.StringValueOrNullStr(Alias) + @": " + message, Logger.Verbosity.DEFAULT);
        }
    }
}
