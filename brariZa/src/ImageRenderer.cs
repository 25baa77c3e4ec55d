using System;
using System.Drawing;
using System.Windows.Forms;

namespace brariZa
{
    /// <summary>
    /// mcPanel's off-screen canvas: paints the panel's background, or the bitmap it was given
    /// (its mcForm's background), then the panel's mcControls, and copies the result at once.
    /// </summary>
    internal class ImageRenderer
    {
        private mcPanel panel;
        private Bitmap canvas;
        private Bitmap background;

        public ImageRenderer(mcPanel panel)
        {
            this.panel = panel;
        }

        /// <summary>
        /// Makes the canvas the panel's new size.
        /// </summary>
        public void setCanvasSize(EventArgs e)
        {
            if (canvas != null)
                canvas.Dispose();
            canvas = new Bitmap(Math.Max(1, panel.ClientRectangle.Width), Math.Max(1, panel.ClientRectangle.Height));
        }

        public Bitmap getBitmap()
        {
            return background;
        }

        public void setBitmap(Bitmap bitmap)
        {
            background = bitmap;
        }

        public void draw(PaintEventArgs e)
        {
            if (canvas == null)
                setCanvasSize(EventArgs.Empty);
            using (Graphics g = Graphics.FromImage(canvas))
            {
                // The background bitmap covers the whole form, so the part under the panel is used.
                if (background != null)
                    g.DrawImage(background, -panel.Left, -panel.Top);
                else
                    g.Clear(panel.BackColor);
                DrawControls(panel, g);
            }
            e.Graphics.DrawImage(canvas, 0, 0);
        }

        /// <summary>
        /// Draws the mcControls of the container and those inside them, back to front, in the
        /// container's coordinates.
        /// </summary>
        internal static void DrawControls(Control container, Graphics g)
        {
            for (int i = container.Controls.Count - 1; i >= 0; i--)
            {
                mcControl control = container.Controls[i] as mcControl;
                if (control != null)
                {
                    control.InternalDraw(g);
                    DrawControls(control, g);
                }
            }
        }
    }
}
