using System;
using static System.FormattableString;
using static QuameLor.Core.Util;

namespace QuameLor.Core
{
    /// <summary>
    /// We support encryption of documents to which we don't have an identical 
    /// class supporting the exact same semantics and inputs as us. This class
    /// re-creates the semantics of those document encryption solutions here
    /// </summary>
    public class DocumentSecurity
    {
        /// <summary>
        /// Mode options available for document encryption.
        /// </summary>
        public enum eMode
        {
            /// <summary>
            /// Keeping security means that if the input document was encrypted, 
            /// then the output document will also be encrypted. If the input 
            /// document was not encrypted, the output document will not be encrypted.
            /// </summary>
            Keep,

            /// <summary>
            /// Set security to a new state.  This allows you to specify whether the 
            /// output document should be encrypted using the settings in this class,
            /// or NOT be encrypted.
            /// </summary>
            Set,
            
            /// <summary>
            /// Remove security means always removing security, even if the input 
            /// document was encrypted.
            /// </summary>
            Remove
        }

        /// <summary>
        /// Indicates whether the input document is secured
        /// </summary>
        public bool IsSecured;
        /// <summary>
        /// Mode to use while encrypting or signing
        /// </summary>
        public DocumentSecurity.eMode Mode;
        
        /// <summary>
        /// Encryption algorithm to use during encrypting or signing.
        /// </summary>
        public int encAlgorithm;
        /// <summary>
        /// Document must be opened with user password
        /// </summary>
        public string UserPass;
        /// <summary>
        /// Document must be opened with administrative password
        /// </summary>
        public string OwnerPass;
        /// <summary>
        /// Backing store for OpenPass
        /// </summary>
        string mOpenPass = string.Empty;

        /// <summary>
        /// Each flag limits a non-owner only while IsSecured is set; the Can* methods ignore them
        /// for an owner or an unsecured document.
        /// </summary>
        public bool bAllowPrint,
                    bAllowModify,
                    bAllowExtract,
                    bAllowAnnotModification,
                    bAllowFillForms,
                    bAllowAccessSupport,
                    bAllowAssembleDoc;
        public bool IsOwner;
        public bool HasUserPass;
        public bool HasOwnerPass;
        
        /// <summary>
        /// Assume we're going to use no encryption AT ALL
        /// </summary>
        public DocumentSecurity()
        {
            // Reset supplies every default, so a new instance starts in Keep mode, unsecured, with
            // all permissions granted and IsOwner true.
            Util.CheckInitialized();
            Reset();
        }

        /// <summary>
        /// Make a full, deep copy of the others encryption settings
        /// </summary>
        public DocumentSecurity(DocumentSecurity sec)
        {
            // A null source gives the same state as the default constructor, without the
            // CheckInitialized call.
            if (sec == null)
            {
                Reset();
            }
            else
            {
                Mode = sec.Mode;
                IsSecured = sec.IsSecured;
                encAlgorithm = sec.encAlgorithm;
                UserPass = sec.UserPass;
                OwnerPass = sec.OwnerPass;
                // Copied through the property so a null from the source becomes an empty string.
                OpenPass = sec.OpenPass;

                bAllowPrint = sec.bAllowPrint;
                bAllowModify = sec.bAllowModify;
                bAllowExtract = sec.bAllowExtract;
                bAllowAnnotModification = sec.bAllowAnnotModification;
                bAllowFillForms = sec.bAllowFillForms;
                bAllowAccessSupport = sec.bAllowAccessSupport;
                bAllowAssembleDoc = sec.bAllowAssembleDoc;
                
                IsOwner = sec.IsOwner;
                HasUserPass = sec.HasUserPass;
                HasOwnerPass = sec.HasOwnerPass;
            }
        }

        /// <summary>
        /// Determine if the input document should be encrypted as well
        /// </summary>
        public bool UseSecurity
        {
            get
            {
                // Keep only yields security when the input was secured; Set always does, and
                // Remove never does. For example Keep with IsSecured false gives false, and Set
                // with IsSecured false gives true.
                return 
                    (Mode == eMode.Set || 
                    (IsSecured && Mode == DocumentSecurity.eMode.Keep));
            }
        }

        /// <summary>
        /// Get or Set the open password for document security encryption
        /// </summary>
        public string OpenPass
        {
            get { return mOpenPass; }
            // The setter turns null into the empty string, so readers of OpenPass need not test
            // for null.
            set { mOpenPass = Util.StringOrEmpty(value); }
        }

        /// <summary>
        /// Method to compare two DocumentSecurity objects and return a BOOL indicating if they're the same
        /// </summary>
        /// <param name="sec"></param>
        /// <returns></returns>
        public bool Equals(DocumentSecurity sec)
        {
            if (sec == null)
            {
                return false;
            }
            if (this.Mode != sec.Mode)
            {
                return false;
            }
            if (this.IsSecured != sec.IsSecured)
            {
                return false;
            }
            if (encAlgorithm != sec.encAlgorithm)
            {
                return false;
            }
            // A password is compared only when both sides are non-null, so a null on either side
            // is treated as matching whatever the other side holds.
            if ((this.UserPass != null) && (sec.UserPass != null))
            {
                if (!this.UserPass.Equals(sec.UserPass))
                {
                    return false;
                }
            }
            if ((this.OwnerPass != null) && (sec.OwnerPass != null))
            {
                if (!this.OwnerPass.Equals(sec.OwnerPass))
                {
                    return false;
                }
            }
            if ((this.OpenPass != null) && (sec.OpenPass != null))
            {
                if (!this.OpenPass.Equals(sec.OpenPass))
                {
                    return false;
                }
            }
            if (this.bAllowPrint != sec.bAllowPrint)
            {
                return false;
            }
            if (this.bAllowModify != sec.bAllowModify)
            {
                return false;
            }
            if (this.bAllowExtract != sec.bAllowExtract)
            {
                return false;
            }
            if (this.bAllowAnnotModification != sec.bAllowAnnotModification)
            {
                return false;
            }
            if (this.bAllowFillForms != sec.bAllowFillForms)
            {
                return false;
            }
            if (this.bAllowAccessSupport != sec.bAllowAccessSupport)
            {
                return false;
            }
            if (this.bAllowAssembleDoc != sec.bAllowAssembleDoc)
            {
                return false;
            }
            if (this.IsOwner != sec.IsOwner)
            {
                return false;
            }
            if (this.HasUserPass != sec.HasUserPass)
            {
                return false;
            }
            if (this.HasOwnerPass != sec.HasOwnerPass)
            {
                return false;
            }
            return true;
        }

        public void Reset()
        {
            Mode = eMode.Keep;
            IsSecured = false;
            encAlgorithm = 0;
            // OpenPass is not touched here; after Reset it keeps any value set earlier.
            UserPass = OwnerPass = "";
            // Every permission starts as allowed, so HasForbiddenActions is false until a flag is
            // cleared while IsSecured is set and IsOwner is false.
            bAllowPrint = bAllowModify = bAllowExtract = bAllowAnnotModification = bAllowFillForms = bAllowAccessSupport = bAllowAssembleDoc = true;
            IsOwner = true;
            // HasOwnerPass is not reset and keeps its previous value.
            HasUserPass = false;
        }

        /// <summary>
        /// Determine if any action is forbidden for the current user
        /// </summary>
        /// <returns></returns>
        public bool HasForbiddenActions() {
            // Reports true as soon as any one permission is refused, for example a secured,
            // non-owner document with only bAllowPrint false.
            return !CanPrint() || !CanModify() || !CanExtract() ||
                !CanModifyAnnots() || !CanFillForms() || !CanAccessSupport() || !CanAssembleDoc();
        }

        /// <summary>
        /// Only a secured document opened by a non-owner is limited; in every other case the action
        /// is allowed.
        /// </summary>
        public bool CanPrint()
        {
            if (IsSecured)
            {
                if (!IsOwner)
                    return bAllowPrint;
            }
            return true;
        }

        public bool CanModify()
        {
            if (IsSecured)
            {
                if (!IsOwner)
                    return bAllowModify;
            }
            return true;
        }

        public bool CanExtract()
        {
            if (IsSecured)
            {
                if (!IsOwner)
                    return bAllowExtract;
            }
            return true;
        }

        public bool CanModifyAnnots()
        {
            // Same rule as CanPrint written as one expression: unsecured or owner means allowed,
            // otherwise the flag decides.
            return !IsSecured || IsOwner || bAllowAnnotModification;
        }

        public bool CanFillForms()
        {
            if (IsSecured)
            {
                if (!IsOwner)
                    return bAllowFillForms;
            }
            return true;
        }

        public bool CanAccessSupport()
        {
            if (IsSecured)
            {
                if (!IsOwner)
                    return bAllowAccessSupport;
            }
            return true;
        }
        
        public bool CanAssembleDoc()
        {
            return !IsSecured || IsOwner || bAllowAssembleDoc;
        }
    }
}
