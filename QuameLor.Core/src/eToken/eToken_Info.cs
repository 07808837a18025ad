/*
 * Internal string constants for the eToken pipes; eTokenCommunicationPipeClient sends Import,
 * ImportAndDisplay, Open, ImportSuccessful, LoginFailed and LoginSuccessful, either alone or as
 * the first ';'-separated field of a command line.
 */
namespace QuameLor.Core.eToken
{
    internal class eToken_Info
    {
        /// <summary>
        /// Command values share one shape: _eToken_, a six-character segment, then the command
        /// name.
        /// </summary>
        internal const string IsConnected = "_eToken_QDZjyj_IsConnected";
        internal const string Import = "_eToken_xnR7bm_Import";
        internal const string ImportAndDisplay = "_eToken_5jf1Ne_ImportAndDisplay";
        internal const string ImportSuccessful = "_eToken_q6ASE4_ImportSuccessful";
        internal const string Login = "_eToken_PQXTx0_Login";
        internal const string LoginEx = "_eToken_NkWux8_LoginEx";
        /// <summary>
        /// LoginExFile, LoadPinCacheFile and SavePinCacheFile have a different, unprefixed form
        /// from the command values.
        /// </summary>
        internal const string LoginExFile = "7DoKANgRbx";
        internal const string LoginFailed = "_eToken_gHFi0U_LoginFailed";
        internal const string LoginSuccessful = "_eToken_qqU570_LoginSuccessful";
        internal const string Logout = "_eToken_CNimBz_Logout";
        internal const string GetVersion = "_eToken_Sa6Jw3_GetVersion";
        internal const string AddLogin = "_eToken_KdTbXg_AddLogin";
        internal const string UpdateLogin = "_eToken_wHC99c_UpdateLogin";
        internal const string RemoveLogin = "_eToken_w4lVYV_RemoveLogin";
        internal const string SwitchUser = "_eToken_tw1mCg_SwitchUser";
        internal const string HasLogin = "_eToken_3ZpEHM_HasLogin";
        internal const string GetLoginIDIntersection = "_eToken_F1cFR1_GetLoginIDIntersection";
        internal const string LoadPinCache = "_eToken_mXfiXv_LoadPinCache";
        internal const string LoadPinCacheFile = "Jftadl05Re";
        internal const string SavePinCache = "_eToken_s1MgkC_SavePinCache";
        internal const string SavePinCacheFile = "k6vctIUHoA";
        internal const string Open = "_eToken_UvxyYl_Open";
        /// <summary>
        /// Commands are joined to their arguments with ';', so a token must never contain ';'.
        /// </summary>
        internal const string Handshake = "_eToken_Gj6N5q_Handshake";
    }
}
