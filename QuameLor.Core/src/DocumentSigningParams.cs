using System;
using System.IO;
using Newtonsoft.Json;
using static System.FormattableString;

namespace QuameLor.Core
{
    /// <summary>
    /// Define a file and its signing-related properties
    /// </summary>
    /// <remarks>
    /// CertDlgOptions is marked as IGNORE for serialization purposes.
    /// </remarks>
    public class DocumentSigningParams
    {
        /// <summary>
        /// Path to the actual input file (REQUIRED!)
        /// </summary>
        public string InputFile;
        
        /// <summary>
        /// Path to the original file (if this ran through a conversion step like OpenXML under Office)
        /// </summary>
        private string mSource;
        
        /// <summary>
        /// Allow caller to disable display of printable office documents that have been targetted by signature
        /// </summary>
        public bool ShowOfficePreview;

        /// <summary>
        /// Optional set of options to control signing experience
        /// </summary>
        [JsonIgnore]
        public CertDlg.CertDlgOptions CertDlgOptions;

        /// <summary>
        /// When Save As dialog is invoked, this is the default directory the user sees.
        /// </summary>
        public string DefaultSavePath;

        /// <summary>
        /// When Save As dialog is invoked, this is the default filename the user sees.
        /// </summary>
        public string DefaultFileName;

        /// <summary>
        /// Tell the application to close when signing is finished
        /// </summary>
        public bool ExitWhenFinished;

        /// <summary>
        /// Indicate the InputFile will be deleted after signing completes.
        /// </summary>
        public bool DeleteInputWhenFinished;

        /// <summary>
        /// Clear sets this to true, so prompting is on unless a caller turns it off.
        /// </summary>
        public bool PromptDisplayPDFOutputInSigner;
        /// <summary>
        /// Indicates WebAPI should exit the callback after validation and before signing starts.
        /// </summary>
        public bool WebAPI_ReturnImmediately;

        /// <summary>
        /// Indicates if signing should present visible or invisible signature
        /// </summary>
        public bool Visualize;
        
        /// <summary>
        /// Visual signature attributes
        /// </summary>
        public VisualSignatureParams VisualizationAttributes;

        /// <summary>
        /// Target certificate to use to sign content without UI involvement
        /// </summary>
        public SBX509.TElX509Certificate RequestedCertificate;
        
        /// <summary>
        /// You can automatically select a signing profile/cert if one is known (via JSON or default)
        /// </summary>
        public string RequestedSigningProfileId;

        /// <summary>
        /// Disallow selecting signing profile/cert automatically (allow only provided RequestedSigningProfileId as default)
        /// </summary>
        public bool DefaultSigningProfileNeedsConfirmation;

        /// <summary>
        /// Metadata about the document we're planning to sign
        /// </summary>
        private FileProperties mFileProps;

        /// <summary>
        /// Clear sets FileProps to null, so the empty FileProperties has to be assigned after it.
        /// </summary>
        public DocumentSigningParams()
        {
            Clear();
            // No path is given here, so the FileProperties has no path, a zero length and an empty
            // hash.
            FileProps = new FileProperties();
        }

        public DocumentSigningParams(string File, string Source = null)
        {
            Clear();
            InputFile = File;
            this.Source = Source;
            // This hashes the file right away and reads its length; a missing or unreadable file
            // is left to FileProperties to handle.
            FileProps = new FileProperties(File);
        }

        public string Source
        {
            get
            {
                return mSource;
            }
            private set
            {
                mSource = value;
            }
        }

        public FileProperties FileProps
        {
            get
            {
                return mFileProps;
            }
            private set
            {
                mFileProps = value;
            }
        }

        /// <summary>
        /// Reset the fields to their defaults
        /// </summary>
        private void Clear()
        {
            // DefaultFileName, Visualize, VisualizationAttributes and the signing-profile fields
            // are not reset here and keep their field defaults.
            InputFile = null;
            mSource = null;
            FileProps = null;
            ShowOfficePreview = true;
            CertDlgOptions = null;
            DefaultSavePath = null;
            ExitWhenFinished = false;
            DeleteInputWhenFinished = false;
            PromptDisplayPDFOutputInSigner = true;
            WebAPI_ReturnImmediately = false;
            RequestedCertificate = null;
        }

        /// <summary>
        /// Returns false for an empty path or when the delete throws; every failure is logged and
        /// never thrown.
        /// </summary>
        public bool DeleteInputFile()
        {
            try
            {
                if (string.IsNullOrEmpty(InputFile))
                {
                    return false;
                }
                Logging.Logger.Log("DELETING input file", Logging.Logger.Verbosity.DEFAULT);
                // File.Delete does not throw for a file that does not exist, so true here does not
                // prove a file was actually removed.
                File.Delete(InputFile);
                return true;
            }
            catch(Exception e)
            {
                Logging.Logger.Log("Cannot Delete input file: " + e.ToString(), Logging.Logger.Verbosity.DEFAULT);
                return false;
            }
        }
    }
}
