using System;
using System.Windows.Forms;
using QuameLor.Core.Login.SecuStamp;

namespace QuameLor.Core
{
    /// <summary>
    /// The host program's hooks into the core's dialogs. A hook the host does not set keeps its default: a check
    /// answers "not allowed", and no device counts as connected.
    /// </summary>
    public static class Callbacks
    {
        /// <summary>Whether the subscription allows a time stamp (mode, show the host's message, owner window).</summary>
        public static Func<SecustampPlainInfoParser.SignerSubscriptionMode, bool, IWin32Window, bool> OnCheckValidSubscription = (mode, showMessage, owner) => false;

        /// <summary>Whether the Bluetooth device is connected.</summary>
        public static Func<bool> OnBTGetConnected = () => false;

        /// <summary>Asks for a custom signing reason (the last custom reason, owner); null or blank when none was given.</summary>
        public static Func<string, IWin32Window, string> OnCertDlgCustomReason;

        /// <summary>Imports a certificate for the dialog; Ignore leaves the import to the dialog's own file import.</summary>
        public static Func<IWin32Window, DialogResult> OnImportCert;

        /// <summary>Opens the host's visual-signature settings; OK when they changed.</summary>
        public static Func<IWin32Window, DialogResult> OnSettingsVisSignPreview;
    }
}
