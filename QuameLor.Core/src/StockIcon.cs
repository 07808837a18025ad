/*
 * Turns a Windows Forms MessageBoxIcon into a bitmap by asking the shell for the matching stock
 * icon through SHGetStockIconInfo. If that call fails and the caller passed false for throwing, it
 * uses the built-in SystemIcons instead. The constructor does all the work and stores the image,
 * GetImage returns it, and Destroy passes the shell's icon handle to DestroyIcon.
 * MessageBoxIcon.None gives a null image without any shell call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuameLor.Core
{
    public class StockIcon
    {
        /// <summary>
        /// These are bit flags to be combined with bitwise or; SHGSI_LARGEICON is 0, so large is
        /// what you get when SHGSI_SMALLICON is not set, and the constructor passes only
        /// SHGSI_ICON.
        /// </summary>
        [Flags]
        public enum SHGSI : uint
        {
            SHGSI_ICONLOCATION = 0,
            SHGSI_ICON = 0x000000100,
            SHGSI_SYSICONINDEX = 0x000004000,
            SHGSI_LINKOVERLAY = 0x000008000,
            SHGSI_SELECTED = 0x000010000,
            SHGSI_LARGEICON = 0x000000000,
            SHGSI_SMALLICON = 0x000000001,
            SHGSI_SHELLICONSIZE = 0x000000004
        };

        public enum SHSTOCKICONID : uint
        {
            SIID_HELP = 23,
            SIID_WARNING = 78,
            SIID_INFO = 79,
            SIID_ERROR = 80
        };

        /// <summary>
        /// Sequential Unicode layout with a fixed 260-character szPath keeps the managed struct the
        /// same shape as the native one the shell fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        [DllImport("Shell32.dll")]
        public static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        extern static bool DestroyIcon(IntPtr handle);

        private SHSTOCKICONINFO mSHSTOCKICONINFO;
        private Image mImage;

        private readonly Exception mException;

        private MessageBoxIcon mRequestedIcon;

        /// <summary>
        /// Any failure is first stored in mException. When bThrowException is true it is then
        /// rethrown; otherwise the predefined fallback image is used.
        /// </summary>
        public StockIcon(MessageBoxIcon icon, bool bThrowException = true)
        {
            try
            {
                mRequestedIcon = icon;

                // Handle MessageBoxIcon.None differently since this always seems to fail while other Forms show the correct default icon
                if (icon.Equals(MessageBoxIcon.None))
                {
                    mImage = null;
                    return;
                }

                // SIID_INFO is the default for Information and Asterisk (the same enum value) and
                // for any value not matched below. The later checks override it; for example Hand,
                // Stop and Error share one value, so any of them ends up as SIID_ERROR.
                SHSTOCKICONID siid = SHSTOCKICONID.SIID_INFO;

                if (icon.Equals(MessageBoxIcon.Warning) || (icon.Equals(MessageBoxIcon.Exclamation)))
                    siid = SHSTOCKICONID.SIID_WARNING;

                if(icon.Equals(MessageBoxIcon.Error) || (icon.Equals(MessageBoxIcon.Stop)) || (icon.Equals(MessageBoxIcon.Hand)))
                    siid = SHSTOCKICONID.SIID_ERROR;

                if(icon.Equals(MessageBoxIcon.Question))
                    siid = SHSTOCKICONID.SIID_HELP;

                mSHSTOCKICONINFO = new SHSTOCKICONINFO();
                // cbSize must be filled before the call, because the shell reads it to learn the
                // structure size.
                mSHSTOCKICONINFO.cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO));

                // A failing HRESULT becomes an exception here, which sends control to the catch
                // block and so to the fallback path.
                Marshal.ThrowExceptionForHR(SHGetStockIconInfo(siid, SHGSI.SHGSI_ICON, ref mSHSTOCKICONINFO));

                // The icon handle stays in mSHSTOCKICONINFO so that Destroy can hand it to
                // DestroyIcon later.
                mImage = System.Drawing.Icon.FromHandle(mSHSTOCKICONINFO.hIcon).ToBitmap();
            }
            catch (Exception ex)
            {
                // The exception is kept even when the fallback image is used instead of
                // rethrowing.
                mException = ex;

                if (bThrowException)
                    throw;
                else
                    GetPredefinedIcon();
            }
        }

        // Obtain stock icon failed for other reasons - get a predefined one instead.
        private void GetPredefinedIcon()
        {
            // Uses the same mapping as the constructor, except that an unmatched value yields a
            // null image rather than the information icon.
            if (
            mRequestedIcon.Equals(MessageBoxIcon.Warning) ||
            (mRequestedIcon.Equals(MessageBoxIcon.Exclamation)))
            {
                mImage = System.Drawing.SystemIcons.Warning.ToBitmap();
            }

            else if (
                mRequestedIcon.Equals(MessageBoxIcon.Error) ||
                (mRequestedIcon.Equals(MessageBoxIcon.Stop)) ||
                (mRequestedIcon.Equals(MessageBoxIcon.Hand))
                )
            {
                mImage = System.Drawing.SystemIcons.Error.ToBitmap();
            }

            else if (mRequestedIcon.Equals(MessageBoxIcon.Question))
            {
                mImage = System.Drawing.SystemIcons.Question.ToBitmap();
            }

            else if (mRequestedIcon.Equals(MessageBoxIcon.Asterisk))
            {
                mImage = System.Drawing.SystemIcons.Information.ToBitmap();
            }

            else
            {
                mImage = null;
            }
        }

        /// <summary>
        /// Returns null for MessageBoxIcon.None, and also when the fallback path met an unmatched
        /// value.
        /// </summary>
        public Image GetImage()
        {

            return mImage;
        }

        /// <summary>
        /// Any exception from DestroyIcon is swallowed, so calling this never throws from that
        /// call.
        /// </summary>
        public void Destroy()
        {
            if (!mSHSTOCKICONINFO.Equals(IntPtr.Zero))
            {
                try
                {
                    bool hr = DestroyIcon(mSHSTOCKICONINFO.hIcon);
                }
                catch (Exception ex)
                { }
            }
          }
    }
}
