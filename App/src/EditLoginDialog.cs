/*
 * Connects the abstract login editor to LoginVault: add, remove, save and alias checks each
 * forward to the matching LoginVault call, and GetVersionInfo queries an HSMWebServiceEx.
 */
using QuameLor.Core;
using QuameLor.Core.HSM;
using QuameLor.Core.Login;
using System;
using System.Windows.Forms;

namespace App
{
    public class EditLoginDialog : AbstractEditLoginDlg
    {
        public EditLoginDialog(AppLogin login = null) : base(login)
        {
        }

        public override bool AddLogin(AppLogin login)
            => LoginVault.AddLogin(login);

        public override bool RemoveLogin(AppLogin login, bool save = true)
            => LoginVault.RemoveLogin(login, save);

        public override bool StoreLogins()
            => LoginVault.SaveLogins();

        public override bool ContainsAlias(string alias)
            => LoginVault.HasAlias(alias);

        public override object GetVersionInfo(CurrentUserData userData, bool dataFromFormFlow)
        {
            try
            {
                // The service URL comes from userData.URL, with Timeout set to 10000.
                HSMWebServiceEx ws = new HSMWebServiceEx(userData) { Url = userData.URL, Timeout = 10000 };
                ws.GetVersionInfo(false, true);
                if (ws.sdkInfo != null)
                    ws.sdkInfo.FromFormFlowAuth = dataFromFormFlow;
                return ws.sdkInfo;
            }
            catch (Exception e)
            {
                // The exception is returned instead of thrown, so a caller receives either
                // sdkInfo, which may be null, or an Exception.
                return e;
            }
        }
    }
}
