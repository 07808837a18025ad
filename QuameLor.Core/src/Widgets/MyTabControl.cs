using System.Windows.Forms;

namespace QuameLor.Core.Widgets
{
    /// <summary>
    /// The tab control of the settings dialog.
    /// </summary>
    public class MyTabControl : TabControl
    {
    }
}
