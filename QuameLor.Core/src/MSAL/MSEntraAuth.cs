/*
 * Obtains Microsoft Entra access tokens through MSAL for a Windows Forms desktop app. The static
 * factory creates a session and rebuilds one static public client application that every session
 * shares. That client takes its client ID from the environment in the registry and persists its
 * token cache through a helper. AuthenticateAsync first picks an account: the one passed in, else
 * the remembered one, else the first cached one. It then tries a silent token and, unless the
 * caller asked for silent only, falls back to an interactive prompt on the parent form's UI
 * thread. ClearAllAccountsAsync and ClearCache reset the cached sign-in state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using QuameLor.Core.Logging;
using Microsoft.Identity.Client;

namespace QuameLor.Core.MSAL
{
    /// <summary>
    /// One authentication session bound to a parent window. Instances are created through the
    /// static InitializeForLansaTro, which also rebuilds the shared client application.
    /// </summary>
    public class MSEntraAuth
    {
        /// <summary>
        /// The remembered account. SetAccount sets it, AuthenticateAsync fills it from the cache
        /// when it is empty, and AcquireToken replaces it with the account that signed in.
        /// AuthenticateAsync falls back to it when no account is passed.
        /// </summary>
        public IAccount mCurrentAccount;

        // Used to specify the auth mode.
        private enum AuthMode
        {
            /// <summary>
            /// Only this value is ever assigned, by the factory. GetWriteScopes returns an empty
            /// scope list for the other two modes.
            /// </summary>
            LansaTro,       // LansaTro mode using LansaTro client ID.
            OutlookRead,    // Outlook mode for read operations.
            OutlookWrite    // Outlook mode for write operations.
        }

        /// <summary>
        /// Static, so creating a second session replaces the client for every existing session,
        /// along with its client ID and cache hookup.
        /// </summary>
        private static IPublicClientApplication mPublicClientApp;

        /// <summary>
        /// The client builder reads this through a callback when a prompt is shown, so a later
        /// SetParent changes which window owns the sign-in prompt.
        /// </summary>
        public IWin32Window ParentWindow { get; private set; } // Parent window for authentication prompts

        public AuthenticationResult AuthResult { get; private set; } // Current authentication result
        public bool HasAccessToken { get; private set; } // Indicates if an access token is available

        /// <summary>
        /// Starting at true makes the first silent attempt in a session force a refresh instead of
        /// taking a cached access token. The first silent success clears it, and AcquireToken sets
        /// it to the negation of HasAccessToken.
        /// </summary>
        private bool mInteractiveLoginRequired = true; // Determines if an interactive login is required
        private AuthMode mMode;

        // Private constructor that sets the parent window.
        private MSEntraAuth(IWin32Window parent)
        {
            SetParent(parent);
        }


        // Returns read-only scopes based on the current environment.
        private static IEnumerable<string> GetReadOnlyScopes()
        {
            // The environment is read from the registry on every call. Prod and any unrecognised
            // value both fall to the default branch and get the production scope set.
            switch (RegistrySettings.Debug.UserEnv)
            {
                case ServiceEnvironment.Pre:
                    {
                        Logger.DebugLog($"MSAL: GetReadOnlyScopes() - {ServiceEnvironment.Pre}");
                        return MSALScopes.ReadOnlyMailAccess.PRE;
                    }

                case ServiceEnvironment.Test:
                    {
                        Logger.DebugLog($"MSAL: GetReadOnlyScopes() - {ServiceEnvironment.Test}");
                        return MSALScopes.ReadOnlyMailAccess.TEST;
                    }

                case ServiceEnvironment.Dev:
                    {
                        Logger.DebugLog($"MSAL: GetReadOnlyScopes() - {ServiceEnvironment.Dev}");
                        return MSALScopes.ReadOnlyMailAccess.DEV;
                    }

                default:
                    {
                        Logger.DebugLog($"MSAL: GetReadOnlyScopes() - {ServiceEnvironment.Prod}");
                        return MSALScopes.ReadOnlyMailAccess.PRODUCTION;
                    }
            }
        }

        // Returns write scopes; behavior varies based on authentication mode.
        private IEnumerable<string> GetWriteScopes()
        {
            // Only LansaTro mode asks for scopes, and it uses the read-only set of the current
            // environment; any other mode requests an empty list.
            if (mMode == AuthMode.LansaTro)
            {
                return GetReadOnlyScopes();
            }
            return new List<string>();
        }

        // Retrieves the client ID for LansaTro mode.
        private static string GetLansatroClientId()
        {
            // The calling app appears only in the log line; it does not change which ID is
            // returned.
            eCallingApp app = Util.GetCallingApp();

            // Uses the same environment switch as GetReadOnlyScopes, so scopes and client ID
            // always come from the same environment.
            switch (RegistrySettings.Debug.UserEnv)
            {
                case ServiceEnvironment.Pre:
                    {
                        Logger.DebugLog($"MSAL: GetLansatroClientId() - {ServiceEnvironment.Pre} : {app}");
                        return "<lansatro-client-id-pre>";
                    }

                case ServiceEnvironment.Test:
                    {
                        Logger.DebugLog($"MSAL: GetLansatroClientId() - {ServiceEnvironment.Test} : {app}");
                        return "<lansatro-client-id-test>";
                    }

                case ServiceEnvironment.Dev:
                    {
                        Logger.DebugLog($"MSAL: GetLansatroClientId() - {ServiceEnvironment.Dev} : {app}");
                        return "<lansatro-client-id-dev>";
                    }

                default:
                    {
                        Logger.DebugLog($"MSAL: GetLansatroClientId() - {ServiceEnvironment.Prod} : {app}");
                        return "<lansatro-client-id-production>";
                    }
            }
        }

        // Initializes the authentication for LansaTro mode with a specified parent window.
        private void InitializeForLansaTro()
        {
            // The mode must be set before any scopes are requested, because GetWriteScopes returns
            // an empty list for every mode except LansaTro.
            mMode = AuthMode.LansaTro;
            var ClientId = GetLansatroClientId();
            Logger.DebugLog("MSAL: InitializeForLansaTro - CliendID = " + ClientId);

            PublicClientApplicationOptions options = new PublicClientApplicationOptions { ClientId = ClientId };
            // The second WithAuthority argument turns on authority validation. The window is
            // passed as a callback, so its handle is read when a prompt opens rather than at build
            // time.
            mPublicClientApp = PublicClientApplicationBuilder.
                                        CreateWithApplicationOptions(options).
                                        WithAuthority(MSALStr.AuthorityCommon, true).
                                        WithDefaultRedirectUri().
                                        WithParentActivityOrWindow(() => ParentWindow?.Handle).
                                        Build();

            // Set the token persistance cache helper
            MSALTokenCacheHelper.EnableSerialization(mPublicClientApp.UserTokenCache);
        }

        // Initializes LansaTro authentication.
        public static MSEntraAuth InitializeForLansaTro(IWin32Window parent)
        {
            // The constructor stores the parent first, so the window callback registered during
            // initialisation already sees it.
            var authSession = new MSEntraAuth(parent);
            authSession.InitializeForLansaTro();
            return authSession;
        }

        // Sets the parent window for authentication prompts.
        public void SetParent(IWin32Window parent)
        {
            ParentWindow = parent;
        }

        // Sets the current authentication account.
        public void SetAccount(IAccount account)
        {
            mCurrentAccount = account;
        }

        // Clears all accounts from the token cache.
        public async Task ClearAllAccountsAsync()
        {
            try
            {
                // Forgets the remembered account first, so a later AuthenticateAsync cannot reuse
                // an account that is being removed.
                SetAccount(null);
                var accounts = await ListCurrentAccountsAsync();

                IAccount account;
                // Re-lists the cache after each removal instead of walking the first list,
                // stopping once the cache reports no accounts at all.
                while ((account = accounts.FirstOrDefault()) != null)
                {
                    await mPublicClientApp.RemoveAsync(account);
                    accounts = await ListCurrentAccountsAsync();
                }

                Logger.Log("MSAL: ClearAllAccountsAsync - all accounts removed", Logger.Verbosity.DEFAULT);
            }
            catch
            {
                throw;
            }
        }

        // Retrieves a list of current accounts from the token cache.
        private async Task<List<IAccount>> ListCurrentAccountsAsync()
        {
            // An empty cache yields an empty list rather than null; exceptions from MSAL propagate
            // unchanged.
            var accounts = new List<IAccount>();
            try
            {
                var result = await mPublicClientApp.GetAccountsAsync();
                accounts.AddRange(result);
            }
            catch
            {
                throw;
            }

            return accounts;
        }

        // Initiates authentication with optional silent login and account specification.
        public async Task<AuthenticationResult> AuthenticateAsync(bool onlySilent, IAccount account = null)
        {
            Logger.Log($"MSAL: AuthenticateAsync({onlySilent})", Logger.Verbosity.DEFAULT);
            Logger.Indent();
            try
            {
                // Only the interactive path needs a window. A silent-only call, for example from a
                // background refresh, may run with no parent.
                if (!onlySilent && ParentWindow == null)
                {
                    Logger.Log("MSAL: AuthenticateAsync, ParentWindow is null", Logger.Verbosity.DEFAULT);
                    throw new InvalidOperationException("The parent window handle cannot be null.");
                }

                // Resolution order: explicit argument, then the remembered account, then the first
                // account in the token cache.
                if (account == null)
                {
                    // Ensure we have current account
                    account = mCurrentAccount;
                }

                if (account == null)
                {
                    // Refresh the current account from the token cache
                    try
                    {
                        var accounts = await ListCurrentAccountsAsync();
                        account = accounts.FirstOrDefault();
                        if (account == null)
                        {
                            Logger.Log("MSAL: AuthenticateAsync, Unable to Locate an account", Logger.Verbosity.DEFAULT);
                        }
                        else if (mCurrentAccount == null) 
                        {
                            mCurrentAccount = account;
                        }
                    }
                    catch (Exception x)
                    {
                        Logger.Log($"MSAL: AuthenticateAsync, Exception: {x}", Logger.Verbosity.DEFAULT);
                        throw;
                    }                    
                }

                // In LansaTro mode this is the environment's read-only set, and the same list is
                // used for both the silent and the interactive request.
                var scopes = GetWriteScopes();
                Logger.DebugLog($"MOS : AuthenticateAsync out: {string.Join(" ", scopes)}");

                try
                {
                    Logger.Log($"MOS AuthenticateAsync, mInteractiveLoginRequired = {mInteractiveLoginRequired}", Logger.Verbosity.DEFAULT);


                    // Forced refresh applies only until the first silent success. After that the
                    // cached token is returned while it remains valid.
                    AuthResult = await mPublicClientApp.AcquireTokenSilent(scopes, account)
                        .WithForceRefresh(mInteractiveLoginRequired)
                        .ExecuteAsync();

                    Logger.Log($"MOS AuthenticateAsync, AuthResult Account = '{AuthResult?.Account?.Username}'", Logger.Verbosity.DEFAULT);
                    Logger.DebugLog($"MOS AcquireTokenSilent, AuthResult AccessToken length = {AuthResult?.AccessToken?.Length ?? 0}");

                    // This is cleared before the token is checked, so even a result with an empty
                    // token stops the next call from forcing a refresh.
                    mInteractiveLoginRequired = false;
                    
                    // An empty token still returns the result with HasAccessToken false; it does
                    // not fall through to the interactive prompt.
                    HasAccessToken = !string.IsNullOrEmpty(AuthResult?.AccessToken); // Success
                    if (!HasAccessToken)
                    {
                        Logger.Log("MOS : AuthenticateAsync - AcquireTokenSilent - FAILED");
                    }

                    return AuthResult;
                }
                catch (MsalUiRequiredException) when (!onlySilent)
                {
                    Logger.Log($"MOS AcquireTokenSilent, MsalUiRequiredException");
                }
                catch (Exception ex)
                {
                    Logger.Log($"MOS AcquireTokenSilent, Exception : {ex}", Logger.Verbosity.DEFAULT);
                    throw;
                }

                try
                {
                    //If we are running on a form delegate the call to occur on the form's UI thread
                    if (ParentWindow is Form form)
                    { 
                        // Invoke runs the lambda on the form's UI thread and hands back the Task
                        // it started. Awaiting that Task waits for the prompt to finish, and the
                        // cast matches the delegate's return type.
                        AuthResult = await (Task<AuthenticationResult>)form.Invoke(new Func<Task<AuthenticationResult>>(() =>
                            mPublicClientApp.AcquireTokenInteractive(scopes)
                            .WithAccount(account)
                            .WithParentActivityOrWindow(ParentWindow?.Handle)
                            .WithExtraScopesToConsent(new List<string>())
                            .ExecuteAsync())
                            );
                    }
                    //Else execute directly
                    else
                    { 
                        // For a non-Form window the interactive call starts on the current thread.
                        AuthResult = await mPublicClientApp.AcquireTokenInteractive(scopes)
                            .WithAccount(account)
                            .WithParentActivityOrWindow(ParentWindow?.Handle)
                            .WithExtraScopesToConsent(new List<string>())
                            .ExecuteAsync();
                    }
                    // Set without inspecting the token, unlike the silent path. The interactive
                    // path also leaves mCurrentAccount and mInteractiveLoginRequired as they were.
                    HasAccessToken = true;  // Success

                    Logger.Log(
                        $"MOS AuthenticateAsync, AuthResult Account = '{AuthResult?.Account?.Username}'",
                        Logger.Verbosity.DEFAULT);
                    Logger.DebugLog($" MOS AcquireTokenInteractive, AuthResult AccessToken length = {AuthResult?.AccessToken?.Length ?? 0}");

                    return AuthResult;
                }
                catch (Exception x)
                {
                    Logger.Log($" MOS AcquireTokenInteractive Exception: {x}", Logger.Verbosity.DEFAULT);
                    Logger.Log($"  AcquireTokenInteractive : Exception: {x.HResult}", Logger.Verbosity.DEFAULT);
                    HasAccessToken = false;
                    
                    // User Cancelled login
                    if (x is MsalClientException msalClientException)
                    {
                        // MSAL's cancellation error code becomes the app's cancellation exception,
                        // so callers can tell a user abort apart from other failures.
                        if ("authentication_canceled".Equals(msalClientException.ErrorCode))
                        {
                            Logger.Log("Interactive Login was Cancelled by User");
                            throw new MSALInteractiveLoginCancelledException(x);
                        }
                    }

                    if (x is MsalServiceException msalServiceException)
                    {                        
                        // Invalid Client Exception
                        if ("invalid_request".Equals(msalServiceException.ErrorCode))
                        {
                            Logger.Log("Interactive Login has thrown Invalid Client Exception");
                            throw new MSALInvalidClientException(x);
                        }
                    }

                    // A cancelled interactive call is reported as a user cancellation; any other
                    // unclassified failure from the interactive call is rethrown as is.
                    if (x is OperationCanceledException)
                    {
                        Logger.Log("Interactive Login was Cancelled by User");
                        throw new MSALInteractiveLoginCancelledException(x);
                    }

                    throw;
                }
            }
            finally
            {
                // Runs on every exit, success or failure, so the indent opened at the start is
                // always closed.
                Logger.Unindent();
                Logger.Log("MOS : AuthenticateAsync - DISCONNECTED");
            }
        }

        // Acquires a token directly through the interactive sign-in and waits for it; on success
        // the next AuthenticateAsync is answered from the cache. Failures are only logged: the
        // AuthenticateAsync that follows reports them.
        public void AcquireToken()
        {
            Logger.Log("MSAL: AcquireToken", Logger.Verbosity.DEFAULT);
            try
            {
                // Task.Run moves the MSAL call to a thread-pool thread, and GetResult blocks the
                // caller until it finishes, so this method stays synchronous. Unlike
                // AuthenticateAsync, it requests no extra scopes to consent.
                AuthResult = Task.Run(() => mPublicClientApp.AcquireTokenInteractive(GetWriteScopes())
                    .WithAccount(mCurrentAccount)
                    .WithParentActivityOrWindow(ParentWindow?.Handle)
                    .ExecuteAsync()).GetAwaiter().GetResult();
                // If the result carries no account, the previously remembered account is kept.
                mCurrentAccount = AuthResult?.Account ?? mCurrentAccount;
                HasAccessToken = !string.IsNullOrEmpty(AuthResult?.AccessToken);
                // Example: a non-empty token gives HasAccessToken true, so this becomes false and
                // the next AuthenticateAsync takes the cached token without forcing a refresh.
                mInteractiveLoginRequired = !HasAccessToken;
            }
            catch (Exception x)
            {
                Logger.Log($"MSAL: AcquireToken, Exception: {x}", Logger.Verbosity.DEFAULT);
                // AuthResult keeps its previous value here, because the failed call never assigned
                // it.
                HasAccessToken = false;
            }
        }

        // Clears the current token cache.
        public void ClearCache()
        {
            // Clears only the persisted cache through the static helper. The remembered account,
            // AuthResult and HasAccessToken are left unchanged.
            MSALTokenCacheHelper.Clear();
        }

        // Scopes requested per environment.
        private static class MSALScopes
        {
            /// <summary>
            /// Each field holds one shared list instance exposed as IEnumerable, so every call for
            /// an environment returns the same object.
            /// </summary>
            internal static class ReadOnlyMailAccess
            {
                internal static readonly IEnumerable<string> DEV = new List<string> { "<dev-read-scope>" };
                internal static readonly IEnumerable<string> PRE = new List<string> { "<pre-read-scope>" };
                internal static readonly IEnumerable<string> TEST = new List<string> { "<test-read-scope>" };
                internal static readonly IEnumerable<string> PRODUCTION = new List<string> { "<production-read-scope>" };
            }
        }

        // Shared LansaTro constants.
        private static class Security
        {
            // The Application (client) ID that the Microsoft Entra admin center or Azure portal
            // assigned to app when the app was registered.
            internal static class Lansatro
            {
                internal const string LansatroClientId = "<lansatro-client-id>";
            }
        }
        /// <summary>
        /// Client ID constants grouped by environment: PROD and TEST each hold four IDs, one per
        /// access level.
        /// </summary>
        private static class MSALClientIds
        {
            public static class PROD
            {
                internal const string FullAccess = "<full-access-client-id>";
                internal const string ReadOnlyMailAccess = "<read-only-mail-access-client-id>";
                internal const string ReadWriteMailAccess = "<read-write-mail-access-client-id>";
                internal const string SendMailAccess = "<send-mail-access-client-id>";
            }
            public static class TEST
            {
                internal const string FullAccess = "<full-access-client-id>";
                internal const string ReadOnlyMailAccess = "<read-only-mail-access-client-id>";
                internal const string ReadWriteMailAccess = "<read-write-mail-access-client-id>";
                internal const string SendMailAccess = "<send-mail-access-client-id>";
            }

            // SC ClientId
            internal static class Lansatro
            {
                internal const string LansatroClientId = "<lansatro-dev-client-id>";
            }
        }
    }
}
