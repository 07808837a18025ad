/*
 * Declares a Windows Forms dialog whose constructor performs no setup.
 */
using System.Windows.Forms;

namespace QuameLor.Core
{
    public class TSALoginDlg : Form
    {
        public TSALoginDlg()
        {

        }
    }
}
