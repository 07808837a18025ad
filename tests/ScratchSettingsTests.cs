using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App;
using QuameLor.Core;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    [Collection("LoginVault")]
    public class ScratchSettingsTests : IClassFixture<SigningServerFixture>
    {
        private readonly ITestOutputHelper o;
        private readonly SigningServerFixture server;
        public ScratchSettingsTests(ITestOutputHelper o, SigningServerFixture server) { this.o = o; this.server = server; }

        [Fact]
        public void Scratch()
        {
            var form = new EditLoginForm(null);
            form.Show();
            FormAccess.Get<ComboBox>(form, "mLogin").SelectedIndex = 1;
            FormAccess.Get<TextBox>(form, "mUsername").Text = SigningServerFixture.User;
            FormAccess.Get<TextBox>(form, "mPassword").Text = SigningServerFixture.Password;
            FormAccess.Get<TextBox>(form, "mAlias").Text = "x";
            FormAccess.Get<TextBox>(form, "mURL").Text = server.Url;
            int n = 0;
            FormAccess.RunUntil(() => FormAccess.Get<Button>(form, "mDetect").PerformClick(), () =>
            {
                if (n++ % 25 == 0)
                    o.WriteLine(string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ":" + f.Visible + ":" + f.Text)) + " ctx " + System.Threading.SynchronizationContext.Current);
                return n > 150;
            });
            form.Dispose();
        }
    }
}
