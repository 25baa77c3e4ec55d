/*
 * Paints a title bar off-screen: it clears to the back colour, optionally lays a top-to-bottom
 * gradient over it, draws the title 4 pixels from the left and centred vertically, then copies the
 * buffer to the screen in one call. Setting Title or GradientBackground invalidates the control,
 * so the next paint shows the change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace brariZa
{
    /// <summary>
    /// A bar showing a title on its colours, with a gradient background when asked for.
    /// </summary>
    public class mcTitleBar : Control
    {
        private string title = string.Empty;
        private bool gradientBackground;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                Invalidate();
            }
        }

        public bool GradientBackground
        {
            get { return gradientBackground; }
            set
            {
                gradientBackground = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Empty because OnPaint's buffer covers the whole client area, so an erased background
        /// would only be painted over.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Bitmap buffer = new Bitmap(Math.Max(1, ClientRectangle.Width), Math.Max(1, ClientRectangle.Height)))
            using (Graphics g = Graphics.FromImage(buffer))
            using (Brush brush = new SolidBrush(ForeColor))
            {
                g.Clear(BackColor);
                if (gradientBackground)
                {
                    // From the back colour at the top to the fore colour at the bottom.
                    GDIWrapper.GradientFill(g, ClientRectangle, BackColor, ForeColor, GDIWrapper.FillDirection.TopToBottom);
                }
                SizeF size = g.MeasureString(title, Font);
                // Example: a client height of 30 and a text height of 14 put the text's top at y
                // 8.
                g.DrawString(title, Font, brush, 4, (ClientRectangle.Height - size.Height) / 2);
                e.Graphics.DrawImage(buffer, 0, 0);
            }
        }
    }
}
