namespace QuameLor.Core.Login {

    public interface ILoginManager {
        bool AddLogin(AppLogin login);
        bool RemoveLogin(AppLogin login, bool save);
        bool StoreLogins();
        bool ContainsAlias(string alias);
        object GetVersionInfo(CurrentUserData userData, bool dataFromFormFlow);
    }

    /// <summary>
    /// When rethrow is false, the caller must be ready for failures to be absorbed.
    /// </summary>
    public interface IOAuthDataProvider {
        System.Threading.Tasks.Task<string> GetAccessTokenAsync(bool rethrow);
        System.Threading.Tasks.Task<string> GetUserNameAsync(bool rethrow);
    }

    /// <summary>
    /// Starts at one, so a zero value matches no mode.
    /// </summary>
    public enum LoginEncryptionMode {
        NoEncryption = 1,
        ProtectedPassword = 2,
        // The whole store file is AES-encrypted, so the passwords inside it are kept as they are.
        Aesl256Q = 3,
    }

    public enum OAuthProvider {
        oapMicrosoftEntra = 0,
        // Its own value: its name is compared as text with the stored default OAuth login.
        None = -1,
    }

    public enum eVerifyingEndpoint {
        None = 0,
        AWS = 1,
        SofaLogin = 2,
        // Names the App uses: a first-try account-info answer is verified by AWS, a SOFA answer by SofaLogin.
        SofaCrtPaVerifying = AWS,
        PlainResultSecuStampVerifying = SofaLogin,
        Sofa = SofaLogin,
    }
}
