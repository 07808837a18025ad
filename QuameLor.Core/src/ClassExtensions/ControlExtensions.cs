/*
 * Sets a control's Left so that it sits horizontally centered in its parent's client width; a
 * control without a parent is left alone.
 */
using System.Windows.Forms;

namespace QuameLor.Core.ClassExtensions
{
	public static class ControlExtensions
	{
		public static void HCenterInParent(this Control control)
		{
			Control parent = control.Parent;
			if (parent != null)
			{
				// Parent width 300, padding 10 and 10, control width 80 with no margins: Left =
				// (300 - 20 - 80) / 2 = 100.
				control.Left = (parent.ClientRectangle.Width - parent.Padding.Left - parent.Padding.Right - (control.Width + control.Margin.Left + control.Margin.Right)) / 2;
			}
		}
	}
}
