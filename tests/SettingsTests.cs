using System;
using System.Linq;
using Microsoft.Win32;
using QuameLor.Core;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RegistrySettings against the registry (Mono's registry on Linux). The machine and user keys
    /// the getters read are hidden strings, empty here, so the values are checked in the user's
    /// eToken key that the setters write. The values a test writes are given back as the user had them.
    /// </summary>
    [Collection("registry")]
    public class SettingsTests : IDisposable
    {
        private static readonly string[] Written = { "AuthURL", "AuthUser", "AuthPass" };

        private readonly object[] usersValues = Written.Select(ReadUserValue).ToArray();

        static SettingsTests()
        {
            Util.Initialize("Tests");
            Util.SetCallingApp(eCallingApp.eToken);
        }

        public void Dispose()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.GLOBALS, true))
            {
                for (int i = 0; i < Written.Length; i++)
                {
                    if (usersValues[i] == null)
                        k?.DeleteValue(Written[i], false);
                    else
                        k.SetValue(Written[i], usersValues[i]);
                }
            }
        }

        private static object ReadUserValue(string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Constants.Registry.Keys.User.GLOBALS))
            {
                return k?.GetValue(name);
            }
        }

        [Fact]
        public void DeleteFromHkcuRemovesTheStoredServiceLogin()
        {
            foreach (var name in Written)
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
