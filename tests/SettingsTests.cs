using System;
using Microsoft.Win32;
using QuameLor.Core;
using Xunit;
using Values = QuameLor.Core.Constants.Registry.Values;

namespace Tests
{
    /// <summary>
    /// RegistrySettings against the registry (Mono's registry on Linux). The machine and user keys
    /// the getters read are hidden strings, empty here, so the values are checked in the user's
    /// eToken key that the setters write. Every value a test writes is deleted again.
    /// </summary>
    [Collection("registry")]
    public class SettingsTests : IDisposable
    {
        private static readonly string[] Written = { Values.eToken.AUTOLOGIN, Values.eToken.ALREADYRUNNINGMESSAGE, Values.eToken.SHOW_NONEWCERTS_MESSAGE, "AuthURL", "AuthUser", "AuthPass" };

        static SettingsTests()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
        }

        public void Dispose()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.GLOBALS, true))
            {
                foreach (var name in Written)
                    k?.DeleteValue(name, false);
            }
        }

        private static object ReadUserValue(string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.GLOBALS))
            {
                return k?.GetValue(name);
            }
        }

        [Theory]
        [InlineData(Values.eToken.AUTOLOGIN, true, 1)]
        [InlineData(Values.eToken.ALREADYRUNNINGMESSAGE, false, 0)]
        [InlineData(Values.eToken.SHOW_NONEWCERTS_MESSAGE, true, 1)]
        public void SettersWriteTheSwitchAsDwordToTheUsersETokenKey(string valueName, bool on, int stored)
        {
            switch (valueName)
            {
                case Values.eToken.AUTOLOGIN: Assert.True(RegistrySettings.SetETokenAutoLogin(on, null)); break;
                case Values.eToken.ALREADYRUNNINGMESSAGE: Assert.True(RegistrySettings.SetETokenNotifyAlreadyRunning(on)); break;
                default: Assert.True(RegistrySettings.SetETokenShowNoNewCertificatesMessage(on)); break;
            }

            Assert.Equal(stored, ReadUserValue(valueName));
        }

        [Fact]
        public void DeleteFromHkcuRemovesTheStoredServiceLogin()
        {
            foreach (var name in new[] { "AuthURL", "AuthUser", "AuthPass" })
                Registry.SetValue(Registry.CurrentUser.Name + "\\" + Constants.Registry.Keys.User.GLOBALS, name, "x");

            RegistrySettings.Auth.DeleteFromHKCU();

            Assert.Null(ReadUserValue("AuthURL"));
            Assert.Null(ReadUserValue("AuthUser"));
            Assert.Null(ReadUserValue("AuthPass"));
        }

        [Fact]
        public void LoadWithNoStoredValuesLeavesLoggingOffAndUserSwitchable()
        {
            RegistrySettings.LogEnabled = true;

            RegistrySettings.Load();

            Assert.True(RegistrySettings.Loaded);
            Assert.False(RegistrySettings.LogEnabled);
            Assert.True(RegistrySettings.LogCheckboxEnabled);
        }
    }
}
