#region

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace brariZa
{
    /// <summary>
    /// This is a mcButton class that extends the mcControl class. It provides a
    /// standard push button control.
    /// </summary>
    public class mcButton : mcControl
    {
        /// <summary>
        /// Static, so all buttons share the three background images; setting NormalImage,
        /// PushedImage or DisabledImage, or Alpha, on one button changes every button.
        /// </summary>
        private static mcAlphaImage normalImage, pushedImage, disabledImage;
        private mcAlphaImage overlayNormal, overlayDisabled, overlayPushed;
        /// <summary>
        /// Working references set during Draw and cleared at its end; they point at shared images,
        /// not owned ones.
        /// </summary>
        private mcAlphaImage image, image2;
        private uint alpha = 0;
        private bool pushed;
        /// <summary>
        /// Set on press and cleared on release, so the pushed image shows while held even for
        /// toggle buttons.
        /// </summary>
        private bool implicit_press = false;
        private bool toggleButton = false;
        private bool normalImageShow = true;
        /// <summary>
        /// The parent whose mouse events the button listens to.
        /// </summary>
        private Control wiredParent;

        /// <summary>
        /// Initializes a new instance of the <see cref="mcButton"/> class.
        /// </summary>
        public mcButton()
        {
            this.Size = new System.Drawing.Size(128, 28);
            this.ForeColor = System.Drawing.SystemColors.ControlText;

            this.ParentChanged += new EventHandler(this.mcButton_ParentChanged);
            this.EnabledChanged += new EventHandler(this.mcButton_EnabledChanged);

            // The resource images are loaded once, by the first button created, and reused after
            // that.
            if (normalImage == null)
            {
                normalImage = mcAlphaImage.CreateFromResource("brariZa.controls.mcButton.ButtonNormal.jpg");
            }

            if (pushedImage == null)
            {
                pushedImage = mcAlphaImage.CreateFromResource("brariZa.controls.mcButton.ButtonPushed.jpg");
            }

            if (disabledImage == null)
            {
                disabledImage = mcAlphaImage.CreateFromResource("brariZa.controls.mcButton.ButtonDisabled.jpg");
            }
        }

        /// <summary>
        /// Gets/Sets the flag indicating whether the normal image is drawn when the
        /// control is enabled and not pressed.
        /// </summary>
        public bool NormalImageShow
        {
            get
            {
                return this.normalImageShow;
            }

            set
            {
                this.normalImageShow = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image to use when the control is not pressed
        /// </summary>
        public mcAlphaImage NormalImage
        {
            get
            {
                return normalImage;
            }

            set
            {
                normalImage = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image to use when the control is pressed
        /// </summary>
        public mcAlphaImage PushedImage
        {
            get
            {
                return pushedImage;
            }

            set
            {
                pushedImage = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image to use when the control is disabled
        /// </summary>
        public mcAlphaImage DisabledImage
        {
            get
            {
                return disabledImage;
            }

            set
            {
                disabledImage = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image to use as an overlay when the control is not pressed
        /// </summary>
        public mcAlphaImage OverlayImageNormal
        {
            get
            {
                return this.overlayNormal;
            }

            set
            {
                this.overlayNormal = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image to use as an overlay when the control is disabled
        /// </summary>
        public mcAlphaImage OverlayImageDisabled
        {
            get
            {
                return this.overlayDisabled;
            }

            set
            {
                this.overlayDisabled = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image to use as an overlay when the control is pressed
        /// </summary>
        public mcAlphaImage OverlayImagePushed
        {
            get
            {
                return this.overlayPushed;
            }

            set
            {
                this.overlayPushed = value;
            }
        }

        /// <summary>
        /// Gets/Sets a flag indicting whether the control is pushed
        /// </summary>
        public bool Pushed
        {
            get
            {
                return this.pushed;
            }

            set
            {
                bool refresh = false;
                // Repaints only on a real change, so setting the same value costs nothing.
                if (this.pushed != value)
                {
                    refresh = true;
                }

                this.pushed = value;
                if (refresh)
                {
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets/Sets the alpha blending value for the control
        /// </summary>
        public uint Alpha
        {
            get
            {
                return alpha;
            }

            set
            {
                this.alpha = value;

                // Writes the alpha into the shared images, so it applies to every button.
                if (normalImage != null)
                {
                    normalImage.Alpha = this.alpha;
                }

                if (pushedImage != null)
                {
                    pushedImage.Alpha = this.alpha;
                }

                if (disabledImage != null)
                {
                    disabledImage.Alpha = this.alpha;
                }
            }
        }

        /// <summary>
        /// Switches the button from static to toggle button. In normal useage pressing
        /// the button causes the pressed state to be set until the button is released.
        /// When implicit press is enabled, clicking the button toggles the pressed 
        /// state.
        /// </summary>
        public bool IsToggleButton
        {
            get
            {
                return this.toggleButton;
            }
            set
            {
                this.toggleButton = value;
            }
        }

        /// <summary>
        /// Performs runtime cleanup of the mcButton object.
        /// </summary>
        /// <param name="disposing">
        /// A <see cref="System.Boolean"/> indicating whether to clean up the managed resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes caller-supplied overlays, so an overlay image must not be shared
                // between buttons.
                if (this.overlayDisabled != null)
                {
                    this.OverlayImageDisabled.Dispose();
                }

                if (this.overlayNormal != null)
                {
                    this.overlayNormal.Dispose();
                }

                if (this.overlayPushed != null)
                {
                    this.overlayPushed.Dispose();
                }

                // image and image2 are reset to null at the end of Draw, so these only fire if
                // disposal happens during a draw.
                if (this.image != null)
                {
                    this.image.Dispose();
                }

                if (this.image2 != null)
                {
                    this.image2.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void mcButton_ParentChanged(object sender, EventArgs e)
        {
            // Wire parent events; the handlers of an earlier parent are removed first.
            if (this.wiredParent != null)
            {
                this.wiredParent.MouseDown -= new System.Windows.Forms.MouseEventHandler(OnParentMouseDown);
                this.wiredParent.MouseUp -= new System.Windows.Forms.MouseEventHandler(OnParentMouseUp);
            }
            this.wiredParent = this.Parent;
            if (this.Parent != null)
            {
                // Presses are taken from the parent, whose mouse coordinates HitTest compares
                // against this button.
                this.Parent.MouseDown += new System.Windows.Forms.MouseEventHandler(OnParentMouseDown);
                this.Parent.MouseUp += new System.Windows.Forms.MouseEventHandler(OnParentMouseUp);
            }
        }

        private void mcButton_EnabledChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        private void OnParentMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!this.Visible || !this.Enabled || !HitTest(e.X, e.Y))
            {
                return;
            }

            if (!this.toggleButton)
            {
                this.pushed = true;
            }
            else
            {
                // A toggle button flips its state on each press; a normal button is held pushed
                // until release.
                this.pushed = !this.pushed ? true : false;
            }

            this.implicit_press = true;

            // Invalidate the parent area that this control covers.
            this.Refresh();
        }

        private void OnParentMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The release only counts if the button is still pushed and the pointer is still over
            // it; a toggle button turned off by this press is still pushed false, so its release
            // raises no Click. Such a press still ends: the pushed look goes.
            if (!this.Visible || !this.Enabled || !this.pushed || !HitTest(e.X, e.Y))
            {
                if (this.implicit_press)
                {
                    if (!this.toggleButton)
                    {
                        this.pushed = false;
                    }

                    this.implicit_press = false;
                    this.Refresh();
                }

                return;
            }

            if (!this.toggleButton)
            {
                this.pushed = false;
            }

            this.implicit_press = false;
            this.Refresh();
            // Click is raised with null event data.
            this.OnClick(null);
        }

        /// <summary>
        /// Handles the paint background event to disable default background
        /// drawing when true double buffered drawing is enabled.
        /// </summary>
        /// <param name="e">
        /// An <see cref="PaintEventArgs"/> object that contains the event data.
        /// </param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Renders the control and any overlay images
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Outside the designer painting is left to the container, which calls Draw with the
            // parent's Graphics.
            if (this.Site != null && this.Site.DesignMode && normalImage != null)
            {
                Draw(e.Graphics);
            }
        }

        /// <summary>
        /// Draw the button on the given graphics surface.
        /// </summary>
        /// <param name="gx">The graphics surface to draw on</param>
        public override void Draw(Graphics gx)
        {
            if (this.IsDisposing)
            {
                return;
            }

            Rectangle client;
            if (this.Site != null && this.Site.DesignMode && normalImage != null)
            {
                client = this.ClientRectangle;
            }
            else
            {
                // At run time the button is drawn on the parent's surface, so it uses Bounds in
                // parent coordinates; in the designer it draws on itself.
                client = this.Bounds;
            }

            // Priority is disabled, then pushed or held, then normal; with NormalImageShow false
            // an idle button draws no background.
            if (!this.Enabled)
            {
                this.image = disabledImage;
            }
            else if (this.pushed || this.implicit_press)
            {
                this.image = pushedImage;
            }
            else if (this.normalImageShow)
            {
                this.image = normalImage;
            }

            if (this.image != null)
            {
                this.image.Draw(gx, client);
            }

            // An overlay replaces the text; OverlayImageNormal must be set for the pushed or
            // disabled overlays to be used.
            if (this.overlayNormal != null)
            {
                if (!this.Enabled && this.overlayDisabled != null)
                {
                    this.image2 = this.overlayDisabled;
                }
                else if ((this.pushed || this.implicit_press) && this.overlayPushed != null)
                {
                    this.image2 = this.overlayPushed;
                }
                else
                {
                    this.image2 = this.overlayNormal;
                }

                this.image2.Draw(gx, GetScaledRectangle(this.image2, client));
            }
            else if (!string.IsNullOrEmpty(this.Text))
            {
                SizeF drawStringSize = gx.MeasureString(this.Text, this.Font);
                // Centers the text: a 128 by 28 button with 60 by 16 text draws it at 34, 6 from
                // the button corner.
                float xpos = client.X + (((client.Width / 2) - (drawStringSize.Width / 2)));
                float ypos = client.Y + (((client.Height / 2) - (drawStringSize.Height / 2)));

                Brush b;
                if (this.Enabled)
                {
                    b = new SolidBrush(this.ForeColor);
                }
                else
                {
                    var forecolor = this.ForeColor;
                    // A disabled button draws its text at half brightness, for example 200, 100,
                    // 50 becomes 100, 50, 25.
                    b = new SolidBrush(Color.FromArgb(forecolor.R / 2, this.ForeColor.G / 2, this.ForeColor.B / 2));
                }

                gx.DrawString(this.Text, this.Font, b, xpos, ypos);
                b.Dispose();
            }

            this.image = null;
            this.image2 = null;
        }

        /// <summary>
        /// Initializes the componnet.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Size = new System.Drawing.Size(128, 28);
            this.ResumeLayout(false);
        }
    }
}
