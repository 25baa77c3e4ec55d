#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace brariZa
{
    /// <summary>
    /// Draws from an offscreen bitmap, turns a press and release into a Swipe event, and can slide
    /// its last drawn contents off screen over a timer.
    /// </summary>
    public class mcBaseControl : UserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The defined delegate for the swipe event handler
        /// </summary>
        /// <param name="sender">The object that was swiped</param>
        /// <param name="e">The swipe event args</param>
        public delegate void SwipeEventHandler(object sender, SwipeArgs e);

        /// <summary>
        /// The defined delegate for the sliding event handler
        /// </summary>
        /// <param name="sender">The object that was swiped</param>
        /// <param name="e">The swipe event args</param>
        public delegate void SlideEventHandler(object sender, SlideArgs e);

        /// <summary>
        /// Occurs when the mouse has been swiped across the surface of the control
        /// </summary>
        public event SwipeEventHandler Swipe;

        /// <summary>
        /// Occures when the control is being slid off the screen
        /// </summary>
        public event SlideEventHandler Sliding;

        /// <summary>
        /// Occures when the control is off the screen by sliding
        /// </summary>
        public event SlideEventHandler SlidingEnd;

        /// <summary>
        /// Direction of the slide in progress; None when idle.
        /// </summary>
        private SwipeDirection swipeDirection = SwipeDirection.None;

        private System.Windows.Forms.Timer timer = new Timer();

        /// <summary>
        /// Defines the direction of a touch swipe
        /// </summary>
        public enum SwipeDirection
        {
            /// <summary>
            /// Left swipe
            /// </summary>
            Left = 0,

            /// <summary>
            /// Right swipe
            /// </summary>
            Right = 1,

            /// <summary>
            /// Up Swipe
            /// </summary>
            Up = 2,

            /// <summary>
            /// Down Swipe
            /// </summary>
            Down = 3,

            /// <summary>
            /// No swipe.
            /// </summary>
            None = 4
        }

        private bool refresh = false;

        /// <summary>
        /// Pixel offset of the slide so far, negative for left and up.
        /// </summary>
        private int slide;

        private System.Drawing.Bitmap clientImage = null;
        private System.Drawing.Graphics offScreen = null;

        /// <summary>
        /// A release must move more than this many pixels on either axis from the press to count as
        /// a swipe.
        /// </summary>
        private int swipeSense = 5;

        /// <summary>
        /// Snapshot of the offscreen image taken when a slide starts; non-null only while sliding.
        /// </summary>
        private System.Drawing.Bitmap sourceImage = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="mcBaseControl"/> class.
        /// </summary>
        public mcBaseControl()
        {
            this.InitializeComponent();

            this.timer.Enabled = false;
            // 25 ms ticks and a tenth of the size per tick finish a slide in about ten ticks,
            // roughly a quarter of a second.
            this.timer.Interval = 25;
            this.timer.Tick += new EventHandler(this.slideTimer_Tick);
        }

        /// <summary>
        /// Delegate to use for parameter passing
        /// </summary>
        /// <returns>
        /// A <see cref="System.Drawing.Rectangle"/>
        /// </returns>
        public delegate System.Drawing.Rectangle ThreadSafeClientRectangleDelegate();

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            if (disposing)
            {
                // A slide cut short by the dispose still resumes the web queue it suspended.
                if (this.timer.Enabled)
                {
                    brariZa.Network.mcQueuedWebRequest.Resume();
                }

                this.timer.Dispose();
                if (this.offScreen != null)
                {
                    this.offScreen.Dispose();
                }

                this.ClearOffscreen();

                if (this.sourceImage != null)
                {
                    this.sourceImage.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            this.SuspendLayout();
			// mcBaseControl
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "mcBaseControl";
			this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether the control is refreshed
        /// </summary>
        public bool NeedRefresh
        {
            get
            {
                return this.refresh;
            }

            set
            {
                this.refresh = value;
            }
        }

        /// <summary>
        /// Gets or sets the pixel sensitivity value to use for swiping detection
        /// </summary>
        public int SwipeSensitivity
        {
            get
            {
                return this.swipeSense;
            }

            set
            {
                this.swipeSense = value;
            }
        }

        MouseEventArgs downPos;

        /// <summary>
        /// Determines how to respond to a mouse down events. This is the trigger for
        /// touch events.
        /// </summary>
        /// <param name="e">
        /// An <see cref="MouseEventArgs"/> object that contains the event data.
        /// </param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Kept for OnMouseUp and the swipe helpers; they read it without a null check, so a
            // release without an earlier press in this control fails there.
            downPos = e;
        }

        private bool sliding;

        /// <summary>
        /// Gets or sets a value indicating whether the control is sliding. This property
        /// is set to true automatically by the SlideOut method.
        /// </summary>
        public bool IsSliding
        {
            get
            {
                return sliding;
            }

            set
            {
                sliding = value;
            }
        }

        /// <summary>
        /// Gets the rectangle of the control. This method can be used with any thread.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Drawing.Rectangle"/> that defines the bounds of the control.
        /// </returns>
        public System.Drawing.Rectangle ThreadSafeClientRectangle()
        {
            if (this.InvokeRequired)
            {
                // Re-enters this method on the UI thread and blocks until it returns.
                return (System.Drawing.Rectangle)this.Invoke(new ThreadSafeClientRectangleDelegate(ThreadSafeClientRectangle));
            }

            return this.ClientRectangle;
        }

        /// <summary>
        /// Gets the graphics context of the offscreen image. 
        /// </summary>
        public System.Drawing.Graphics OffScreen
        {
            get
            {
                // Offscreen stays null while the control has no area, so callers must handle null.
                if (this.EnsureValidOffscreen() && this.offScreen == null)
                {
                    this.offScreen = System.Drawing.Graphics.FromImage(this.clientImage);
                    this.offScreen.Clear(this.BackColor);
                }

                return this.offScreen;
            }
        }

        /// <summary>
        /// Returns the current swipe delta 
        /// </summary>
        /// <param name="MousePosition">Mouse position to calculate with.</param>
        /// <returns>
        /// An <see cref="int"/> value indication the swipe delta.
        /// </returns>
        protected int GetSwipeDelta(Point MousePosition)
        {
            int delta = 0;
            // The dominant axis decides the delta; on a tie the vertical axis is used. A move of
            // dx=-30, dy=10 gives -30.
            if (Math.Abs(MousePosition.X - downPos.X) > Math.Abs(MousePosition.Y - downPos.Y))
            {
                delta = MousePosition.X - downPos.X;
            }
            else
            {
                delta = MousePosition.Y - downPos.Y;
            }

            return delta;
        }

        /// <summary>
        /// Returns the current swipe direction
        /// </summary>
        /// <param name="MousePosition">Mouse position to calculate with.</param>
        /// <returns>
        /// A <see cref="SwipeDirection"/> value indicating the swipe direction.
        /// </returns>
        protected SwipeDirection GetSwipeDirection(Point MousePosition)
        {
            int delta = this.GetSwipeDelta(MousePosition);
            SwipeDirection sd = SwipeDirection.None;
            if (Math.Abs(MousePosition.X - downPos.X) > Math.Abs(MousePosition.Y - downPos.Y))
            {
                // Horizontal swipe
                if (delta < 0)
                {
                    sd = SwipeDirection.Left;
                }
                else if (delta > 0)
                {
                    sd = SwipeDirection.Right;
                }
            }
            else
            {
                // Vertical swipe
                if (delta < 0)
                {
                    sd = SwipeDirection.Up;
                }
                else if (delta > 0)
                {
                    sd = SwipeDirection.Down;
                }
            }

            return sd;
        }

        /// <summary>
        /// Responds to touch up events to trigger touch swipes
        /// </summary>
        /// <param name="e">MouseEventArgs object that contains the touch data</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // True when either axis moved more than SwipeSensitivity. With the default 5 a 6 pixel
            // move counts and a 5 pixel move does not.
            if (this.downPos.X > e.X + this.SwipeSensitivity ||
                this.downPos.X < e.X - this.SwipeSensitivity ||
                this.downPos.Y > e.Y + this.SwipeSensitivity ||
                this.downPos.Y < e.Y - this.SwipeSensitivity)
            {
                int delta = this.GetSwipeDelta(new Point(e.X, e.Y));
                SwipeDirection d = this.GetSwipeDirection(new Point(e.X, e.Y));
                // None only comes back when both axes moved 0, which the test above already rules
                // out.
                if (d != SwipeDirection.None)
                {
                    if (this.Swipe != null)
                    {
                        SwipeArgs args = new SwipeArgs();
                        args.SwipeDirection = d;
                        args.SwipeDelta = delta;

                        this.Swipe.Invoke(this, args);
                    }
                }
            }
        }

        /// <summary>
        /// Responds to touch move events
        /// </summary>
        /// <param name="e">
        /// MouseEventArgs object that contains the mouse position
        /// </param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Handles the paint background event to disable default background
        /// drawing when true double buffered drawing is enabled.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Handles the paint event
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.EnsureValidOffscreen())
            {
                if (this.sourceImage != null)
                {
                    // Only left and right slides are drawn; an up or down slide leaves the surface
                    // unpainted until it ends.
                    switch (swipeDirection)
                    {
                        case SwipeDirection.Left:
                            // The snapshot moves with slide while the live image is drawn into the
                            // space it leaves.
                            e.Graphics.DrawImage(this.sourceImage, this.slide, 0);
                            e.Graphics.DrawImage(
                                this.clientImage,
                                new Rectangle(
                                    this.ClientRectangle.Width - Math.Abs(this.slide),
                                    0,
                                    this.ClientRectangle.Width,
                                    this.ClientRectangle.Height),
                                this.ClientRectangle,
                                GraphicsUnit.Pixel);
                            break;

                        case SwipeDirection.Right:
                            e.Graphics.DrawImage(this.sourceImage, this.slide, 0);
                            e.Graphics.DrawImage(
                                this.clientImage,
                                new Rectangle(
                                    this.slide - this.ClientRectangle.Width,
                                    0,
                                    this.ClientRectangle.Width,
                                    this.ClientRectangle.Height),
                                this.ClientRectangle,
                                GraphicsUnit.Pixel);
                            break;
                    }
                }
                else
                {
                    // Normal case: copies the whole offscreen image to the screen.
                    e.Graphics.DrawImage(this.clientImage, this.ClientRectangle, this.ClientRectangle, GraphicsUnit.Pixel);
                }
            }

            this.refresh = false;
        }

        /// <summary>
        /// Clears the offscreen image when resizing 
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            // A new size needs a new buffer; the next paint or OffScreen access rebuilds it at the
            // new size.
            this.ClearOffscreen();
            base.OnResize(e);
        }

        private void slideTimer_Tick(object sender, EventArgs e)
        {
            if (this.sourceImage != null)
            {
                switch (this.swipeDirection)
                {
                    case SwipeDirection.Left:
                        // Each step is a tenth of the width using integer division; a 240 pixel
                        // wide control moves 24 pixels per tick.
                        this.slide -= this.ClientRectangle.Width / 10;
                        break;

                    case SwipeDirection.Right:
                        this.slide += this.ClientRectangle.Width / 10;
                        break;

                    case SwipeDirection.Up:
                        this.slide -= this.ClientRectangle.Height / 10;
                        break;

                    case SwipeDirection.Down:
                        this.slide += this.ClientRectangle.Height / 10;
                        break;

                    case SwipeDirection.None:
                        break;
                }

                // Stops within 5 pixels of a full width or height, so a step that does not land
                // exactly on the edge still ends the slide.
                if (((this.swipeDirection == SwipeDirection.Left && this.slide <= -this.ClientRectangle.Width + 5) ||
                     (this.swipeDirection == SwipeDirection.Right && this.slide >= this.ClientRectangle.Width - 5)) ||
                    ((this.swipeDirection == SwipeDirection.Up && this.slide <= -this.ClientRectangle.Height + 5) ||
                     (this.swipeDirection == SwipeDirection.Down && this.slide >= this.ClientRectangle.Height - 5)))
                {
                    this.timer.Enabled = false;
                    // Restarts queued web requests paused by SlideOut so they don't compete with
                    // the animation.
                    brariZa.Network.mcQueuedWebRequest.Resume();
                    if (this.SlidingEnd != null)
                    {
                        // SlidingEnd fires while the snapshot and direction are still set; they
                        // are reset afterwards.
                        this.SlidingEnd.Invoke(this, new SlideArgs(this.slide, this.swipeDirection));
                    }

                    if (this.sourceImage != null)
                    {
                        this.sourceImage.Dispose();
                        this.sourceImage = null;
                        this.swipeDirection = SwipeDirection.None;
                        this.slide = 0;
                        this.sliding = false;
                    }
                }
                else if (this.Sliding != null)
                {
                    this.Sliding.Invoke(this, new SlideArgs(this.slide, this.swipeDirection));
                }

                // Repaints on every tick, including the last, so the control returns to the normal
                // path.
                this.Refresh();
            }
        }

        private bool EnsureValidOffscreen()
        {
            // A bitmap cannot be created with a zero or negative size, so a collapsed control
            // draws nothing.
            if (this.ClientRectangle.Height <= 0 || this.ClientRectangle.Width <= 0)
            {
                return false;
            }

            if (this.clientImage == null)
            {
                this.clientImage = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                // A Graphics made for an older bitmap is dropped so OffScreen rebuilds it for the
                // new one.
                if (this.offScreen != null)
                {
                    this.offScreen.Dispose();
                    this.offScreen = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the contents of the clientimage
        /// </summary>
        public void ClearOffscreen()
        {
            // Marks the control as needing redraw because the offscreen content is gone.
            this.refresh = true;
            if (this.clientImage != null)
            {
                this.clientImage.Dispose();
                this.clientImage = null;
            }
        }

        /// <summary>
        /// Slides the control off the screen by sliding one of it's sides off of the screen.
        /// </summary>
        /// <param name="slideDirection">
        /// A <see cref="SwipeDirection"/> value indicating the sliding side of the control
        /// </param>
        public virtual void SlideOut(SwipeDirection slideDirection)
        {
            // Without a drawn offscreen image there is nothing to slide; the timer is not started
            // and the control is not sliding.
            if (!this.EnsureSlideImageValid())
            {
                return;
            }

            this.sliding = true;
            this.swipeDirection = slideDirection;

            this.slide = 0;

            this.timer.Enabled = true;

            // Queued web requests stay suspended until the slide ends in the timer handler.
            brariZa.Network.mcQueuedWebRequest.Suspend();
        }

        private bool EnsureSlideImageValid()
        {
            if (this.clientImage == null)
            {
                return false;
            }

            // The snapshot is the current client size; the area outside the offscreen image is
            // filled with BackColor. A snapshot of a slide still running is replaced.
            if (this.sourceImage != null)
            {
                this.sourceImage.Dispose();
            }

            this.sourceImage = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics g = System.Drawing.Graphics.FromImage(this.sourceImage);
            g.Clear(this.BackColor);
            g.DrawImage(this.clientImage, 0, 0);
            g.Dispose();
            return true;
        }
    }
}
