using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace brariZa
{
    /// <summary>
    /// Provides base functionality for composite mcControl controls.
    /// </summary>
	public class mcControl : Control
	{
        #region Members

        bool disposing = false;

        bool _visible = true;
        
        #endregion

        #region Constructor

        public mcControl()
        {
            // The real window stays hidden. Visibility lives in _visible, and the parent draws the
            // control through InternalDraw.
            base.Visible = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the control is visible.
        /// </summary>
        /// <value></value>
        /// <returns>true if the control is visible; otherwise, false. The default is true.</returns>
        public new bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // Setting the same value returns early, so the parent is not invalidated for
                // nothing.
                if (_visible == value) return;

                _visible = value;

                // The parent paints this control, so the change shows only after the parent area
                // under Bounds is invalidated.
                Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the text of the control.
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                if (base.Text == value) return;

                base.Text = value;

                Refresh();
            }
        }

        /// <summary>
        /// Gets a value indicating that the control is disposing.
        /// </summary>
        public bool IsDisposing
        {
            get
            {
                return disposing;
            }
        }

        #endregion

        #region Methods

        #region Control Overrides
        /// <summary>
        /// Overrides base Dispose method of Control, to set the flag disposing.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The flag is set before base.Dispose runs, so code called during disposal already
            // sees IsDisposing as true. It is set on both the disposing and the finalizer path.
            this.disposing = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Refresh the control
        /// </summary>
        public override void Refresh()
        {
            // Bounds is in parent coordinates, so only that part of the parent is repainted.
            // Without a parent nothing is drawn.
            if (Parent != null)
                Parent.Invalidate(Bounds);
        }

        /// <summary>
        /// x and y are in parent coordinates. Left and top edges count as inside; right and bottom
        /// edges do not.
        /// </summary>
        public Boolean HitTest(int x, int y)
        {
            return Bounds.Contains(x, y);
        }
        #endregion

        #region Event Overrides
        /// <summary>
        /// Overrides OnResize to refresh the control and invalidate the parent.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            Refresh();

            // Refresh covers only the new bounds. Invalidating the whole parent also clears the
            // area the old bounds covered.
            if (Parent != null)
                Parent.Invalidate();
        }
        #endregion
        #endregion

        #region Featured Methods
        /// <summary>
        /// Paints the mcControl onto the device context.
        /// </summary>
        /// <param name="g">Device context to draw our control on.</param>
        internal void InternalDraw(Graphics g)
        {
            // _visible decides drawing, not base.Visible.
            if (_visible)
                Draw(g);
        }
        /// <summary>
        /// Paints the mcControl onto the device context.
        /// </summary>
        /// <param name="gx">Device context to draw our control on.</param>
        public virtual void Draw(Graphics gx)
        {
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Gets a scaled version of the image that is bounded by the thumbRect. The aspect ratio of the image will be maintained.
        /// </summary>
        /// <param name="img"></param>
        /// <param name="thumbRect"></param>
        /// <returns></returns>
        public static Rectangle GetScaledRectangle(mcAlphaImage img, Rectangle thumbRect)
        {
            if (img == null)
            {
                return Rectangle.Empty;
            }
            else
            {
                return GetScaledRectangle(new Rectangle(0, 0, img.Width, img.Height), thumbRect);
            }
        }

        /// <summary>
        /// Gets a scaled version of the image that is bounded by the thumbRect. The aspect ratio of the image will be maintained.
        /// </summary>
        /// <param name="img"></param>
        /// <param name="thumbRect"></param>
        /// <returns></returns>
        public static Rectangle GetScaledRectangle(Bitmap img, Rectangle thumbRect)
        {
            if (img == null)
            {
                return Rectangle.Empty;
            }
            else
            {
                return GetScaledRectangle(new Rectangle(0, 0, img.Width, img.Height), thumbRect);
            }
        }

        /// <summary>
        /// Gets a scaled version of the image rectangle that is bounded by the destinationRect. The aspect ratio of the image will be maintained.
        /// </summary>
        /// <param name="imageRect"></param>
        /// <param name="destinationRect"></param>
        /// <returns></returns>
        public static Rectangle GetScaledRectangle(Rectangle imageRect, Rectangle destinationRect)
        {
            //if destination or source image rectangle are empty, return empty rectangle.
            if (imageRect.IsEmpty || destinationRect.IsEmpty)
            {
                // Rectangle.IsEmpty is true only when X, Y, Width and Height are all zero.
                return Rectangle.Empty;
            }

            // An image strictly smaller in both sides is centered at its own size and never
            // enlarged. For example, 100x50 in (0,0,200,200) gives (50,75,100,50).
            if (imageRect.Width < destinationRect.Width && imageRect.Height < destinationRect.Height)
            {
                //image is smaller than thumb size
                return new Rectangle((destinationRect.X + (destinationRect.Width - imageRect.Width) / 2),
                    (destinationRect.Y + (destinationRect.Height - imageRect.Height) / 2), imageRect.Width,
                    imageRect.Height);
            }

            //get the ratio of the original image
            int width = imageRect.Width;
            int height = imageRect.Height;
            float ratio = 0;
            float ratioWidth = 0;
            float ratioHeight = 0;

            // Determine image scale factor
            ratioWidth = (float)destinationRect.Width / (float)width;
            ratioHeight = (float)destinationRect.Height / (float)height;

            // The smaller ratio makes both sides fit. For example, 400x200 into 100x100 gives
            // ratios 0.25 and 0.5, so 0.25 is used and the result is 100x50.
            if (ratioHeight < ratioWidth)
            {
                ratio = ratioHeight;
            }
            else
            {
                ratio = ratioWidth;
            }

            // Calculate width and height with new desired size
            int nWidth = (int)(width * ratio);
            int nHeight = (int)(height * ratio);
            if (nWidth == 0)
            {
                nWidth = 1;
            }
            if (nHeight == 0)
            {
                nHeight = 1;
            }

            //get the rectangle
            Rectangle scaledRectangle = new Rectangle(destinationRect.X, destinationRect.Y, nWidth, nHeight);

            //center the rectangle in our bounds thimb rectangle
            if (scaledRectangle.Height < destinationRect.Height)
            {
                scaledRectangle.Y += Convert.ToInt32((destinationRect.Height - scaledRectangle.Height) / 2.0F);
            }
            if (scaledRectangle.Width < destinationRect.Width)
            {
                scaledRectangle.X += Convert.ToInt32((destinationRect.Width - scaledRectangle.Width) / 2.0F);
            }
            return scaledRectangle;
        }
        #endregion

        #region ImageHelper Methods

        /// <summary>
        /// img must not be null. The original instance is returned when no shrinking is needed;
        /// otherwise a new bitmap is returned and img is left undisposed.
        /// </summary>
        public static Bitmap ScaleDownImage(Bitmap img, Size size)
        {
            Rectangle thumb = GetScaledRectangle(img, new Rectangle(0, 0, size.Width, size.Height));
            if (thumb.Width < img.Width || thumb.Height < img.Height)
            {
                //create a new altered bitmap
                using (Bitmap tempBmp = new Bitmap(thumb.Width, thumb.Height))
                using (Graphics g = Graphics.FromImage(tempBmp))
                {
                    // The thumb offset is ignored. The whole source is drawn at the origin of the
                    // new bitmap.
                    g.DrawImage(img, new Rectangle(0, 0, thumb.Width, thumb.Height),
                        new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
                    // The clone is taken inside the using block because tempBmp is disposed when
                    // the block ends.
                    img = (Bitmap)tempBmp.Clone();
                }
            }
            return img;
        }

        #endregion
    }
}
