using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using QuameLor.Core.Login;
using QuameLor.Core.Login.SecuStamp;
using QuameLor.Core.Logging;
using QuameLor.Core.Login.Sofa;
using QuameLor.Core.FormFlow;


namespace QuameLor.Core
{
  /// <summary>
  /// Core data for current user login
  /// 
  /// This class manages current settings for currently logged in user
  /// 
  /// This is the Wrapper class for `AppLogin`
  /// </summary>
  /// 
  public class CurrentUserData
  {
    #region Properties
    /// <summary>
    /// Login type
    /// </summary>
    /// 
    public enum LoginType
    {
      Login602ID = 1,
      LoginCompany = 2,
      LoginSofa = 3,
      LoginFree = 4,
      LoginOAuth = 5,
      // The App's names for the same types (an Entra login is an OAuth login).
      ETLTD = Login602ID,
      ETCO = LoginCompany,
      SofaLogin = LoginSofa,
      OAuth = LoginOAuth,
      MSEntra = LoginOAuth
    };
    /// <summary>
    /// A fresh instance counts as a 602ID login until a URL or a login object says otherwise.
    /// </summary>
    private LoginType mLoginType = LoginType.Login602ID;
    public LoginType Type { get { return mLoginType; }
      set {
        Logger.Log($"CurrentUserData:Type <- {value}", Logger.Verbosity.DEFAULT);
        mLoginType = value;
        // Setting any type other than company clears URL, so callers must assign Type before URL
        // or the URL they set is lost.
        if(value != LoginType.LoginCompany) URL = null;
      }
    }

    /// <summary>
    /// URL of company servers. NULL = USE_602
    /// May allow to clear the URL in SIGN, PAY mode
    /// </summary>
    ///     
    private string mUrl;
    public string URL {
      get { return mUrl; }
      set
      {
        mUrl = value;
        Logger.Log("CurrentUserData:URL <- " + Util.StringValueOrNullStr(value), Logger.Verbosity.DEFAULT);
      }
    }

    public string UserName;

    private EncryptedString mEncPassword;
    public string Password { get { return mEncPassword?.ToString(); }
      set { mEncPassword = new EncryptedString(value); }
    }
    public string FirstName = "";
    public string LastName = "";

    /// <summary>
    /// -999999 marks a count that has not been received yet.
    /// </summary>
    public int TSCount = -999999;
    public int STCount = -999999;
    /// <summary> Store the CASID Identity Server info </summary>
    public bool Remember;
    public bool IsSofaLogin;
    public string SigImagePath;


    /// Describes what the server has reported on the user account status.
    public enum eAccountStatus : int
    {
      /// No login data.
      NA,
      /// Trial but still valid.
      Trial,
      /// Trial expired.
      ExpiredTrial,
      /// Full version.
      Full
    };
    
    private eAccountStatus mAccountStatus;
    public eAccountStatus AccountStatus
    {
      get {  return mAccountStatus; }
      set
      {
        Logger.Log($"CurrentUserData:AccountStatus <- {value}", Logger.Verbosity.DEFAULT);
        mAccountStatus = value;
      }
    }
    /// <summary>
    /// MinValue means no trial end date is known.
    /// </summary>
    public DateTime TrialValidTo = DateTime.MinValue;

    private int mQSPlan = -1;
    public int QSPlan
    {
      get { return mQSPlan; }
      set {
        mQSPlan = value;
      }
    }
    /// Signer subscription
    /// 

    private SecustampPlainInfoParser.SignerSubscriptionMode mSignerSubscriptionMode;
    public SecustampPlainInfoParser.SignerSubscriptionMode SignerSubscriptionMode
    {
        get
        {
            // A company login always reports VALID here. The private mode checks below read the
            // stored field directly, so payment and purchase decisions still follow the stored
            // mode for company logins.
            if(Type == LoginType.LoginCompany) return SecustampPlainInfoParser.SignerSubscriptionMode.VALID;
            else return mSignerSubscriptionMode;
        }
        set
        {
            Logger.Log($"CurrentUserData:SignerSubscriptionMode <- {value}", Logger.Verbosity.DEFAULT);
            mSignerSubscriptionMode = value;
            // Any assignment, even NOTPAID, marks the subscription as known. After that,
            // GetDataFromLoginInfoParser keeps the existing mode until Forget resets this flag.
            SignerSubscriptionSet = true;
        }
    }

    private int mSignerSubscriptionDays = -99999;
    public int SignerSubscriptionDays { get { return mSignerSubscriptionDays; }
      set {
        mSignerSubscriptionDays = value;
        // A value of zero or more enables Lansatro, and a negative one disables it. For example, 0
        // days enables it and -1 disables it. The field initializer does not run this setter, so a
        // new instance starts with Lansatro off.
        LansatroAvailable = mSignerSubscriptionDays >= 0;
      } }

    private bool mSignerSubscriptionSet;
    public bool SignerSubscriptionSet { get { return mSignerSubscriptionSet; } private set { mSignerSubscriptionSet = value; } }

    private int mSignerSubscriptionTrialValidDays = -99999;
    public int SignerSubscriptionTrialDays { get { return mSignerSubscriptionTrialValidDays; } set { mSignerSubscriptionTrialValidDays = value; } }

    /// Used for communicating whether we already successfully retrieved this info from the services. Used in MainMenu -> DoAccountRefresh
    private bool mLoadedFromHKLM;
    /// <summary>
    /// This is set only when credentials came from HKLM, and it is not reset by Forget.
    /// </summary>
    public bool LoadedFromHKLM { get { return mLoadedFromHKLM; } set { mLoadedFromHKLM = value; } }

    /// Account status
    /// 

    private List<string> mRoles;
    public List<string> Roles
    {
      get
      {
        return mRoles;
      }
      set
      {
        mRoles = value;
        // A null list leaves QSPlan and LansatroAvailable as they were.
        if (null == mRoles)
          return;

        Logger.Log($"Roles {mRoles.Count}: ({string.Join(",", mRoles)})", Logger.Verbosity.DEFAULT);

        foreach (var role in mRoles)
        {
          try
          {
            // Only the first role with the QS plan prefix is handled, and the loop stops there, so
            // roles listed after it are never examined. The plan number is the text after the last
            // '-', so a role ending in "-3" gives plan 3.
            if (role.StartsWith(Constants.LOGIN_ROLE_QS_PLAN_PREFIX))
            {
              LansatroAvailable = true;
              var index = role.LastIndexOf('-');
              // A '-' at position 0, or no '-' at all, ends the scan without changing QSPlan,
              // though Lansatro is already enabled.
              if (index <= 0)
                break;

              if (int.TryParse(role.Substring(index + 1), out int qsPlan))
                QSPlan = qsPlan;
              break;
            }
            if (role.StartsWith(Constants.LOGIN_ROLE_LANSATRO))
            {
              LansatroAvailable = true;
            }
          }
          catch (Exception)
          {
          }
        }
      }
    }

    [Obsolete]
    public string SofaToken;

    private bool mLansatroAvailable = false;
    public bool LansatroAvailable
    {
        get { return mLansatroAvailable; }
        set
        {
            Logger.Log($"CurrentUserData:mLansatroAvailable <- {value}", Logger.Verbosity.DEFAULT);
            mLansatroAvailable = value;
        }
    }

    public bool LoginSkipped;

    /// <summary>
    /// Associated AppLogin      
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(LoginJsonConverter))]
    public AppLogin AssociatedAppLogin { get; set; }

    /// <summary>
    /// Remote signing service available or not
    /// </summary>
    /// 
    private bool mRemoteSigningAvailable;
    public bool RemoteSigningAvailable
    {
      get { return mRemoteSigningAvailable; }
      set {
        
        Logger.Log("CurrentUserData:mRemoteSigningAvailable <- " + value.ToString(), Logger.Verbosity.DEFAULT);
        mRemoteSigningAvailable = value;
      }
    }

    /// <summary>
    /// Remote signing URL.
    /// </summary>
    private string mRemoteSigningURL;
    public string RemoteSigningURL
    {
      get { return mRemoteSigningURL; }
      set { mRemoteSigningURL = value; }
    }

    /// <summary>
    /// HSM cert management availability.
    /// 
    /// Sofa Sign & Certificates has `HSM` module.
    /// User has to buy this module to manage the HSM certificates.
    /// </summary>

    private bool mHasHSMCertManagementAvailable;
    public bool HasHSMCertManagementAvailable
    {
      get { return mHasHSMCertManagementAvailable; }
      set
      {
        Logger.Log("CurrentUserData:mHasHSMCertManagementAvailable <- " + value.ToString(), Logger.Verbosity.DEFAULT);
        mHasHSMCertManagementAvailable = value;
      }
    }

    /// <summary> Stores the FormFlow authentication. </summary>
    /// 
    public FFAuth FFAuth;

    #endregion

    /// <summary>
    /// Factory to create CurrentUserData from AppLogin
    /// </summary>
    /// <param name="appLogin">An applogin</param>
    /// <returns>CurrentUserData</returns>
    public static CurrentUserData CreateFromAppLogin(AppLogin appLogin)
    {
      // Only company logins carry a URL. Every other login gets a null URL and the Sofa flag,
      // which FixLoginType then turns into the type.
      if(appLogin is AppLoginCompany)
      {
        AppLoginCompany appLoginCompany = appLogin as AppLoginCompany;
        return new CurrentUserData(appLoginCompany.Username, appLoginCompany.Password, appLoginCompany.URL);
      }
      return new CurrentUserData(appLogin.Username, appLogin.Password, appLogin is AppLoginSofa);
    }

    /// <summary>
    /// Default ctor
    /// </summary>
    public CurrentUserData()
    {
    }

    /// <summary>Load settings from Registry</summary>
    /// <param name="LoadFromRegistry">Whether to load settings from Registry.</param>
    public CurrentUserData(bool LoadFromRegistry)
    {
      Util.CheckInitialized();
      // Type is set before URL because the Type setter may clear URL.
      Type = LoginType.Login602ID;
      URL = null;
      UserName = null;
      Password = null;
      Remember = false;
      SigImagePath = null;

      if (LoadFromRegistry)
      {
        Logger.Indent();
        Logger.Log($"METHOD_ENTRY",
          Logger.Verbosity.DEFAULT);

        try
        {
          bool needsReencrypt = false;

          // Load HKLM settings.
          string szHKLM_Url = RegistrySettings.Auth.UrlHKLM;
          string szHKLM_User = RegistrySettings.Auth.UserHKLM;

          // Machine-wide (HKLM) settings take precedence over per-user (HKCU) settings. A
          // non-empty URL or a non-empty user name is enough to take the whole set from that hive.
          if ((!String.IsNullOrEmpty(szHKLM_Url)) || (!String.IsNullOrEmpty(szHKLM_User)))
          {
            LoadedFromHKLM = true;
            Logger.Log($"Values from HKLM not empty (url: {szHKLM_Url}, username: {szHKLM_User})", 
              Logger.Verbosity.DEFAULT);

            URL = szHKLM_Url;
            UserName = szHKLM_User;
            Logger.Log($"Sucessfully unprotected username.", Logger.Verbosity.DEFAULT);


            // HKLM passwords are unprotected with machine scope and HKCU passwords with user
            // scope. The scope must match the one used when the value was stored.
            Password = Util.Unprotect(RegistrySettings.Auth.PassHKLM, Constants.REG_ENT_LOGIN_PASS, out needsReencrypt, DataProtectionScope.LocalMachine);
            
            // When the stored value asks for it, the password is written back to the same hive and
            // scope.
            if(needsReencrypt)
            {
              bool res = Util.ReEncryptInRegistry(Util.GetCallerHKLM(), Constants.REG_SUB_AUTH_KEY, Password, Constants.REG_ENT_LOGIN_PASS, DataProtectionScope.LocalMachine);
            }
            
            Remember = true;
          }
          else
          {
            Logger.Log($"Values from HKLM empty (url: {szHKLM_Url}, username: {szHKLM_User}).", 
              Logger.Verbosity.DEFAULT);

            string szHKCU_Url = RegistrySettings.Auth.UrlHKCU;
            string szHKCU_User = RegistrySettings.Auth.UserHKCU;

            if ((!String.IsNullOrEmpty(szHKCU_Url)) || (!String.IsNullOrEmpty(szHKCU_User)))
            {
              Logger.Log($"URL and username from HKCU present (url: {szHKCU_Url}, username: {szHKCU_User}).", 
                Logger.Verbosity.DEFAULT);

              URL = szHKCU_Url;
              UserName = szHKCU_User;

              Password = Util.Unprotect(RegistrySettings.Auth.PassHKCU, Constants.REG_ENT_LOGIN_PASS, out needsReencrypt, DataProtectionScope.CurrentUser);
              if (needsReencrypt)
              {
                bool res = Util.ReEncryptInRegistry(Util.GetCallerHKCU(), Constants.REG_SUB_AUTH_KEY, Password, Constants.REG_ENT_LOGIN_PASS, DataProtectionScope.CurrentUser);
              }
              
              Remember = true;
            }
            else
            {
              Logger.Log($"Values from HKCU empty.", Logger.Verbosity.DEFAULT);
            }
          }

          // The type is derived from what was loaded. A non-empty URL makes this a company login,
          // and IsSofaLogin is still false here, so a login loaded from the registry never becomes
          // Sofa.
          FixLoginType();

          // Other sources are read only when the client was not started from a tool window.
          if (Util.GetCallingApp() == Constants.ToolWindow.None) {
            ReadDataFromOtherSources();
          }

          Logger.Log($"METHOD_EXIT",
            Logger.Verbosity.DEFAULT);
        }
        catch (Exception e)
        {
          Logger.Log($"METHOD_EXIT - FAILED: {e.ToString()}",
            Logger.Verbosity.DEFAULT);
        }
        finally
        {
          Logger.Unindent();
        }

      }
    }

    public CurrentUserData(string username, string password, string url)
    {
      this.UserName = username;
      this.Password = password;
      this.URL = url;
      IsSofaLogin = false;
      this.Remember = true;
      FixLoginType();
      ReadDataFromOtherSources();
    }

    private CurrentUserData(string username, string password, bool isSofaLogin)
    {
      this.UserName = username;
      this.Password = password;
      this.URL = null;
      IsSofaLogin = isSofaLogin;
      this.Remember = true;
      FixLoginType();
      ReadDataFromOtherSources();
    }


    /// <summary>
    /// Forget(false) clears only the in-memory state and leaves the registry untouched.
    /// </summary>
    ~CurrentUserData()
    {
      Logger.Log($"METHOD_ENTRY <- nevermind anything bellow, this will be deleted soon.",
        Logger.Verbosity.DEFAULT);

      Forget(false);
    }

    /// <summary>
    /// Ensura sync between `AppLogin` & `CurrentUserData`
    /// </summary>
    /// <param name="login"></param>
    public void AssociateWithAppLogin(AppLogin login, string urlOverride = null)
    {
      AssociatedAppLogin = login;
      if(login == null)
        return;

      UserName = login.Username;

      Password = login.Password;

      if (login is _AppLoginOAuth)
      {
        // An OAuth login takes its URL only from urlOverride, so the URL becomes null when no
        // override is given.
        Type = LoginType.LoginOAuth;
        URL = urlOverride;  // allow URL from FFAuth
        return;
      }
      else if (login is AppLoginCompany)
      {
        Type = LoginType.LoginCompany;

        // For a company login the URL is chosen in this order: the FormFlow LansaTro URL, then
        // urlOverride, then the company login's own URL.
        if (!string.IsNullOrEmpty(FFAuth?.LansaTroUrl))
          URL = FFAuth.LansaTroUrl;
        else if (!string.IsNullOrEmpty(urlOverride))
          URL = urlOverride;
        else
          URL = (login as AppLoginCompany).URL;
        return;
      }
      else if (login is AppLogin602)
        Type = LoginType.Login602ID;
      else if (login is AppLoginSofa)
        Type = LoginType.LoginSofa;
      else
        Type = LoginType.LoginFree;

      // This runs after Type is set, so the override survives the Type setter clearing URL.
      URL = urlOverride;
    }

    private void FixLoginType()
    {
      if (!String.IsNullOrEmpty(URL))
      {
        Type = LoginType.LoginCompany;
        return;
      }
      if(IsSofaLogin)
      {
        Type = LoginType.LoginSofa;
        return;
      }
      Type = LoginType.Login602ID;
    }

    private void ReadDataFromOtherSources()
    {
    }

    public bool Has602ID()
    {
      if (this.Type != LoginType.Login602ID)
        return false;
      if ((String.IsNullOrEmpty(this.UserName)) || (String.IsNullOrEmpty(this.Password)))
        return false;

      return true;
    }

    public bool HasExpired()
    {
      bool res = false;
      if (this.Type == LoginType.Login602ID)
      {
        if (this.AccountStatus == eAccountStatus.ExpiredTrial)
        {
          res = true;
        }
      }
      return res;
    }

    public void Forget(bool RemoveFromRegistry)
    {
      Logger.Log($"METHOD_ENTRY", Logger.Verbosity.DEFAULT);
      Logger.Indent();

      Type = LoginType.Login602ID;
      URL = this.UserName = null;
      this.Password = null;
      this.Remember = false;
      this.LoginSkipped = false;

      // The list is cleared in place, which also empties the list object that was handed to the
      // Roles setter.
      if (null != mRoles)
        mRoles.Clear();
      // The field is set directly, so no logging or side effect runs and QSPlan is back to -1 (no
      // plan).
      mQSPlan = -1;

      if (RemoveFromRegistry)
      {
        try
        {
          Logger.Log($"Removing user info from registry HKCU.", Logger.Verbosity.DEFAULT);
          RegistrySettings.Auth.DeleteFromHKCU();
          Logger.Log($"User info from registry REMOVED.", Logger.Verbosity.DEFAULT);
        }
        catch (Exception e)
        {
          Logger.Log($"Failed to delete login info from registry: {e}", Logger.Verbosity.DEFAULT);
        }
      }

      // -1 goes through the setter and so also turns Lansatro off.
      SignerSubscriptionDays = -1;
      // Assigning the mode sets SignerSubscriptionSet to true as a side effect, so the reset on
      // the next line must come after this one.
      SignerSubscriptionMode = SecustampPlainInfoParser.SignerSubscriptionMode.NOTPAID;
      SignerSubscriptionTrialDays = -1;
      SignerSubscriptionSet = false;
      AssociatedAppLogin = null;
      LansatroAvailable = false;
      RemoteSigningAvailable = false;
      RemoteSigningURL = null;
      HasHSMCertManagementAvailable = false;
      FFAuth = null;

      Logger.Unindent();
      Logger.Log($"METHOD_EXIT", Logger.Verbosity.DEFAULT);
    }

    /// <summary>
    /// Concat first name and last name with single space
    /// Empty string is returned if both first name and last name are missing
    /// </summary>
    /// <param name="bReturnUnknownWhenEmpty"></param>
    /// <returns>firstname lastname</returns>
    public string GetFullName(bool bReturnUnknownWhenEmpty = false)
    {
      string fullName = string.Join(" ", new[] { FirstName, LastName }.Where(n => !string.IsNullOrEmpty(n)));
      // A name made only of spaces counts as empty when the "unknown" text is requested.
      if(String.IsNullOrWhiteSpace(fullName) && bReturnUnknownWhenEmpty)
      {
        return Properties.Resources.Unknown_Neutrum;
      }
      return fullName;
    }

    public bool HasQSPlan()
    {
      // A 602ID login always counts as having a QS plan. Other types need a plan number of zero or
      // more.
      if (this.Type == LoginType.Login602ID)
        return true;

      return (mQSPlan >= 0);
    }

    /// <summary>
    /// Returns if the user has paid his signer subscription account or not
    /// In cooperation with `IsSignerSubscriptionInTrial()`
    /// </summary>
    /// <returns></returns>
    public bool IsSignerSubscriptionPaymentRequired()
    {
      // Until subscription info has arrived, no payment is demanded.
      if (SignerSubscriptionSet) {
        return NotPaid() || ExpiredTrial() || Expired();
      } else {
        return false;
      }
    }

    public bool IsSignerPurchaseAvailable()
    {
      if (SignerSubscriptionSet)
      {
        // Until subscription info has arrived, no purchase is offered. Once it has, a purchase is
        // offered for every mode except VALID.
        return !Valid();
      }
      return false;
    }
    public bool IsSignerSubscriptionInTrial()
    {
      return Trial() || ExpiringTrial();
    }

    private bool NotPaid(){ return mSignerSubscriptionMode == SecustampPlainInfoParser.SignerSubscriptionMode.NOTPAID; }
    private bool Valid(){ return mSignerSubscriptionMode == SecustampPlainInfoParser.SignerSubscriptionMode.VALID; }
    private bool Trial(){ return mSignerSubscriptionMode == SecustampPlainInfoParser.SignerSubscriptionMode.TRIAL; }
    private bool ExpiringTrial(){ return mSignerSubscriptionMode == SecustampPlainInfoParser.SignerSubscriptionMode.EXPIRING_TRIAL; }
    private bool ExpiredTrial() { return mSignerSubscriptionMode == SecustampPlainInfoParser.SignerSubscriptionMode.EXPIRED_TRIAL; }    
    private bool Expired() { return mSignerSubscriptionMode == SecustampPlainInfoParser.SignerSubscriptionMode.EXPIRED; }

    public enum SignerSubcriptionPurchaseMode
    {
      INITIAL = 0,
      EXTENDING
    }

    /// Conditions to determine the type of operation signier subscription purchase should request
    /// Related to `SignerSubcriptionPurchaseMode`
    public SignerSubcriptionPurchaseMode GetSignerSubscriptionPurchaseMode()
    {
      // NOTPAID and both expired states request an extension. TRIAL, EXPIRING_TRIAL and VALID
      // request an initial purchase.
      switch (mSignerSubscriptionMode)
      {
        case SecustampPlainInfoParser.SignerSubscriptionMode.NOTPAID:
        case SecustampPlainInfoParser.SignerSubscriptionMode.EXPIRED:
        case SecustampPlainInfoParser.SignerSubscriptionMode.EXPIRED_TRIAL:
          return SignerSubcriptionPurchaseMode.EXTENDING;
        default:
          return SignerSubcriptionPurchaseMode.INITIAL;
      }
    }

    /// <summary>
    /// Logic to determine whether the user may access the data mailbox features
    /// 
    /// 602id and Sofa Login => unlimited account management
    /// Company Login with Data Mailbox feature => unlimited account management
    /// 
    /// Company Login and no data box feature => no account management
    /// </summary>
    /// <returns></returns>
    public bool CanAccessISDS()
    {
      // A company login has data mailbox access only when company features are loaded and
      // DataMailbox is true.
      return Type == LoginType.Login602ID ||
          Type == LoginType.LoginSofa ||
          (Type == LoginType.LoginCompany && RegistrySettings.CompanyFeatures != null && RegistrySettings.CompanyFeatures.DataMailbox == true);
    }

    public bool IsETokenAllowedForCurrentType()
    {
      // Company logins are always allowed eTokens. Other types depend on the per-type flags, and
      // the free and OAuth types are never allowed.
      return Type == LoginType.LoginCompany || (Type == LoginType.Login602ID && IsETokenAvailableFor602ID) || (Type == LoginType.LoginSofa && IsETokenAvailableForSofaLogin);
    }

    public static bool IsETokenAvailableFor602ID
    {
      get
      {
        return true;
      }
    }

    public static bool IsETokenAvailableForSofaLogin
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Helper func to fill data about the user around
    /// </summary>
    /// <param name="parser"></param>
    public void GetDataFromLoginInfoParser(LoginInfoParser parser)
    {
      if (parser is SecustampPlainInfoParser)
      {
        SecustampPlainInfoParser p = parser as SecustampPlainInfoParser;
        FirstName = p.FirstName;
        LastName = p.LastName;
        TSCount = p.TSCount;
        Roles = p.Roles;
        // The status is first set to Full and then lowered to Trial only if the subscription turns
        // out to be a trial. If the subscription was already known, it stays Full.
        AccountStatus = eAccountStatus.Full;

        // The first parser to report the subscription wins, and later refreshes only log until
        // Forget runs.
        if (!SignerSubscriptionSet)
        {
          /// Obtain subscription mode
          SignerSubscriptionMode = p.GetSignerSubscription();

          /// Obtain days
          try
          {
            // If the days cannot be read, the previous value and the Lansatro state are kept.
            SignerSubscriptionDays = p.GetSignerSubscriptionDays();
          }
          catch (Exception)
          {
          }

          // A trial is detected from the parser, not from the mode just stored.
          if (p.IsSignerSubscriptionInTrial())
          {
            AccountStatus = eAccountStatus.Trial;

            /// Obtain days
            try
            {
              SignerSubscriptionTrialDays = p.GetSignerSubscriptionTrialDays();
            }
            catch (Exception)
            {
            }
          }

          Logger.Log($"SignerSubscription: {SignerSubscriptionMode}",
            Logger.Verbosity.DEFAULT);
        }
        else
        {
          Logger.Log($"Signer subscription already set: {SignerSubscriptionMode}",
            Logger.Verbosity.DEFAULT);
        }
      }
      else if (parser is SofaLoginInfoParser)
      {
        SofaLoginInfoParser p = parser as SofaLoginInfoParser;
        // The Roles setter has already applied the QS plan and the Lansatro flag. The loop below
        // applies the plan again only while the subscription is still unset.
        Roles = p.LoginInfo.UserAccountRoles;
        AccountStatus = eAccountStatus.Full;
        
        if (!SignerSubscriptionSet)
        {
          if (p.LoginInfo.UserAccountRoles != null)
          {
            // Without the Lansatro role the mode is never assigned, so SignerSubscriptionSet stays
            // false and later parsers may still set it.
            if (p.LoginInfo.UserAccountRoles.Contains(Constants.LOGIN_ROLE_LANSATRO))
              SignerSubscriptionMode = QuameLor.Core.Login.SecuStamp.SecustampPlainInfoParser.SignerSubscriptionMode.VALID;
            foreach (string s in p.LoginInfo.UserAccountRoles)
              if (s.StartsWith(Constants.LOGIN_ROLE_QS_PLAN_PREFIX))
              {
                Logger.Log($"Role was: {s}", Logger.Verbosity.DEFAULT);
                int index = s.LastIndexOf('-');
                if(index > 0)
                {
                  if(int.TryParse(s.Substring(index + 1), out int qsPlan ))
                  {
                    QSPlan = qsPlan;
                  }
                }
                // Only the first role with the QS plan prefix is used, matching the Roles setter.
                break;
              }
          }
          else
          {
            Logger.Log($"User roles are null.", Logger.Verbosity.DEFAULT);
          }
        }
        else
        {
          Logger.Log($"Signer subscription already set: {SignerSubscriptionMode}",
            Logger.Verbosity.DEFAULT);
        }

      }
    }
  }
}
