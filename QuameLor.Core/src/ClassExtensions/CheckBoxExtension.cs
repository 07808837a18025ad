/*
 * Copies the enabled, checked and visible flags between a WinForms CheckBox and a
 * CertDlgCheckBoxOptions object, in either direction, so a dialog's check box state can be applied
 * from options or captured into them.
 */
using System.Windows.Forms;
using QuameLor.Core;

namespace QuameLor.Core.ClassExtensions
{
    public static class CheckBoxExtension
    {
        public static void SetConf(this CheckBox cb, CertDlg.CertDlgOptions.CertDlgCheckBoxOptions checkBoxOptions)
        {
            // A null options object leaves the check box as it is.
            if (checkBoxOptions == null)
                return;
            cb.Enabled = checkBoxOptions.Enabled;
            cb.Checked = checkBoxOptions.Checked;
            cb.Visible = checkBoxOptions.Visible;
        }

        public static CertDlg.CertDlgOptions.CertDlgCheckBoxOptions GetConf(this CheckBox cb)
        {
            return new CertDlg.CertDlgOptions.CertDlgCheckBoxOptions()
            {
                Enabled = cb.Enabled,
                Checked = cb.Checked,
                Visible = cb.Visible
            };
        }
    }
}
