using QuameLor.Core.Logging;
using QuameLor.Core.MSAL;
using QuameLor.Core.Properties;
using Microsoft.Identity.Client;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

using C = ObfusticationCore.ObfuscatedString;

namespace QuameLor.Core.Login
{
    /// <summary>
    /// All instances share one static MSEntraAuth, so every instance uses the same sign-in state
    /// and whichever parent window was set last.
    /// </summary>
    public class AppLoginMSEntra : _AppLoginOAuth, IOAuthDataProvider
    {
        #region Constants

        public const string DEFAULT_ID = "{00000000-0A0A-4444-0000-000000000001}",
                            ALIAS = "<MS Entra>";

        #endregion Constants

        #region Static Members

        /// <summary>
        /// Created by the first instance to be constructed; later instances only change its parent
        /// window.
        /// </summary>
        private static MSEntraAuth auth;

        #endregion Static Members

        #region Constructor / Initializers

        // Required for JSON deserialization
        public AppLoginMSEntra() :
            base(OAuthProvider.oapMicrosoftEntra, null) { }

        /// <summary>
        /// Initialize a new login with the given ID.
        /// </summary>
        /// <param name="id">The ID of this AppLogin.</param>
        /// <param name="alias">The name given to this AppLogin.</param>
        /// <param name="parentWindow">Determines the owner and position of the login dialog.</param>
        public AppLoginMSEntra(string id, string alias, IWin32Window parentWindow) : base(id, OAuthProvider.oapMicrosoftEntra, alias)
        {
            // Runs on every construction, so each new instance moves the shared dialog owner to
            // its own window.
            PrepareAuthHandler(parentWindow);
        }

        /// <summary>
        /// Initialize a new login with a default ID.
        /// </summary>
        /// <param name="alias">The name given to this AppLogin.</param>
        /// <param name="parentWindow">Determines the owner and position of the login dialog.</param>
        public AppLoginMSEntra(string alias, IWin32Window parentWindow)
            : this(null, alias, parentWindow) { }

        /// <summary>
        /// Initialize a new login from an XmlElement.
        /// </summary>
        /// <param name="el">XmlElement to parse.</param>
        private AppLoginMSEntra(XmlElement el, LoginEncryptionMode encryptionMode)
            : base(el, encryptionMode) 
        {
            // Entries read from XML have no window, so this sets the shared parent to null even if
            // another instance had set one.
            PrepareAuthHandler(null);
        }

        #endregion Constructor / Initializers

        #region Properties

        /// <summary>
        /// Has an access token.
        /// </summary>
        public bool LoggedIn => auth?.HasAccessToken ?? false;

        #endregion Properties

        #region Setup

        /// <summary>
        /// Prepares the shared MSEntraAuth object for use, or updates its parent window if it already exists.
        /// </summary>
        /// <param name="parent">The parent window for dialogs shown by MSEntraAuth. Set to null if this will not be needed.</param>
        private void PrepareAuthHandler(IWin32Window parent)
        {
            // The first caller's window goes into the initializer; callers after that reach
            // SetParent instead.
            if (auth == null)
            {
                auth = MSEntraAuth.InitializeForLansaTro(parent);
            }
            else
            {
                auth.SetParent(parent);
            }
        }

        #endregion Setup

        #region Parsing

        public static AppLogin Parse(XmlElement el, LoginEncryptionMode encryptionMode)
        {
            return new AppLoginMSEntra(el, encryptionMode);
        }

        #endregion Parsing

        #region Login Functions


        private async Task<AuthenticationResult> AuthenticateAsync()
        {
            // If auth is null, the null-conditional yields a null Task, and awaiting it throws
            // NullReferenceException instead of returning null.
            return await auth?.AuthenticateAsync(false, null);
        }

        #endregion Login Functions

        #region AppLogin Inheritors: Properties

        /// <summary>
        /// Gets the access token for the currently signed in user.
        /// </summary>
        /// <param name="rethrow"></param>
        /// <returns></returns>
        public override async Task<string> GetAccessTokenAsync(bool rethrow)
        {
            // When no access token is cached, a direct acquisition is tried first so the following
            // AuthenticateAsync call has a token to return.
            if (!LoggedIn)
            {
                // Do not call AuthenticateAsync because that will not signin automatically for some reason. Acquire the token directly instead.
                if (auth == null)
                {
                    PrepareAuthHandler(null);
                }
                auth.AcquireToken();
            }

            // Only MsalException is caught and turned into null; any other exception reaches the
            // caller, and the rethrow parameter is ignored.
            try
            {
                AuthenticationResult authResult = await AuthenticateAsync();
                return authResult.AccessToken;
            }
            catch (MsalException)
            {
                Logger.Log(C.l(5108), Logger.Verbosity.VERBOSE);
                return null;
            }
        }

        /// <summary>
        /// Blocks on the async call; calling this on a thread with a synchronization context, such
        /// as the UI thread, can deadlock if the awaited work needs that thread.
        /// </summary>
        public override string GetAccessToken(bool rethrow)
            => GetAccessTokenAsync(rethrow).Result;

        /// <summary>
        /// Get the user name. This will be an email address.
        /// </summary>
        /// <param name="rethrow"></param>
        /// <returns></returns>
        public override async Task<string> GetUserNameAsync(bool rethrow)
        {
            // Returns null without trying to sign in, unlike GetAccessTokenAsync.
            if (!LoggedIn)
            {
                return null;
            }

            try
            {
                AuthenticationResult authResult = await AuthenticateAsync();
                // Caches the account name on the entry; it becomes null if the result or the
                // account is missing.
                Username = authResult?.Account?.Username;
                return Username;
            }
            catch (Exception)
            {
                // Every exception type is caught here, and an empty string is returned, which is
                // distinct from the null returned when not signed in.
                Logger.Log(C.l(5113), Logger.Verbosity.DEFAULT);
                return string.Empty;
            }
        }

        public override string GetUserName(bool rethrow)
            => GetUserNameAsync(rethrow).Result;

        public async Task ClearAllEntraAccountsAsync()
        {
            if (auth != null)
            {
                await auth.ClearAllAccountsAsync(); 
            }
        }

        #endregion AppLogin Inheritors: Properties

        #region AppLogin Inheritors: Functions

        #region Change

        public void Change(string newAlias)
        {
            Alias = newAlias;
        }

        #endregion Change

        #region Misc Inheritors

        /// <summary>
        /// Replaces the base class, which returns null, so Entra entries do show in the list.
        /// </summary>
        public override ListViewItem ToListViewItem(object tag)
        {
            ListViewItem lvi = new ListViewItem(new string[]
            {
                Alias,
                Resources.Login_Type_OAuth,
                Resources.Login_OAuth_MSEntra,
                C.l(5138)
            });
            lvi.Font = new Font(lvi.Font, GetFontStyle());
            lvi.Tag = tag;

            return lvi;
        }

        public override XmlElement ToXml(ref XmlDocument doc, LoginEncryptionMode desiredEncryptionMode)
        {
            // Also replaces the base class, which returns null, so this entry is stored under the
            // OAuth login type.
            return BuildBaseXML(ref doc, StoredLoginManager.StoredLoginType.SL_OAUTH, desiredEncryptionMode);
        }

        #endregion Misc Inheritors

        #endregion AppLogin Inheritors: Functions

        public void SetParentWindow(IWin32Window parentWindow)
        {
            PrepareAuthHandler(parentWindow);
        }

        /// <summary>
        /// True only when auth exists and it has a window; null auth counts as having no parent.
        /// </summary>
        public bool HasParentWindow => auth?.ParentWindow != null;
    }
}
