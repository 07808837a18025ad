using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuameLor.Core.Widgets
{
    /// <summary>
    /// A button that opens its menu below itself when clicked.
    /// </summary>
    public class MenuButton : Button
    {
        public ContextMenuStrip Menu { get; set; }

        protected override void OnClick(EventArgs e)
        {
            if (Menu != null)
            {
                Menu.Show(this, new Point(0, Height));
                return;
            }
            base.OnClick(e);
        }
    }
}
