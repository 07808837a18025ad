/*
 * Gives each command a fixed integer, then a second set of names that reuse those integers, so a
 * value sent under either name is read back as the same command.
 */
namespace QuameLor.Core.eToken {

    /// <summary>
    /// Commands travel as numbers between processes, so new ones go at the end.
    /// </summary>
    public enum eTokenCommand {
        /// <summary>
        /// Numbering starts at zero, so an unset eTokenCommand value reads as AddLogin, which is
        /// also StoredLogin.
        /// </summary>
        AddLogin = 0,
        UpdateLogin = 1,
        RemoveLogin = 2,
        GetVersion = 3,
        IsConnected = 4,
        Import = 5,
        ImportAndDisplay = 6,
        ImportSuccessful = 7,
        LogIn = 8,
        LogInEx = 9,
        LoginFailed = 10,
        LoginSuccessful = 11,
        LogOut = 12,
        SwitchUser = 13,
        HasLogin = 14,
        LoadPinCache = 15,
        SavePinCache = 16,
        GetLoginIDIntersection = 17,
        Open = 18,
        Handshake = 19,

        // The tray program's names for the same commands.
        StoredLogin = AddLogin,
        /// <summary>
        /// The aliases add no new values, so ToString on such a command may give either name;
        /// compare values rather than names.
        /// </summary>
        UpdateStoredLogin = UpdateLogin,
        DeleteStoredLogin = RemoveLogin,
        StartSession = IsConnected,
        ImportKsp = ImportAndDisplay,
        Login = LogIn,
        CheckImportedData = LogInEx,
        Logout = LogOut,
        ShowStoredLogin = SwitchUser,
        ETokenAvailable = HasLogin,
        PinCacheInfo = LoadPinCache,
        SetSignInfo = SavePinCache,
        GetSignInfo = GetLoginIDIntersection,
        CallOnLoadSOTokens = Open,
        ClientHandshake = Handshake,
    }
}
