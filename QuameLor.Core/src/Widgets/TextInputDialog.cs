/*
 * A fixed-size dialog that asks for one line of text, masked when password is set. The caller may
 * set AllowEmptyInput and then reads Input once the dialog closes. UpdateOK keeps OK's enabled
 * state current: it runs at the end of the constructor, on every text change and whenever
 * AllowEmptyInput is set. So while empty input is disallowed, OK stays disabled until some
 * non-blank text is typed.
 */
using System.Drawing;
using System.Windows.Forms;
using QuameLor.Core.Properties;

namespace QuameLor.Core.Widgets
{
    /// <summary>
    /// Asks the user for one line of text.
    /// </summary>
    public class TextInputDialog : Form
    {
        private readonly TextBox mInput;
        private readonly Button mOK;

        /// <param name="title">Window title.</param>
        /// <param name="prompt">Text above the input box.</param>
        /// <param name="password">Whether the input is hidden.</param>
        /// <param name="defaultInput">Initial text of the input box.</param>
        public TextInputDialog(string title, string prompt, bool password, string defaultInput)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);

            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Dock = DockStyle.Fill };
            layout.Controls.Add(new Label { Text = prompt, AutoSize = true, MaximumSize = new Size(380, 0) });
            // A null defaultInput starts the box empty.
            mInput = new TextBox { Text = defaultInput ?? string.Empty, UseSystemPasswordChar = password, Width = 380 };
            // The handler is attached only after Text was set in the initializer, so it cannot
            // fire before mOK is created below. UpdateOK reads mOK, which is still null at this
            // point.
            mInput.TextChanged += (s, e) => UpdateOK();
            layout.Controls.Add(mInput);

            // Right-to-left flow puts Cancel, added first, at the right and OK to its left.
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Width = 380 };
            var cancel = new Button { Text = Resources.BtnCancel, DialogResult = DialogResult.Cancel, AutoSize = true };
            mOK = new Button { Text = Resources.BtnOK, DialogResult = DialogResult.OK, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(mOK);
            layout.Controls.Add(buttons);
            Controls.Add(layout);

            AcceptButton = mOK;
            CancelButton = cancel;
            // This sets OK's first state. With the default AllowEmptyInput of true, OK starts
            // enabled even when the box is empty.
            UpdateOK();
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this is already true when the
        /// constructor calls UpdateOK.
        /// </summary>
        private bool mAllowEmptyInput = true;

        /// <summary>
        /// Whether OK can be pressed with an empty (or blank) input.
        /// </summary>
        public bool AllowEmptyInput
        {
            get { return mAllowEmptyInput; }
            // Setting the property re-evaluates OK at once. For example, setting it to false while
            // the box is empty disables OK.
            set { mAllowEmptyInput = value; UpdateOK(); }
        }

        public string Input => mInput.Text;

        private void UpdateOK()
        {
            // For example, with AllowEmptyInput false, "   " counts as blank and disables OK,
            // while "a" enables it. With AllowEmptyInput true, OK is enabled for any text.
            mOK.Enabled = mAllowEmptyInput || !string.IsNullOrWhiteSpace(mInput.Text);
        }
    }
}
