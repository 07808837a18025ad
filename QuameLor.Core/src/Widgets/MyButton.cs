/*
 * A button that paints itself while disabled: a flat fill in BackColorDisabled and centred,
 * word-wrapped text in ForeColorDisabled. While enabled it paints as a normal Button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace QuameLor.Core.Widgets
{
    /// <summary>
    /// A button that keeps its own colours when disabled instead of the system's grey.
    /// </summary>
    public class MyButton : Button
    {
        public Color BackColorDisabled { get; set; } = SystemColors.Control;

        public Color ForeColorDisabled { get; set; } = SystemColors.GrayText;

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Enabled)
            {
                base.OnPaint(e);
                return;
            }

            // The disabled path never calls base.OnPaint, so no border, image or focus cue is
            // drawn. The brush is disposed right after the fill.
            using (var back = new SolidBrush(BackColorDisabled))
            {
                e.Graphics.FillRectangle(back, ClientRectangle);
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColorDisabled,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
