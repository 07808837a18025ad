/*
 * A dialog with a multiline text box that starts from the signing profile's text. Its OK and
 * Cancel buttons carry dialog results, so the caller checks the result and then reads
 * VisualizationText.
 */
using System.Drawing;
using System.Windows.Forms;
using QuameLor.Core.SigningProfiles;

namespace QuameLor.Core
{
    /// <summary>
    /// Edits the text of the visible signature; it starts from the signing profile's text.
    /// </summary>
    public class VisualSignatureTextEditDlg : Form
    {
        private readonly TextBox mText;

        public VisualSignatureTextEditDlg(SigningProfile profile)
        {
            // A null profile, or a profile whose Text is null, gives an empty box. AcceptsReturn
            // lets Enter add a new line in the box.
            mText = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, Text = profile?.Text ?? string.Empty };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = Properties.Resources.BtnCancel, DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = Properties.Resources.BtnOK, DialogResult = DialogResult.OK };
            // With right-to-left flow the first control added sits rightmost, so Cancel is at the
            // right edge and OK is to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            // The Fill box is added before the bottom-docked panel. WinForms docks in reverse
            // z-order, so the panel claims its strip first and the box fills what is left instead
            // of lying under the panel.
            Controls.Add(mText);
            Controls.Add(buttons);
            // Escape closes the dialog with Cancel. No AcceptButton is set, so Enter stays in the
            // text box.
            CancelButton = cancel;
            ClientSize = new Size(400, 200);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }

        /// <summary>The text as the dialog shows it.</summary>
        public string VisualizationText => mText.Text;
    }
}
