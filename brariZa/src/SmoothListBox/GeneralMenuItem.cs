/*
 * Draws a menu row into an off-screen bitmap and copies that bitmap to the screen on each paint.
 * The row is a gradient background split into two mirrored halves, with an optional image and the
 * text drawn on top. Every property that changes the look drops the cached bitmap and invalidates,
 * so the next OnPaint rebuilds it once and reuses it until the next change. OnMouseDown records
 * where the parent panel sits, and OnMouseUp selects only when the hosting mcListPanel allows it
 * and nothing has scrolled. SelectedChanged lets the list push a selection state in.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace brariZa.SmoothListBox
{
    /// <summary>
    /// This class represents a menu item in a Menu
    /// </summary>
    public class GeneralMenuItem : System.Windows.Forms.UserControl, brariZa.SmoothListBox.IExtendedListItem
    {
        /// <summary>
        /// Cache bitmap, to avoid recalculation; the one it replaces is disposed
        /// </summary>
        private Bitmap cacheBitmap;
        /// <summary>
        /// Assigning null is how every appearance change forces a rebuild: the setter disposes the
        /// old bitmap, and OnPaint sees null and draws a fresh one.
        /// </summary>
        private Bitmap cache
        {
            get { return cacheBitmap; }
            set { if (cacheBitmap != null) cacheBitmap.Dispose(); cacheBitmap = value; }
        }

        /// <summary>
        /// Image displayed on the left hand of the item
        /// </summary>
        private mcAlphaImage itemImage;

        /// <summary>
        /// Indicates wether the item is pressed or not
        /// </summary>
        private bool pushed = false;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Normal and pushed gradient pairs; OnDrawBackground uses whichever pair matches the
        /// pushed flag.
        /// </summary>
        private Color color1 = Color.FromArgb(240, 240, 240);
        private Color color2 = Color.FromArgb(220, 220, 220);
        private Color pushedColor1 = Color.FromArgb(140, 140, 140);
        private Color pushedColor2 = Color.FromArgb(160, 160, 160);
        /// <summary>
        /// Picks the axis along which the background is split in half as well as the gradient
        /// direction.
        /// </summary>
        private GDIWrapper.FillDirection fillDirection = GDIWrapper.FillDirection.TopToBottom;
        /// <summary>
        /// Replaced only through the ForeColor property below, which is the brush OnDrawForeground
        /// uses for the text.
        /// </summary>
        private Brush foreColorBrush = new SolidBrush(System.Drawing.SystemColors.WindowText);
        /// <summary>
        /// Parent position captured on mouse down; OnMouseUp compares against it to tell a tap from
        /// a scroll.
        /// </summary>
        private Point parentLocation = Point.Empty;

        /// <summary>
        /// Skips InitializeComponent, so the font, size and back colour stay at the UserControl
        /// defaults.
        /// </summary>
        public GeneralMenuItem()
        {
        }

        public GeneralMenuItem(string Text, object Tag)
        {
            this.InitializeComponent();
            this.Text = Text;
            this.Tag = Tag;
        }

        public mcAlphaImage Image
        {
            get
            {
                return itemImage;
            }
            set
            {
                itemImage = value;
                this.cache = null;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Drops the cache before the base repaint, so Refresh always redraws from the current
        /// properties rather than the stored bitmap.
        /// </summary>
        public override void Refresh()
        {
            this.cache = null;
            base.Refresh();
        }

        /// <summary>
        /// Writes the field directly rather than going through OnSelectionChanged, so an override
        /// of that hook does not see changes made here.
        /// </summary>
        public bool Pushed
        {
            get
            {
                return pushed;
            }
            set
            {
                this.pushed = value;
                this.cache = null;
                this.Invalidate();
            }
        }

        public Color Color1
        {
            get
            {
                return this.color1;
            }
            set
            {
                this.color1 = value;
                this.cache = null;
                this.Invalidate();
            }
        }

        public Color Color2
        {
            get
            {
                return this.color2;
            }
            set
            {
                this.color2 = value;
                this.cache = null;
                this.Invalidate();
            }
        }

        public Color PushedColor1
        {
            get
            {
                return this.pushedColor1;
            }
            set
            {
                this.pushedColor1 = value;
                this.cache = null;
                this.Invalidate();
            }
        }

        public Color PushedColor2
        {
            get
            {
                return this.pushedColor2;
            }
            set
            {
                this.pushedColor2 = value;
                this.cache = null;
                this.Invalidate();
            }
        }

        public GDIWrapper.FillDirection GradientDirection
        {
            get
            {
                return this.fillDirection;
            }
            set
            {
                this.fillDirection = value;
                this.cache = null;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Declared with new, so only calls made through this type rebuild the brush and clear the
        /// cache; setting ForeColor through a Control reference leaves the old brush in use.
        /// </summary>
        public new Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                this.foreColorBrush = new SolidBrush(base.ForeColor);
                this.cache = null;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Also declared with new: a Text change made through a Control reference does not clear
        /// the cache, so the old text stays on screen until something else does.
        /// </summary>
        public new string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                this.cache = null;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Left empty because the cached bitmap covers the whole client area, so the control is not
        /// erased before the bitmap is drawn over it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The cache is built at the current client size, and Bitmap needs a positive width and
            // height for that.
            if (this.cache == null)
            {
                // Forces a full collection before each new bitmap allocation, so every cache
                // rebuild pays that cost.
                GC.Collect();
                this.cache = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
                Graphics g = Graphics.FromImage(this.cache);
                // The background goes first so the image and the text land on top of the gradient.
                this.OnDrawBackground(g);
                this.OnDrawForeground(g);
                g.Dispose();
            }
            e.Graphics.DrawImage(this.cache, 0, 0);
        }

        /// <summary>
        /// With a 24 px wide image on a 150x30 row, the text box becomes X 24, width 126, and after
        /// the 3 px inset it is X 27, Y 3, 120x24. The text is left-aligned and vertically centred
        /// in that box.
        /// </summary>
        public virtual void OnDrawForeground(Graphics g)
        {
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Near;
            sf.LineAlignment = StringAlignment.Center;
            Rectangle textRect = this.ClientRectangle;

            if (this.itemImage != null)
            {
                textRect.X += this.itemImage.Width;
                textRect.Width -= this.itemImage.Width;
                // The image is drawn into a fixed 20x20 box at the top-left corner, while the text
                // offset uses the image's own width.
                this.itemImage.Draw(g, new Rectangle(0, 0, 20, 20));
            }
            textRect.Inflate(-3, -3);
            g.DrawString(base.Text, this.Font, this.foreColorBrush, textRect, sf);
        }

        public virtual void OnDrawBackground(Graphics g)
        {
            // On a 150x30 TopToBottom row this gives r1 = 0,0,150,15 and r2 = 0,15,150,15.
            // LeftToRight halves the width instead.
            Rectangle r1 = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Width, this.ClientRectangle.Height);
            Rectangle r2 = this.ClientRectangle;
            if (fillDirection == GDIWrapper.FillDirection.TopToBottom)
            {
                r2.Y = r1.Height = r2.Height = (int)r2.Height / 2;
            }
            else
            {
                r2.X = r1.Width = r2.Width = (int)r2.Width / 2;
            }
            // The two halves pass the colours in opposite order, which mirrors the gradient about
            // the split line.
            if (!this.pushed)
            {
                // draw first half up
                GDIWrapper.GradientFill(g, r1, this.Color2, this.Color1, this.GradientDirection);

                // draw second half
                GDIWrapper.GradientFill(g, r2, this.Color1, this.Color2, this.GradientDirection);
            }
            else
            {
                // draw first half up
                GDIWrapper.GradientFill(g, r1, this.PushedColor2, this.PushedColor1, this.GradientDirection);

                // draw second half
                GDIWrapper.GradientFill(g, r2, this.PushedColor1, this.PushedColor2, this.GradientDirection);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A release selects the item only when the grandparent is an mcListPanel that allows
            // selection, the user is not sliding, and the parent panel has not moved since
            // OnMouseDown. A tap that turned into a scroll therefore never selects. The else below
            // pairs with the inner UnselectEnabled check: without unselect, a tap always selects.
            if (this.Parent.Parent is mcListPanel && (this.Parent.Parent as mcListPanel).SelectEnabled && !(this.Parent.Parent as mcListPanel).UserIsSliding && this.Parent.Location == parentLocation)
                if ((this.Parent.Parent as mcListPanel).UnselectEnabled)
                    OnSelectionChanged(this.pushed == true ? false : true);
                else
                    OnSelectionChanged(true);
            // Repaints even when the tap was rejected as a scroll.
            this.Invalidate();
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Guarded against a missing parent here, unlike OnMouseUp, which reads Parent.Parent
        /// directly.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.Parent != null)
                parentLocation = this.Parent.Location;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The cache is dropped after the base handler, so the next paint allocates a bitmap at the
        /// new client size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // remove cache
            this.cache = null;
        }

        /// <summary>
        /// Selection and the pressed look share one flag, so a selected item is drawn with the
        /// pushed colours.
        /// </summary>
        protected virtual void OnSelectionChanged(bool selected)
        {
            this.pushed = selected;
            this.cache = null;
            this.Invalidate();
        }

        #region IExtendedListItem Members

        /// <summary>
        /// Called by the list to impose a state; it is ignored when the state is already current or
        /// while the user is sliding, so a scroll does not flicker items.
        /// </summary>
        public void SelectedChanged(bool isSelected)
        {
            if (isSelected != this.pushed && !(this.Parent.Parent as mcListPanel).UserIsSliding)
                this.OnSelectionChanged(isSelected);
        }

        public void PositionChanged(int index)
        {
        }

        #endregion
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // Through the cache setter, this disposes the last rendered bitmap.
                this.cache = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Bold Arial 11 is the font OnDrawForeground uses. The white BackColor is never painted,
        /// because OnPaintBackground is empty and the gradient covers the row.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GeneralMenuItemPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Bold);
            this.Name = "GeneralMenuItemPanel";
            this.Size = new System.Drawing.Size(150, 30);
            this.ResumeLayout(false);

        }
    }
}
