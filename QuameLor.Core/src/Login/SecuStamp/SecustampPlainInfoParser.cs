/*
 * Turns the text body of an HTTP login reply into user data, roles, per-role validity strings and
 * signer subscription values. The constructor does all parsing in one pass. It throws only for a
 * null response or an empty body, and otherwise logs and skips lines it cannot handle. The query
 * methods then read the stored results. GetSignerSubscription derives a SignerSubscriptionMode
 * from the stored day strings on first use and caches it, and IsSignerSubscriptionInTrial builds
 * on that cache.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace QuameLor.Core.Login.SecuStamp
{
    /// <summary>
    /// <p>LoginInfoParser implementation for plain text login information in the SecuStamp format.</p>
    /// <p>The user data in SecuStamp format would look like this (without the whitespace):</p>
    /// <blockquote>FirstName;MyFirstName\r\nLastName;MyLastName\r\nAddress;My address XYZ\r\nTSCount;1\r\nSTCount;999\r\nRole;User_Role\r\nRole;SignatureOnly</blockquote>
    /// <p>where the first words represent keywords and the words after the semicolons represent
    /// the above-mentioned user's data. Except the <strong>Role</strong> keyword, there can be only one of each
    /// keywords present and each of them must start on a new line.</p>
    /// <p>The parser goes through the input line by line and for every keyword that it knows, it saves
    /// the value in its internal representation.</p>
    /// <p>Having the <strong>Role</strong> keyword more than once means that the user is bound
    /// to more than one role. After the data is parsed, it might be checked whether the login is performed by
    /// a licensed user by using the <code>HasRole</code> method.</p>
    /// </summary>
    public class SecustampPlainInfoParser : SecustampInfoParser
    {
        /// <summary>
        /// Day limits for the mode mapping: paid days from 0 to 30 count as EXPIRING, and trial
        /// days from 0 to 7 count as EXPIRING_TRIAL.
        /// </summary>
        public const int SUBSCRIPTION_EXPIRING_THRESHOLD = 30;
        public const int SUBSCRIPTION_TRIAL_EXPIRING_THRESHOLD = 7;
        public const int SUBSCRIPTION_UNDEFINED_DAYS = -99999;

        // The reply format described above: one "keyword;value" pair per line.
        private const string lineSeparator = "\r\n";
        /// <summary>
        /// Only the first two segments of a split line are read, so a value that itself contains
        /// ';' is cut at that character.
        /// </summary>
        private const string parSeparator = ";";
        private const string paramFirstName = "FirstName";
        private const string paramLastName = "LastName";
        private const string paramAddress = "Address";
        private const string paramTSCount = "TSCount";
        private const string paramSTCount = "STCount";
        private const string paramRole = "Role";
        private const string paramRoleValidity = "RoleValidity";
        private const string paramIDUser = "IDUser";
        private const string paramMasterID = "MasterID";
        private const string paramLogin = "Login";
        private const string paramEmail = "Email";
        private const string paramSignerInaccessibilityCode = "SignerInaccessibilityCode";
        private const string paramSignerInaccessibilityReason = "SignerInaccessibilityReason";
        private const string paramSignerQSDays = "SignerQSDays";
        private const string paramSignerQSTrialDays = "SignerQSTrialDays";
        private const string paramLansaTroSDKUrl = "LansaTroSDKUrl";

        /// <summary>
        /// The day values are kept as raw strings and are parsed only when the subscription mode or
        /// the day getters are requested.
        /// </summary>
        private string mSubscriptionDays = null;
        private string mTrialSubscriptionDays = null;
        /// <summary>
        /// Stays null until the first RoleValidity line arrives, and GetRoleValidityStr treats null
        /// as no data.
        /// </summary>
        private Dictionary<string,string> mRoleValidityDays = null;
        /// <summary>
        /// Cache flag for GetSignerSubscription; the inputs are set only in the constructor, so
        /// computing the mode once is enough.
        /// </summary>
        private bool mSignerSubscriptionChecked = false;
        private SignerSubscriptionMode mSignerSubscriptionMode;
        private string mLansaTroSDKUrl;
        private List<string> mRoles;
        /// <summary>
        /// Readonly, so it can only be set in this constructor, which it is through the TryParse
        /// out argument.
        /// </summary>
        private readonly int mSignerInaccessibilityReasonCode;
        private string mSignerInaccessibilityReason;

        /// <summary>
        /// Parses the whole reply at construction. The Logger indent is undone in the finally
        /// block, so logging stays balanced even when an exception escapes.
        /// </summary>
        public SecustampPlainInfoParser(HttpWebResponse response)
        {
            QuameLor.Core.Logging.Logger.Log("SecustampPlainInfoParser::SecustampPlainInfoParser", QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
            QuameLor.Core.Logging.Logger.Indent();
            try
            {
                Util.CheckInitialized();
                string[] separators = new string[] { parSeparator };

                string[] item;
                string parName;
                string parValue;

                // Starts with an empty role list, so HasRole and GetQSPlan see an empty list
                // rather than null when no Role line is present.
                Roles = new List<string>();
                mRoleValidityDays = null;
                SignerInaccessibilityReason = null;
                mSignerInaccessibilityReasonCode = 0;
                LansaTroSDKUrl = null;

                // A null response or an empty body is the only input that makes the constructor
                // throw a SecustampParserException.
                if (response == null)
                {
                    QuameLor.Core.Logging.Logger.Log("SecustampPlainInfoParser::SecustampPlainInfoParser - null response", QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
                    throw new SecustampParserException(QuameLor.Core.Properties.Resources.Error_Login_NullResponse);
                }
                string value = Util.GetHttpWebResponseText(response);

                if (string.IsNullOrEmpty(value))
                {
                    QuameLor.Core.Logging.Logger.Log("SecustampPlainInfoParser::SecustampPlainInfoParser - empty response", QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
                    throw new SecustampParserException(QuameLor.Core.Properties.Resources.Error_Login_EmptyResponse);
                }
                QuameLor.Core.Logging.Logger.DebugLog("SecuStamp response: {");
                QuameLor.Core.Logging.Logger.DebugLog(value.Replace(lineSeparator, "\r\n      "));
                QuameLor.Core.Logging.Logger.DebugLog("}");

        
                // RemoveEmptyEntries drops blank lines, including the one left by a trailing line
                // break.
                string[] lines = value.Split(new string[] { lineSeparator }, StringSplitOptions.RemoveEmptyEntries);
                if (lines == null)
                {
                    QuameLor.Core.Logging.Logger.Log("SecustampPlainInfoParser::SecustampPlainInfoParser - could not split response", QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
                    throw new SecustampParserException(QuameLor.Core.Properties.Resources.Error_Login_ProcessResponse);
                }

                // Go through each line of the response and parse the data.
                for (int i = 0; i < lines.Length; ++i)
                {
                    try
                    {
                        // A line such as "TSCount;1" becomes ["TSCount", "1"].
                        item = lines[i].Split(separators, StringSplitOptions.None);

                        // Lines without a ';' are skipped silently. Unknown keywords fall through
                        // every branch below and are ignored.
                        if (item == null || item.Length < 2)
                        {
                            //continue if the item is not valid
                            continue;
                        }
                        // Keywords are matched ignoring case. For a keyword other than Role that
                        // appears more than once, the last line wins.
                        parName = item[0];
                        parValue = item[1];
                        if (parName.Equals(paramFirstName, StringComparison.OrdinalIgnoreCase))
                        {
                            mFirstName = parValue;
                        }
                        else if (parName.Equals(paramLastName, StringComparison.OrdinalIgnoreCase))
                        {
                            mLastName = parValue;
                        }
                        else if (parName.Equals(paramAddress, StringComparison.OrdinalIgnoreCase))
                        {
                            mAddress = parValue;
                        }
                        else if (parName.Equals(paramTSCount, StringComparison.OrdinalIgnoreCase))
                        {
                            // A missing TSCount stays -1, while one that is present but not a
                            // number becomes -999999, so the two cases can be told apart.
                            if (!Int32.TryParse(parValue, out mTSCount))
                            {
                                mTSCount = -999999;
                            }
                        }
                        else if (parName.Equals(paramSTCount, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!Int32.TryParse(parValue, out mSTCount))
                            {
                                mSTCount = -999999;
                            }
                        }
                        else if (parName.Equals(paramRole, StringComparison.OrdinalIgnoreCase))
                        {
                            // Each Role line adds an entry, and duplicates are kept.
                            Roles.Add(parValue);
                        }
                        else if (parName.Equals(paramRoleValidity, StringComparison.OrdinalIgnoreCase))
                        {
                            if(mRoleValidityDays == null)
                            {
                                mRoleValidityDays = new Dictionary<string, string>();
                            }
                            if (parValue != null)
                            {
                                // "SignatureOnly:30" stores key "SignatureOnly" with value "30". A
                                // value with no ':' or a leading ':' is not stored. A repeated
                                // role key makes Add throw, and the per-line catch logs it and
                                // skips that line.
                                var pos = parValue.IndexOf(':');
                                if(pos > 0)
                                {
                                    mRoleValidityDays.Add(parValue.Substring(0,pos), parValue.Substring(pos == parValue.Length - 1 ? pos : pos + 1));
                                }
                            }
                        }
                        else if (parName.Equals(paramIDUser, StringComparison.OrdinalIgnoreCase))
                        {
                            // On a parse failure TryParse writes 0 into mIDUser, so a bad value
                            // yields 0 rather than the -1 default.
                            var res = Int64.TryParse(parValue, out mIDUser);
                        }
                        else if (parName.Equals(paramMasterID, StringComparison.OrdinalIgnoreCase))
                        {
                            // The master flag is set only by a MasterID line with an empty value.
                            // For a non-numeric value, mMasterUserID becomes 0.
                            mIsMaster = string.IsNullOrEmpty(parValue);
                            var res = Int32.TryParse(parValue, out mMasterUserID);
                        }
                        else if (parName.Equals(paramLogin, StringComparison.OrdinalIgnoreCase))
                        {
                            mLogin = parValue;
                        }
                        else if (parName.Equals(paramEmail, StringComparison.OrdinalIgnoreCase))
                        {
                            mEmail = parValue;
                        }
                        else if (parName.Equals(paramSignerInaccessibilityCode, StringComparison.OrdinalIgnoreCase))
                        {
                            // A non-numeric code leaves the reason code at 0.
                            var res = Int32.TryParse(parValue, out mSignerInaccessibilityReasonCode);
                        }
                        else if (parName.Equals(paramSignerInaccessibilityReason, StringComparison.OrdinalIgnoreCase))
                        {
                            SignerInaccessibilityReason = parValue;
                        }
                        else if (parName.Equals(paramSignerQSDays, StringComparison.OrdinalIgnoreCase))
                        {
                            QuameLor.Core.Logging.Logger.Log("mSubscriptionDays=" +parValue, QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
                            mSubscriptionDays = parValue;
                        }
                        else if (parName.Equals(paramSignerQSTrialDays, StringComparison.OrdinalIgnoreCase))
                        {
                            QuameLor.Core.Logging.Logger.Log("mTrialSubscriptionDays=" +parValue, QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
                            mTrialSubscriptionDays = parValue;
                        }
                        else if (parName.Equals(paramLansaTroSDKUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            LansaTroSDKUrl = parValue;
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are handled per line, so one bad line does not stop the
                        // remaining lines from being parsed.
                        QuameLor.Core.Logging.Logger.Log("SecustampPlainInfoParser::SecustampPlainInfoParser - could not parse line: " + lines[i] + " message: " + e.Message, QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
                        // Izgubi se ta podatek, a vsaj ostali še ostali. Poveličujem stabilnost. :)
                        continue;
                    }
                }
     

                // ce je bilo vse ok, bomo pol to videli iz hasRole metode     
            }
            finally
            {
                QuameLor.Core.Logging.Logger.Unindent();
                QuameLor.Core.Logging.Logger.Log("End SecustampPlainInfoParser::SecustampPlainInfoParser", QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// The setters are private; these values change only during construction.
        /// </summary>
        public string LansaTroSDKUrl { get => mLansaTroSDKUrl; private set => mLansaTroSDKUrl = value; }
        public List<string> Roles { get => mRoles; private set => mRoles = value; }
        public int SignerInaccessibilityReasonCode => mSignerInaccessibilityReasonCode;
        public string SignerInaccessibilityReason { get => mSignerInaccessibilityReason; private set => mSignerInaccessibilityReason = value; }

        /// <summary>
        /// Checks if the parsed information contains the specifed role, which is a mandatory input argument.
        /// </summary>
        /// <param name="role">The role, to check for in the login information. Mandatory input argument.</param>
        /// <returns>
        /// True, if the given role has been found in login information. False, if the given role hasn't been found
        /// or the login information hasn't been parsed yet.
        /// </returns>
        public bool HasRole(string role)
        {
            // The match uses the list's default string equality, so it is case-sensitive, unlike
            // the keyword matching in the parser.
            if ((Roles != null) && (role != null))
            {
                return Roles.Contains(role);
            }
            return false;
        }

        /// <summary>
        /// Returns the raw text after ':' for the role, or null when the role is null or empty, no
        /// RoleValidity line was parsed, or the role has no entry.
        /// </summary>
        public string GetRoleValidityStr(string role)
        {
            string validityDays = null;
            if (!string.IsNullOrEmpty(role) && mRoleValidityDays != null)
            {
                try
                {
                    var res = mRoleValidityDays.TryGetValue(role, out validityDays);
                }
                catch (Exception) { }
            }
            return validityDays;
        }
        /// <summary>
        /// Returns the number at the end of the first role that starts with QESSignHub-Plan, or -1
        /// when no role matches.
        /// </summary>
        public int GetQSPlan()
        {
            int plan = -1;
            if (Roles != null)
            foreach (var role in Roles)
            {
                try
                {
                    if (role.StartsWith("QESSignHub-Plan", StringComparison.OrdinalIgnoreCase))
                    {
                        // For "QESSignHub-Plan-3" the last '-' precedes "3", so the plan is 3. For
                        // a role with no digits after that dash, TryParse sets plan to 0, and 0 is
                        // returned.
                        var pos = role.LastIndexOf('-');
                        if (pos > 0)
                        {
                            int.TryParse(role.Substring(pos + 1), out plan);
                            return plan;
                        }
                    }
                }
                catch(Exception)
                {}
                }
            return plan;
        }
        /// <summary>
        /// Returns NOTPAID when the paid-days value is missing, empty or AVAILABLE. Otherwise it
        /// prefers the trial days and falls back to the paid days.
        /// </summary>
        private SignerSubscriptionMode _getSignerSubscription()
        {
            if (!string.IsNullOrEmpty(mSubscriptionDays))
            {

                if(!mSubscriptionDays.Equals("AVAILABLE", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {                        
                        try
                        {
                            // When no SignerQSTrialDays line was parsed, Int32.Parse throws on
                            // null. The inner catch then drops to the paid-day mapping. For
                            // example, trial 8 gives TRIAL, 7 gives EXPIRING_TRIAL and -1 gives
                            // EXPIRED_TRIAL.
                            var trialDays = GetSignerSubscriptionTrialDays();
                            if (trialDays < 0)
                                return SignerSubscriptionMode.EXPIRED_TRIAL;
                            else if (trialDays <= SUBSCRIPTION_TRIAL_EXPIRING_THRESHOLD)
                                return SignerSubscriptionMode.EXPIRING_TRIAL;
                            else
                                return SignerSubscriptionMode.TRIAL;
                        }
                        catch (Exception) { }
                        // If the paid days are not a number, Parse throws, the outer catch logs
                        // the raw text, and the result is NOTPAID.
                        return GetSignerSubscription(GetSignerSubscriptionDays());
                    }
                    catch (Exception)
                    {
                        QuameLor.Core.Logging.Logger.Log("SecustampPlainInfoParser::getSignerSubscription: failed to parse " + mSubscriptionDays, QuameLor.Core.Logging.Logger.Verbosity.DEFAULT);
                    }
                }

            }

            return SignerSubscriptionMode.NOTPAID;
        }

        /// <summary>
        /// Parses the experation date for the Signer.
        /// </summary>
        public SignerSubscriptionMode GetSignerSubscription()
        {
            // The first call computes and stores the mode; every later call returns the stored
            // value.
            if (!mSignerSubscriptionChecked)
            {
                mSignerSubscriptionMode = _getSignerSubscription();
                mSignerSubscriptionChecked = true;
            }
            return mSignerSubscriptionMode;
        }
        /// <summary>
        /// Maps days to a mode: -1 gives EXPIRED, 0 to 30 give EXPIRING, and 31 or more give VALID.
        /// </summary>
        private SignerSubscriptionMode GetSignerSubscription(int days)
        {
            if (days < 0)
                return SignerSubscriptionMode.EXPIRED;
            else if (days <= SUBSCRIPTION_EXPIRING_THRESHOLD)
                return SignerSubscriptionMode.EXPIRING;
            else
                return SignerSubscriptionMode.VALID;
        }
        /// <summary>
        /// Return the number of days for the user to continue using the application as a signer.
        /// </summary>
        public int GetSignerSubscriptionDays()
        {
            // Throws when the stored value is null or not an integer, for example when it is
            // AVAILABLE; callers must handle the exception.
            return Int32.Parse(mSubscriptionDays);
        }
        /// <summary>
        /// Returns the number of days until the trial subscription expires.
        /// </summary>
        public int GetSignerSubscriptionTrialDays()
        {
            // Throws when no trial-days line was parsed, because the stored value is then null.
            return Int32.Parse(mTrialSubscriptionDays);
        }

        /// <summary>
        /// Goes through the cached mode, so an expired trial (EXPIRED_TRIAL) does not count as in
        /// trial.
        /// </summary>
        public bool IsSignerSubscriptionInTrial()
        {
            var subscriptionMode = GetSignerSubscription();
            return subscriptionMode == SignerSubscriptionMode.TRIAL ||
                subscriptionMode == SignerSubscriptionMode.EXPIRING_TRIAL;
        }

        /// <summary>
        /// The numbers are set explicitly, so values stored or compared as integers keep their
        /// meaning if members are reordered.
        /// </summary>
        public enum SignerSubscriptionMode
        {
            NOTPAID = 0, VALID=1, EXPIRING=2, EXPIRED=3, 
            TRIAL = 4, EXPIRING_TRIAL = 5, EXPIRED_TRIAL = 6}
    }
}
