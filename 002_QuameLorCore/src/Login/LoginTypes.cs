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
    }

    public enum OAuthProvider {
        oapMicrosoftEntra = 0,
    }

    public enum eVerifyingEndpoint {
        None = 0,
        AWS = 1,
        SofaLogin = 2,
    }
}
