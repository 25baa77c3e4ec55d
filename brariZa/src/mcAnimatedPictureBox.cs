/*
 * Animates a list of bitmaps. Each timer tick forces a repaint, and each paint draws the current
 * frame at the top-left and then advances the index, wrapping to the first. Start and Stop only
 * toggle the timer, and Interval passes straight through to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace brariZa
{
    public class mcAnimatedPictureBox : UserControl, IDisposable
    {
        /// <summary>
        /// Index of the frame drawn by the next paint. After Images shrinks or is replaced it may
        /// point past the end, and OnPaint then resets it to 0.
        /// </summary>
        int curImg = 0;
        private List<Bitmap> images = new List<Bitmap>();
        private Timer intervalTimer = new Timer();
        public mcAnimatedPictureBox()
        {
            intervalTimer.Enabled = false;
            intervalTimer.Tick += new EventHandler(interval_tick);
            // However the control is disposed, the animation stops with it.
            this.Disposed += delegate { intervalTimer.Dispose(); };
        }

        public List<Bitmap> Images
        {
            get
            {
                return images;
            }
            set
            {
                images = value;
            }
        }

        public int Interval
        {
            get
            {
                return intervalTimer.Interval;
            }
            set
            {
                intervalTimer.Interval = value;
            }
        }

        private void interval_tick(object sender, EventArgs e)
        {
            Refresh();
        }

        public void Start()
        {
            intervalTimer.Enabled = true;
        }

        public void Stop()
        {
            intervalTimer.Enabled = false;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // With a null or empty list nothing is drawn, and since background painting is
            // suppressed the old pixels remain.
            if (images == null || images.Count == 0)
            {
                return;
            }

            if (curImg >= images.Count)
            {
                curImg = 0;
            }

            e.Graphics.DrawImage(images[curImg],0,0);
            // Any paint advances the frame, not only ticks. With three images the index runs 0, 1,
            // 2, 0.
            curImg = (curImg < images.Count-1) ? curImg = curImg + 1 : 0;
        }

        /// <summary>
        /// This explicit implementation runs only through an IDisposable reference; a direct call
        /// to the control's public Dispose() does not reach it.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Disposes every bitmap in the list, including ones the caller still holds; a list set
            // to null has none.
            if (images != null)
            {
                for (int i = 0; i < images.Count; i++)
                {
                    images[i].Dispose();
                }
                images.Clear();
            }
            base.Dispose(true);
        }
    }
}
