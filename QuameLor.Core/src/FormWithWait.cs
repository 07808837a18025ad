using System;
using System.Windows.Forms;
using QuameLor.Core.Properties;
using QuameLor.Core.Logging;
using static QuameLor.Core.Util;

namespace QuameLor.Core
{
    /// <summary>
    /// Super class of a Windows Form that supports showing a modal wait dialog while
    /// being responsive to (usually) a long-running task that may be user-cancellable.
    /// </summary>
    public class FormWithWait : Form
    {
        /// <summary>
        /// Dialog to present to the user to indicate a long-running task is executing in the background.
        /// </summary>
        protected WaitDlg mWaitDlg;

        /// <summary>
        /// Is the current operation being cancelled?
        /// </summary>
        bool mCancelled;

        /// <summary>
        /// If you need to support this type of dialog in the UI, instantiate it here.
        /// </summary>
        public FormWithWait() 
        { }

        /// <summary>
        /// Virtual function for starting a long-running task
        /// </summary>
        /// <param name="msg">The text to display to the user in the message box indicated work is ongoing on their behalf</param>
        /// <param name="bShowCancel">Should we show a CANCEL button?</param>
        /// <param name="onCancel">What function to call when CANCEL button is clicked</param>
        public virtual void BeginWaiting(string msg=null, bool bShowCancel=true, Func<bool> onCancel=null)
        {
            // The cursor is set before the dialog is shown; EndWaiting undoes the two steps in the
            // reverse order.
            this.Cursor = Cursors.WaitCursor;
            ShowWaitPanel(bShowCancel, msg, onCancel);
        }

        /// <summary>
        /// Virtual function for indicating the long-running task has ended.
        /// </summary>
        public virtual void EndWaiting()
        {
            HideWaitPanel();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Internal function for establishing the information for showing a task is
        /// in progress, while providing a callback to the code that actually launches
        /// the long-running task.
        /// </summary>
        /// <param name="bShowCancel">Should we display a CANCEL button?</param>
        /// <param name="text">Text to display to user in a message box</param>
        /// <param name="onCancel">Method to invoke when a CANCEL button is clicked</param>
        protected void ShowWaitPanel(bool bShowCancel, string text, Func<bool> onCancel=null)
        {
            if (mWaitDlg != null)
            {
                // A dialog that is already open is closed as cancelled before the new one replaces
                // it, so at most one wait dialog exists.
                mWaitDlg.DialogResult = DialogResult.Cancel;
                mWaitDlg.Close();
            }

            var szText = string.IsNullOrEmpty(text) ? Resources.PanelWait_InProgress : text;

            mWaitDlg = new WaitDlg(szText, bShowCancel);
            mWaitDlg.onCanceledHandler = () =>
            {
                if (null != onCancel)
                {
                    // The wait ends only when the callback returns true; without a callback,
                    // Cancel does nothing here.
                    if (onCancel())
                    {
                        // The flag is set before EndWaiting so that HideWaitPanel can close the
                        // dialog with Cancel instead of OK.
                        this.mCancelled = true;
                        EndWaiting();
                    }
                }
            };
            // Showing the dialog with this form as owner ties it to the form, so it closes when
            // the form closes.
            mWaitDlg.Show(this);// Required for Dialog to invoke owner closure

            // Centering works only after Show, because CenterWaitDialog skips a dialog that is not
            // visible.
            CenterWaitDialog();
        }

        /// <summary>
        /// Internal function for turning off the "wait" UI
        /// </summary>
        protected void HideWaitPanel()
        {
            if (mWaitDlg != null)
            {
                // mCancelled is never cleared, so after one cancel every later wait dialog on this
                // form also closes with Cancel.
                mWaitDlg.DialogResult = mCancelled ? DialogResult.Cancel : DialogResult.OK;
                mWaitDlg.Close();
                mWaitDlg = null;
            }
            else
            {
                Logger.Log("EndWaiting without active waiting-dlg", Logger.Verbosity.DEFAULT);
            }
        }

        /// <summary>
        /// Internal function for re-adjusting the "wait" dialog to the form being waited upon
        /// to improve UI/UX
        /// </summary>
        protected void CenterWaitDialog()
        {
            if (null != mWaitDlg)
            {
                if (mWaitDlg.Visible)
                {
                    if (this.WindowState == FormWindowState.Minimized)
                    {
                        // A minimized form has no useful bounds, so the dialog is centered on the
                        // screen that holds it instead.
                        var desktopSize = Screen.GetBounds(mWaitDlg);
                        mWaitDlg.Left = (desktopSize.Width - mWaitDlg.Width) / 2;
                        mWaitDlg.Top = (desktopSize.Height - mWaitDlg.Height) / 2;
                    }
                    else
                    {
                        mWaitDlg.Left = this.Left + (this.Width - mWaitDlg.Width) / 2;
                        mWaitDlg.Top = this.Top + (this.Height - mWaitDlg.Height) / 2;
                    }
                }
            }
        }

        /// <summary>
        /// Set the message displayed in the currently opened "Wait" dialog to the user.
        /// </summary>
        /// <param name="msg"></param>
        public void UpdateWaitMessage(string msg)
        {
            if (null != mWaitDlg)
            {
                // The message may come from a worker thread; the update is marshalled to the
                // dialog's UI thread.
                if (mWaitDlg.InvokeRequired)
                {
                    mWaitDlg.Invoke(new MethodInvoker(delegate {
                        mWaitDlg.UpdateWaitMsg(string.IsNullOrEmpty(msg) ? Resources.PanelWait_InProgress : msg);
                    }));
                }
                else
                {
                    mWaitDlg.UpdateWaitMsg(string.IsNullOrEmpty(msg) ? Resources.PanelWait_InProgress : msg);
                }
            }
        }

        /// <summary>
        /// Test to see if the wait dialog is still being shown, which indicates the underlying long-running task may still
        /// be executing.
        /// </summary>
        /// <returns>true if dialog has not been closed and the long-running task isn't done; false otherwise</returns>
        public bool IsWaiting()
        {
            if (null != mWaitDlg)
            {
                return mWaitDlg.Visible;
            }
            return false;
        }

        /// <summary>
        /// Try to stop the underlying long-running task we're supposed to be waiting upon for the user.
        /// </summary>
        public void CancelWaiting()
        {
            if (null == mWaitDlg)
            {
                return;
            }

            // Runs the same handler as the dialog's Cancel button, so the onCancel callback still
            // decides whether waiting really stops.
            mWaitDlg?.onCanceledHandler();
        }
    }
}
