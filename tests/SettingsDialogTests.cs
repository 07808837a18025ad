using System;
using System.Reflection;
using System.Windows.Forms;
using App;
using QuameLor.Core;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    [Collection("registry")]
    public class SettingsDialogTests
    {
        private readonly ITestOutputHelper output;
        public SettingsDialogTests(ITestOutputHelper output) { this.output = output; Util.Initialize("Tests"); Util.SetCallingApp(eCallingApp.eToken); }

        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        [Fact]
        public void Explore()
        {
            Common.ProxySettings = Util.LoadProxySettings(eCallingApp.Signer);
            using (var dlg = new SettingsDialog())
            {
                dlg.Show();
                var tabs = Field<TabControl>(dlg, "MyTabControl1");
                foreach (TabPage p in tabs.TabPages) { output.WriteLine(p.Name + " " + p.Text); tabs.SelectedTab = p; }
                Field<RadioButton>(dlg, "rbLogoutNever").Checked = true;
                Field<Button>(dlg, "btnOK").PerformClick();
                output.WriteLine("result " + dlg.DialogResult + " " + ClientState.LogOutInterval);
            }
        }
    }
}
