using System;
using System.Drawing;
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
        public Bitmap bg;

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
