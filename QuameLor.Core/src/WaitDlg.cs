using System;
using System.Drawing;
using System.Windows.Forms;
using QuameLor.Core.Properties;

namespace QuameLor.Core
{
    /// <summary>
    /// A small modeless window that tells the user a long task is running, with a marquee bar and
    /// an optional Cancel button. The owner decides what Cancel does (onCanceledHandler) and
    /// closes the window when the task ends.
    /// </summary>
    public class WaitDlg : Form
    {
        /// <summary>
        /// Run when the user presses Cancel.
        /// </summary>
        public Action onCanceledHandler;

        private readonly Label mMessage;

        public WaitDlg(string msg, bool showCancel)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
            mMessage = new Label { Text = msg, AutoSize = true, MaximumSize = new Size(320, 0) };
            layout.Controls.Add(mMessage);
            layout.Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Width = 320 });

            if (showCancel)
            {
                var cancel = new Button { Text = Resources.BtnCancel, AutoSize = true, Anchor = AnchorStyles.Right };
                cancel.Click += (s, e) => onCanceledHandler?.Invoke();
                layout.Controls.Add(cancel);
            }
            Controls.Add(layout);
        }

        public void UpdateWaitMsg(string msg)
        {
            mMessage.Text = msg;
        }
    }
}
