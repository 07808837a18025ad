/*
 * Collects the facts about one signing operation for logging: input and output file name, size and
 * SHA-1 hash, the duration, the result code and text, and certificate and reason details read from
 * a sign record. A caller sets the input, wraps the work in StartSigning and EndSigning, sets the
 * output, result and record, and then reads the getters. Reset returns the fields to their
 * defaults so an instance can be reused. Active becomes true once signing starts or a duration is
 * set directly, and only Reset clears it.
 */
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.CustomUrlScheme;
using WebAPI = QuameLor.Core.CustomUrlScheme.WebAPI;

using System.Diagnostics;

namespace QuameLor.Core
{
    public class WSSignatureLogInfo
    {
        private FileProperties mSignedProps;

        private FileProperties mOutputProps;

        private SignLog.SignRecord mSignRecord;

        private Stopwatch mDurationStopwatch;

        private int mDetailedResultCode;

        private string mDetailedResultString;

        /// <summary>
        /// ResultCode is separate from DetailedResult; neither its setter nor Reset writes this
        /// field.
        /// </summary>
        public WebAPI.WebAPIDetailedResult ResultCode;

        private string mInputFilePath;

        private string mInputFileName;

        private string mOutputFileName;

        private long mTotalMilliseconds;

        public bool UsedTS;

        private WebAPI.WebAPIDetailedResult mDetailedResult;

        private bool mActive;

        public string InputFile
        {
            get
            {
                return mInputFilePath;
            }
            private set
            {
                mInputFilePath = value;
            }
        }

        public string InputFileName => Util.StringOrEmpty(mInputFileName);

        /// <summary>
        /// Size and hash read as 0 and an empty string until a file has been set.
        /// </summary>
        public long InputSize => mSignedProps?.LoadLength ?? 0;

        public string InputHash => mSignedProps?.HashHex ?? "";

        public string OutputFileName => Util.StringOrEmpty(mOutputFileName);

        public long OutputSize => mOutputProps?.LoadLength ?? 0;

        public string OutputHash => mOutputProps?.HashHex ?? "";

        public long TotalMilliseconds
        {
            get
            {
                return mTotalMilliseconds;
            }
            private set
            {
                mTotalMilliseconds = value;
            }
        }

        // Result
        public WebAPI.WebAPIDetailedResult DetailedResult
        {
            get
            {
                return mDetailedResult;
            }
            // The setter keeps the numeric code and the text in step with the enum. SetError can
            // later overwrite both without changing the enum, so GetResultCode may then disagree
            // with DetailedResult.
            set
            {
                mDetailedResult = value;
                mDetailedResultCode = (int)mDetailedResult;
                mDetailedResultString = mDetailedResult.ToString();
            }
        }

        public bool Active
        {
            get
            {
                return mActive;
            }
            private set
            {
                mActive = value;
            }
        }

        public WSSignatureLogInfo()
        {
            Reset();
        }

        /// <summary>
        /// Order matters here: the DetailedResult setter first fills the code and text from
        /// SigningCanceled, then the next lines overwrite them with 0 and an empty string.
        /// InputFile, ResultCode and the stopwatch are left as they were.
        /// </summary>
        public void Reset()
        {
            mSignedProps = null;
            mOutputProps = null;
            mInputFileName = mOutputFileName = string.Empty;
            mSignRecord = null;
            DetailedResult = WebAPI.WebAPIDetailedResult.SigningCanceled;
            TotalMilliseconds = 0;
            UsedTS = false;
            mDetailedResultCode = 0;
            mDetailedResultString = string.Empty;
            Active = false;
        }

        public void SetInputFile(string path, string name = null)
        {
            // A name passed in wins; otherwise the name is taken from the path held in the file
            // properties.
            mSignedProps = new FileProperties(path, HashAlg.SHA1);
            InputFile = path;
            mInputFileName = name ?? Util.ExtractFileName(mSignedProps.Path, true);
        }

        public void SetInputFile(WebAPI.WebAPIFileInput webApiInput)
        {
            SetInputFile(webApiInput.Path, webApiInput.Name);
        }

        /// <summary>
        /// fileProps may be null; InputFile then becomes null and size and hash fall back to their
        /// defaults.
        /// </summary>
        public void SetInputFileProps(FileProperties fileProps, string name = null)
        {
            mSignedProps = fileProps;
            InputFile = fileProps?.Path;
            mInputFileName = name ?? Util.ExtractFileName(mSignedProps?.Path, true);
        }

        /// <summary>
        /// The stopwatch is reused, and resetting it before Start stops a second run from adding to
        /// the time of the first.
        /// </summary>
        public void StartSigning()
        {
            Active = true;
            if (mDurationStopwatch == null)
            {
                mDurationStopwatch = new Stopwatch();
            }
            else
            {
                mDurationStopwatch.Reset();
            }

            mDurationStopwatch.Start();
        }

        /// <summary>
        /// This does nothing unless the stopwatch is running, so a repeated call or a call without
        /// StartSigning keeps the earlier TotalMilliseconds.
        /// </summary>
        public void EndSigning()
        {
            if (mDurationStopwatch == null || !mDurationStopwatch.IsRunning)
            {
                return;
            }
            mDurationStopwatch.Stop();
            TotalMilliseconds = mDurationStopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// A null path leaves any output already recorded unchanged.
        /// </summary>
        public void SetOutputFile(string path, string name = null)
        {
            if (path == null)
            {
                return;
            }
            mOutputProps = new FileProperties(path, HashAlg.SHA1);
            mOutputFileName = name ?? Util.ExtractFileName(mOutputProps.Path, true);
        }

        public void SetError(int code, string msg)
        {
            mDetailedResultCode = code;
            mDetailedResultString = msg;
        }

        public int GetResultCode()
        {
            return mDetailedResultCode;
        }

        public string GetResultString()
        {
            return mDetailedResultString;
        }

        public void SetSignRecord(SignLog.SignRecord signRecord)
        {
            mSignRecord = signRecord;
        }

        public string GetCertificateSubjectCN()
        {
            return mSignRecord?.SigningCertSubjectCN;
        }

        public string GetReason()
        {
            return mSignRecord?.Reason;
        }

        public string GetLocality()
        {
            return mSignRecord?.Location;
        }

        /// <summary>
        /// Returns SignatureType.Default when no sign record has been set.
        /// </summary>
        public SignLog.SignatureType GetSignatureType()
        {
            return mSignRecord?.SigType ?? SignLog.SignatureType.Default;
        }

        public bool IsStandaloneTimeStamp()
        {
            return mSignRecord != null && mSignRecord.TimeStampStandalone;
        }

        /// <summary>
        /// True when the time-stamp certificate's subject CN contains the fixed marker text,
        /// ignoring case.
        /// </summary>
        public bool IsTimeStampFromPostSignum()
        {
            return Util.StringOrEmpty(GetTimeStampCertSubjectCN()).ContainsIgnoreCase("NH-OCTISIGN-TCU");
        }

        public string GetTimeStampCertSubjectCN()
        {
            return mSignRecord?.TimeStampCertSubjectCN;
        }

        public string GetTimeStampCertSerial()
        {
            return mSignRecord?.TimeStampCertSerial;
        }

        /// <summary>
        /// Sets the duration without the stopwatch. A later EndSigning while the stopwatch is
        /// running would overwrite it.
        /// </summary>
        public void SetSigningDuration(long miliseconds)
        {
            TotalMilliseconds = miliseconds;
            Active = true;
        }
    }
}
