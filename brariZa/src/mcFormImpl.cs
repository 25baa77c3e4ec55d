using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace brariZa
{
    /// <summary>
    /// mcForm's painter: the dimmed snapshot of what lies behind the form (bg) or the form's back
    /// colour, then the form's mcControls, through one off-screen buffer.
    /// </summary>
    internal class mcFormImpl
    {
        private mcForm form;
        private Bitmap buffer;
        private Bitmap background;

        /// <summary>
        /// The snapshot behind the form. GDIWrapper.Snapshot gives 16 bits a pixel, which not every
        /// GDI+ can draw or draw on (libgdiplus can't), so it is kept as a 32 bit copy.
        /// </summary>
        public Bitmap bg
        {
            get { return background; }
            set
            {
                background = null;
                if (value == null)
                    return;
                Rectangle rect = new Rectangle(Point.Empty, value.Size);
                background = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
                BitmapData from = value.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                BitmapData to = background.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                byte[] pixels = new byte[from.Stride * rect.Height];
                Marshal.Copy(from.Scan0, pixels, 0, pixels.Length);
                Marshal.Copy(pixels, 0, to.Scan0, pixels.Length);
                value.UnlockBits(from);
                background.UnlockBits(to);
            }
        }

        public mcFormImpl(mcForm form)
        {
            this.form = form;
        }

        public void OnResize(EventArgs e)
        {
            if (buffer != null)
                buffer.Dispose();
            buffer = null;
        }

        public void OnPaint(PaintEventArgs e)
        {
            if (buffer == null)
                buffer = new Bitmap(Math.Max(1, form.ClientRectangle.Width), Math.Max(1, form.ClientRectangle.Height));
            using (Graphics g = Graphics.FromImage(buffer))
            {
                if (bg != null)
                    g.DrawImage(bg, 0, 0);
                else
                    g.Clear(form.BackColor);
                ImageRenderer.DrawControls(form, g);
            }
            e.Graphics.DrawImage(buffer, 0, 0);
        }
    }
}
