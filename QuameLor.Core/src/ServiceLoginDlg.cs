using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using QuameLor.Core.ClassExtensions;
using QuameLor.Core.CustomUrlScheme;
using QuameLor.Core.FAS;
using QuameLor.Core.Properties;
using SBWinCertStorage;
using SBX509;

namespace QuameLor.Core
{
    /// <summary>
    /// Asks for the login a server wants before the page's data are sent to it: a user name and
    /// password (BASIC, NTLM), a certificate of the current user's store (CERT), or a user name,
    /// password and one-time code (SMS, TOKEN).
    /// </summary>
    public class ServiceLoginDlg : Form
    {
        private readonly Label mUrl = new Label { AutoSize = true, MaximumSize = new Size(360, 0) };
        private readonly TextBox mUser = new TextBox { Width = 240 };
        private readonly TextBox mPassword = new TextBox { Width = 240, UseSystemPasswordChar = true };
        private readonly TextBox mCode = new TextBox { Width = 240 };
        private readonly ComboBox mCerts = new ComboBox { Width = 240, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Label mCodeLabel = new Label { Text = "Code:", AutoSize = true };
        private readonly Label mCertLabel = new Label { Text = "Certificate:", AutoSize = true };
        private FormSendData mData;

        public ServiceLoginDlg(FormSendData data)
        {
            Text = Common.APP_NAME_SHORT;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var grid = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            grid.Controls.Add(mUrl, 0, 0);
            grid.SetColumnSpan(mUrl, 2);
            grid.Controls.Add(new Label { Text = "User name:", AutoSize = true }, 0, 1);
            grid.Controls.Add(mUser, 1, 1);
            grid.Controls.Add(new Label { Text = "Password:", AutoSize = true }, 0, 2);
            grid.Controls.Add(mPassword, 1, 2);
            grid.Controls.Add(mCodeLabel, 0, 3);
            grid.Controls.Add(mCode, 1, 3);
            grid.Controls.Add(mCertLabel, 0, 4);
            grid.Controls.Add(mCerts, 1, 4);

            var ok = new Button { Text = Resources.BtnOK, DialogResult = DialogResult.OK, AutoSize = true };
            var cancel = new Button { Text = Resources.BtnCancel, DialogResult = DialogResult.Cancel, AutoSize = true };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            grid.Controls.Add(buttons, 0, 5);
            grid.SetColumnSpan(buttons, 2);
            Controls.Add(grid);
            AcceptButton = ok;
            CancelButton = cancel;

            SetSendData(data);
        }

        public string Username => mUser.Text;

        public string Password => mPassword.Text;

        /// <summary>
        /// The chosen certificate, null unless the server asks for one.
        /// </summary>
        public TElX509Certificate Certificate => mData != null && mData.auth == AuthMethod.CERT ? mCerts.SelectedItem as TElX509Certificate : null;

        /// <summary>
        /// For SMS and TOKEN: a copy of the request whose password is the password followed by
        /// the one-time code, as the server checks them together.
        /// </summary>
        public FormSendData NewSendData
        {
            get
            {
                if (mData == null)
                    return null;
                FormSendData copy = mData.Clone();
                copy.AuthUsername = Username;
                copy.AuthPassword = Password + mCode.Text;
                copy.AuthCertificate = Certificate;
                copy.LoginSetByUser = true;
                return copy;
            }
        }

        /// <summary>
        /// Shows the request's server and the fields its login method needs, keeping what the
        /// user typed when the same dialog is shown again.
        /// </summary>
        public void SetSendData(FormSendData data)
        {
            mData = data;
            mUrl.Text = data?.sUrl;
            if (data == null)
                return;
            if (string.IsNullOrEmpty(mUser.Text))
                mUser.Text = data.AuthUsername ?? string.Empty;

            bool cert = data.auth == AuthMethod.CERT;
            bool otp = data.auth == AuthMethod.SMS || data.auth == AuthMethod.TOKEN;
            mCodeLabel.Visible = mCode.Visible = otp;
            mCertLabel.Visible = mCerts.Visible = cert;
            if (cert && mCerts.Items.Count == 0)
            {
                var storage = new TElWinCertStorage();
                storage.SystemStores.Add("MY");
                foreach (TElX509Certificate c in storage.Certificates.Where(c => c.PrivateKeyExists))
                    mCerts.Items.Add(c);
                mCerts.Format += (s, e) => e.Value = (e.ListItem as TElX509Certificate)?.SubjectName.CommonName;
                if (mCerts.Items.Count > 0)
                    mCerts.SelectedIndex = 0;
            }
        }
    }
}
