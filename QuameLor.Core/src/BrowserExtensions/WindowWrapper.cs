/*
 * Wraps a native window handle and acts on it through user32 calls: it reads the window's text and
 * class name, raises it to topmost, and checks whether its class is one of two credential dialog
 * class names. The text and class reads swallow exceptions and return an empty string, so callers
 * see a failure as an empty value.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QuameLor.Core.BrowserExtensions
{
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private const string CREDENTIAL_DIALOG_XAML_HOST_CLASS_NAME = "Credential Dialog Xaml Host";
        private const string CREDENTIAL_DIALOG_WITHOUT_BANNER_CLASS_NAME = "#32770";

        /// <summary>
        /// Handle given at construction; every call acts on this window and nothing here checks it.
        /// </summary>
        private IntPtr _hwnd;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, StringBuilder lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(
            IntPtr hWnd, IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        private readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        [Flags()]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_SHOWWINDOW = 0x0040,
        }

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle { get { return _hwnd; } }

        public string GetWindowText()
        {
            try
            {
                StringBuilder sb = new StringBuilder(1000);
                // The capacity is passed as the maximum length, so text longer than the buffer is
                // cut; the returned result is ignored.
                IntPtr _ = SendMessage(_hwnd, 0x000D, sb.Capacity, sb);
                return sb.ToString();
            }
            catch (Exception) { }

            return string.Empty;
        }

        public string GetWindowClassName()
        {
            try
            {
                StringBuilder sb = new StringBuilder(1000);
                // The returned count is ignored; if the call fails the builder stays empty, which
                // IsWindowCredentialDialog reads as not a dialog.
                _ = GetClassName(_hwnd, sb, sb.Capacity);
                return sb.ToString();
            }
            catch (Exception) { }

            return string.Empty;
        }

        /// <summary>
        /// Private helper that discards the result and swallows exceptions; SetTopMost passes the
        /// handle itself, so its call binds to the extern instead.
        /// </summary>
        private void SetWindowPos(IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags)
        {
            try
            {
                bool _ = SetWindowPos(_hwnd, hWndInsertAfter, X, Y, cx, cy, uFlags);
            }
            catch (Exception) { }
        }

        public void SetTopMost()
        {
            // The zero position and size are ignored because of the no-move and no-size flags, so
            // only the z-order and visibility change.
            bool _ = SetWindowPos(_hwnd, HWND_TOPMOST, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_SHOWWINDOW);
        }

        /// <summary>
        /// Compares ordinally ignoring case, so a class read as "credential dialog xaml host"
        /// matches; windowClass stays null unless a match is found.
        /// </summary>
        public bool IsWindowCredentialDialog(out string windowClass)
        {
            windowClass = null;

            string className = GetWindowClassName();
            if (string.IsNullOrEmpty(className)) return false;
            bool isMSCredentialDialog =
                CREDENTIAL_DIALOG_XAML_HOST_CLASS_NAME.Equals(className, StringComparison.OrdinalIgnoreCase) ||
                CREDENTIAL_DIALOG_WITHOUT_BANNER_CLASS_NAME.Equals(className, StringComparison.OrdinalIgnoreCase);

            if (isMSCredentialDialog) windowClass = className;

            return isMSCredentialDialog;
        }
    }
}
