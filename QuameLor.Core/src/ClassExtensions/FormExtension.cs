/*
 * Places a form in the middle of a given screen and closes a form with a chosen dialog result.
 */
using System.Windows.Forms;
using QuameLor.Core.Logging;

namespace QuameLor.Core.ClassExtensions
{
	public static class FormExtension
	{
		public static void CenterInScreen(this Form form, Screen screen)
		{
			if (screen == null)
			{
				Logger.Log("Cannot center dialog window: Screen is null");
				return;
			}
			// The screen's own offset is added so that monitors away from the origin work: bounds
			// left 1920, width 1920 and form width 400 give Left = 1920 + 760 = 2680.
			form.Left = screen.Bounds.Left + (screen.Bounds.Width - form.Width) / 2;
			form.Top = screen.Bounds.Top + (screen.Bounds.Height - form.Height) / 2;
		}

		public static void Close(this Form form, DialogResult dialogResult)
		{
			// The result is set before Close so that a modal ShowDialog call returns this value.
			form.DialogResult = dialogResult;
			form.Close();
		}
	}
}
