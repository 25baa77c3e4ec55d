/*
 * Renders one row of a list for an mcMenuItem model, caching the result. A row has a left image,
 * the label with its value, a right-side check or on/off indicator and a sub-item arrow. Finished
 * renders are kept in a table keyed by the pushed, checked and enabled states. Setters that change
 * anything else clear that table, as does OnResize. Clicks update the model directly: they toggle
 * Checked, cycle a TextList value or reveal an inline TextBox for Text and Password items. A click
 * then raises PopupSubItems for rows with sub-items, or Click for leaf rows. The indicator bitmaps
 * are static, loaded once and shared by all instances.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace brariZa.SmoothListBox
{
    public class mcMenuItemControl : mcListPanelControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Every constructor loads the shared bitmaps before any paint can need them.
        /// </summary>
        public mcMenuItemControl()
        {
            this.InitializeComponent();
            this.DoBitmaps();
        }

        public mcMenuItemControl(string text)
        {
            this.InitializeComponent();
            this.DoBitmaps();
            this.Text = text;
        }

        public mcMenuItemControl(brariZa.Misc.mcMenuItem item)
        {
            this.InitializeComponent();
            this.DoBitmaps();
            // Goes through the Item setter, which also rebuilds the inline TextBox for Text and
            // Password items.
            this.Item = item;
        }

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
            }
            base.Dispose(disposing);
        }

        #region COMPONENT DESIGNER
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // mcMenuItemControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "mcMenuItemControl";
            this.Size = new System.Drawing.Size(240, 30);
            this.ResumeLayout(false);

        }
        #endregion

        StringFormat format = new StringFormat();

        /// <summary>
        /// Used instead of font when mcTools.ContainsAssianCharacters reports the label matches.
        /// </summary>
        private Font monoFont = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10, FontStyle.Regular);

        /// <summary>
        /// Raised after a click on a row whose item has sub-items, if any handler is attached.
        /// </summary>
        public event EventHandler PopupSubItems;

        /// <summary>
        /// Declared on this class, so it is separate from Control.Click, which base.OnClick still
        /// raises. OnClick fires this one only for rows with no sub-items that are not Text or
        /// Password.
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// True only between mouse down and mouse up; it selects the pushed background and forms
        /// part of the cache key.
        /// </summary>
        private bool pushed = false;

        /// <summary>
        /// Maps a state key to a finished Bitmap for that state. Only DisposeCache removes entries.
        /// </summary>
        private Hashtable cachedElements = new Hashtable();

        /// <summary>
        /// Static, so one copy serves every row; DisposeCache never touches these.
        /// </summary>
        private static Bitmap bitmapChecked;
        private static Bitmap bitmapCheckedDisabled;
        private static Bitmap bitmapUnChecked;
        private static Bitmap bitmapUnCheckedDisabled;
        private static Bitmap bitmapOnChecked;
        private static Bitmap bitmapOnCheckedDisabled;
        private static Bitmap bitmapOnUnChecked;
        private static Bitmap bitmapOnUnCheckedDisabled;
        private static Bitmap bitmapPressed;
        private Bitmap thisBitmap;
        private Bitmap back;
        /// <summary>
        /// The working surface each uncached state is drawn into; it is reused across states, which
        /// is why a clone rather than this bitmap is stored.
        /// </summary>
        private Bitmap cache;

        /// <summary>
        /// Each null check makes loading happen once per process; later constructors find the
        /// fields set and load nothing.
        /// </summary>
        private void DoBitmaps()
        {
            if (bitmapChecked == null)
                bitmapChecked = mcTools.LoadFromResource("list.check.gif");
            if (bitmapCheckedDisabled == null)
                bitmapCheckedDisabled = mcTools.LoadFromResource("list.check.g.gif");
            if (bitmapUnChecked == null)
                bitmapUnChecked = mcTools.LoadFromResource("list.uncheck.gif");
            if (bitmapUnCheckedDisabled == null)
                bitmapUnCheckedDisabled = mcTools.LoadFromResource("list.uncheck.g.gif");
            if (bitmapOnChecked == null)
                bitmapOnChecked = mcTools.LoadFromResource("list.on.gif");
            if (bitmapOnCheckedDisabled == null)
                bitmapOnCheckedDisabled = mcTools.LoadFromResource("list.on.g.gif");
            if (bitmapOnUnChecked == null)
                bitmapOnUnChecked = mcTools.LoadFromResource("list.off.gif");
            if (bitmapOnUnCheckedDisabled == null)
                bitmapOnUnCheckedDisabled = mcTools.LoadFromResource("list.off.g.gif");
            if (bitmapPressed == null)
                bitmapPressed = mcTools.LoadFromResource("list.arrow.gif");
        }

        Size prevSize = Size.Empty;
        /// <summary>
        /// The cache is cleared and base.OnResize runs only when the size really changed and the
        /// height is above 1. prevSize is updated either way, so a later 240x1 to 240x30 resize
        /// still clears.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (prevSize != this.Size && this.Height > 1)
            {
                this.DisposeCache();
                base.OnResize(e);
            }
            prevSize = this.Size;
        }

        /// <summary>
        /// Disposes every stored render and empties the table so the next paint re-renders. The
        /// working bitmap is reallocated at the current size on that paint.
        /// </summary>
        private void DisposeCache()
        {
            // clear cache
            foreach (object o in this.cachedElements.Values)
            {
                if (o is Bitmap)
                    ((Bitmap)o).Dispose();
            }

            this.cachedElements.Clear();

            this.cache = null;

            // A full collection runs on every property change that reaches here.
            GC.Collect();
        }

        /// <summary>
        /// Colours are held in these fields rather than in the base Control, and only these are
        /// used for drawing.
        /// </summary>
        private Color backColor = Color.White;
        private Color foreColor = Color.Black;
        private Brush foreColorBrush = new SolidBrush(Color.Black);
        public override Color BackColor
        {
            get
            {
                return this.backColor;
            }
            set
            {
                this.backColor = value;
                this.DisposeCache();
            }
        }
        public override Color ForeColor
        {
            get
            {
                return this.foreColor;
            }
            set
            {
                this.foreColor = value;
                this.foreColorBrush = new SolidBrush(value);
                this.DisposeCache();
            }
        }

        private Color backColorPushed = Color.LightGray;

        public Color BackColorPushed
        {
            get
            {
                return this.backColorPushed;
            }
            set
            {
                this.backColorPushed = value;
                this.DisposeCache();
            }
        }

        /// <summary>
        /// A default model lets Text, Checked and MenuItemType be set before any Item is assigned.
        /// </summary>
        private brariZa.Misc.mcMenuItem item = new brariZa.Misc.mcMenuItem();

        public brariZa.Misc.mcMenuItem Item
        {
            get
            {
                return this.item;
            }
            set
            {
                this.item = value;
                // Going through the MenuItemType property creates the TextBox for Text and
                // Password and clears the cache.
                this.MenuItemType = value.MenuItemType;

                if (this.txtBox != null)
                    this.txtBox.Text = value.Value;
            }
        }
        /// <summary>
        /// Has no new modifier but hides Control.Text; it reads and writes the model's label.
        /// </summary>
        public string Text
        {
            get
            {
                return this.item.Text;
            }
            set
            {
                this.item.Text = value;
                this.DisposeCache();
            }
        }

        public bool Checked
        {
            get
            {
                return this.item.Checked;
            }
            set
            {
                this.item.Checked = value;
                this.DisposeCache();
            }
        }

        /// <summary>
        /// The model owns the type, and this control reacts to a change in it.
        /// </summary>
        public brariZa.Misc.mcMenuItemType MenuItemType
        {
            get
            {
                return this.item.MenuItemType;
            }
            set
            {
                this.item.MenuItemType = value;

                // deal with it, if its a textbox..

                if (value == brariZa.Misc.mcMenuItemType.Text || value == brariZa.Misc.mcMenuItemType.Password)
                {

                    // add a textbox for handling text input
                    this.txtBox = new TextBox();
                    // The box fills the row minus a 2 px margin and is anchored on all sides, so
                    // it follows resizes. It stays hidden until a click.
                    this.Controls.Add(this.txtBox);
                    this.txtBox.Top = 2;
                    this.txtBox.Left = 2;
                    this.txtBox.Width = this.ClientRectangle.Width - 4;
                    this.txtBox.Height = this.ClientRectangle.Height - 4;
                    this.txtBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                    this.txtBox.BorderStyle = BorderStyle.FixedSingle;
                    this.txtBox.WordWrap = true;
                    this.txtBox.Visible = false;
                    if (value == brariZa.Misc.mcMenuItemType.Password)
                        this.txtBox.PasswordChar = '*';

                    this.txtBox.TextChanged += new EventHandler(this.txtBox_TextChanged);
                    this.txtBox.KeyDown += new KeyEventHandler(this.txtBox_KeyDown);
                    this.txtBox.LostFocus += new EventHandler(this.txtBox_LostFocus);
                    // The handlers are attached first, so this assignment already runs
                    // txtBox_TextChanged, which writes the same value back and clears the cache.
                    this.txtBox.Text = this.Item.Value;

                    mcTools.ShowSIP(false);
                }

                this.DisposeCache();
            }
        }

        /// <summary>
        /// Nothing needs saving here, because each keystroke already reached Item.Value through
        /// TextChanged.
        /// </summary>
        private void txtBox_LostFocus(object sender, EventArgs e)
        {
            this.txtBox.Visible = false;
            mcTools.ShowSIP(false);
        }

        /// <summary>
        /// Only Enter closes the box; any other key is left to the TextBox.
        /// </summary>
        private void txtBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                this.txtBox.Visible = false;
                mcTools.ShowSIP(false);
            }
        }

        /// <summary>
        /// Keeps the model in step on every keystroke and clears the cache, so the row shows the
        /// new value once the box is hidden.
        /// </summary>
        private void txtBox_TextChanged(object sender, EventArgs e)
        {
            this.Item.Value = ((TextBox)sender).Text;
            this.DisposeCache();
        }


        private Font font = new Font(System.Drawing.FontFamily.GenericSansSerif, 10, FontStyle.Regular);

        /// <summary>
        /// Sets the font of the given text.
        /// </summary>
        public Font Font
        {
            get
            {
                return this.font;
            }
            set
            {
                this.font = value;
                this.DisposeCache();
            }
        }

        private Bitmap image;
        public Bitmap Image
        {
            get
            {
                return this.image;
            }
            set
            {
                this.image = value;
                this.DisposeCache();
            }
        }
        /// <summary>
        /// Stays null unless the type was set to Text or Password.
        /// </summary>
        TextBox txtBox;
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // For example "FalseTrueTrue" means not pushed, checked, enabled. Text, value, font
            // and colours are not in the key, so their setters must clear the cache instead.
            string key = string.Format("{0}{1}{2}", this.pushed.ToString(), this.Item.Checked.ToString(), this.Enabled.ToString());

            // A hit copies the stored render and skips all drawing.
            if (this.cachedElements.ContainsKey(key))
            {
                e.Graphics.DrawImage((Bitmap)this.cachedElements[key], 0, 0);
                return;
            }

            if (this.cache == null)
            {
                this.cache = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
            }

            Graphics g = Graphics.FromImage(this.cache);

            if (!this.pushed)
                g.Clear(this.backColor);
            else
                g.Clear(this.backColorPushed);

            // r1 becomes the text area. On a 240x30 row with no image: width 240-4-8 = 228, X 8.
            // With a 16x16 image: width 240-4-24 = 212, X 24, and the image sits at 2,7.
            Rectangle r1 = this.ClientRectangle;

            r1.Width -= 4;

            if (this.image != null)
            {
                // display on the left side
                r1.Width -= image.Width + 8;
                r1.X += image.Width + 8;
                g.DrawImage(this.image, 2, r1.Height / 2 - this.image.Height / 2);
            }
            else
            {
                r1.Width -= 8;
                r1.X += 8;
            }

            // CheckedUnchecked shows the same bitmap pushed or not; OnOff switches to
            // bitmapPressed while pushed. A disabled row uses the grayed variant in both cases.
            if (this.item.MenuItemType != brariZa.Misc.mcMenuItemType.None)
            {
                if (this.item.Checked)
                {
                    if (this.item.MenuItemType == brariZa.Misc.mcMenuItemType.CheckedUnchecked)
                    {
                        if (this.Enabled && !pushed)
                            this.thisBitmap = bitmapChecked;
                        else if (this.Enabled && pushed)
                            this.thisBitmap = bitmapChecked;
                        else
                            this.thisBitmap = bitmapCheckedDisabled;
                    }
                    else if (this.item.MenuItemType == brariZa.Misc.mcMenuItemType.OnOff)
                    {
                        if (this.Enabled && !pushed)
                            this.thisBitmap = bitmapOnChecked;
                        else if (this.Enabled && pushed)
                            this.thisBitmap = bitmapPressed;
                        else
                            this.thisBitmap = bitmapOnCheckedDisabled;
                    }
                }
                else
                {
                    if (this.item.MenuItemType == brariZa.Misc.mcMenuItemType.CheckedUnchecked)
                    {
                        if (this.Enabled && !pushed)
                            this.thisBitmap = bitmapUnChecked;
                        else if (this.Enabled && pushed)
                            this.thisBitmap = bitmapUnChecked;
                        else
                            this.thisBitmap = bitmapUnCheckedDisabled;
                    }
                    else if (this.item.MenuItemType == brariZa.Misc.mcMenuItemType.OnOff)
                    {
                        if (this.Enabled && !pushed)
                            this.thisBitmap = bitmapOnUnChecked;
                        else if (this.Enabled && pushed)
                            this.thisBitmap = bitmapPressed;
                        else
                            this.thisBitmap = bitmapOnUnCheckedDisabled;
                    }
                }

                if (this.thisBitmap != null)
                {
                    // The indicator is sized against the client area inset by 3 px, then placed 3
                    // px from the right edge. r1 then loses that width plus 6 so the label stops
                    // short of it.
                    Rectangle rct = mcControl.GetScaledRectangle(this.thisBitmap, new Rectangle(3, 3, this.ClientRectangle.Width - 6, this.ClientRectangle.Height - 6));
                    g.DrawImage(this.thisBitmap, new Rectangle(this.ClientRectangle.Right - rct.Width - 3, 3, rct.Width, rct.Height), new Rectangle(0, 0, this.thisBitmap.Width, this.thisBitmap.Height), GraphicsUnit.Pixel);
                    r1.Width -= rct.Width + 6;
                }
            }

            // this font selection now checks if we got any msgotch fonts
            // in the text field, and determines what font to draw it with
            Font font = null;
            if (!mcTools.ContainsAssianCharacters(this.Text))
                font = this.font;
            else
                font = this.monoFont;


            string strtxt = this.Item.Text;

            // The label is followed by four spaces and the value. Password masks each character,
            // so label "PIN" with value "1234" draws "PIN    ****".
            if (this.MenuItemType == brariZa.Misc.mcMenuItemType.Password || this.MenuItemType == brariZa.Misc.mcMenuItemType.Text)
                strtxt = String.Format("{0}    {1}", this.Item.Text, this.MenuItemType == brariZa.Misc.mcMenuItemType.Text ? this.Item.Value : new string('*', this.Item.Value.Length));

            if (this.MenuItemType == brariZa.Misc.mcMenuItemType.TextList)
                strtxt = String.Format("{0}    {1}", this.Item.Text, this.Item.Value);

            SizeF sz = g.MeasureString(strtxt, font);

            // Centres one measured line vertically: a 30 px row with a 16 px line gives Y = 15 - 8
            // = 7.
            Rectangle r2 = r1;
            r2.Height = (int)sz.Height;
            r2.Y = r1.Height / 2 - r2.Height / 2;

            StringFormat stringFormat = new StringFormat();
            // A label longer than r2 runs past it instead of wrapping or being cut off.
            stringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
            g.DrawString(strtxt, font, this.foreColorBrush, r2, stringFormat);
            stringFormat.Dispose();

            if (this.item.SubItems.Count > 0)
            {
                Rectangle rect = this.ClientRectangle;
                int Y = rect.Height / 2;

                // The two strokes form a small ">" measured from x 0 rather than r1.X. With
                // r1.Width 228 they run from x 220 to 223, meeting at the row's mid-height.
                g.DrawLine(Pens.LightGray, r1.Width - 8, Y - 3, r1.Width - 5, Y);
                g.DrawLine(Pens.LightGray, r1.Width - 8, Y + 3, r1.Width - 5, Y);
            }

            // A one-pixel gray rule along the bottom separates consecutive rows.
            g.DrawLine(Pens.Gray, 0, this.ClientRectangle.Height - 1, this.ClientRectangle.Width, this.ClientRectangle.Height - 1);
            g.Dispose();

            e.Graphics.DrawImage(this.cache, 0, 0);

            // A clone is stored because the working bitmap is redrawn for other states; storing it
            // directly would make every key share one image. The key cannot already exist here,
            // since a hit returned early.
            this.cachedElements.Add(key, this.cache.Clone());

        }

        /// <summary>
        /// Refresh repaints at once, so the pushed look appears during the press rather than at the
        /// next idle paint.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.pushed = true;
            this.Focus();
            this.Refresh();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.pushed = false;
            this.Refresh();
            base.OnMouseUp(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // let the parent decide what we want to do with our click, if its dragging - skip eet
            if (
                this.Parent != null &&
                this.Parent.Parent != null &&
                this.Parent.Parent is brariZa.mcListPanel &&
                (this.Parent.Parent as brariZa.mcListPanel).IsDragging)
                return;

            // Reveals the edit box over the row and focuses it with all text selected.
            if (this.MenuItemType == brariZa.Misc.mcMenuItemType.Text || this.MenuItemType == brariZa.Misc.mcMenuItemType.Password)
            {
                this.txtBox.Visible = true;
                mcTools.ShowSIP(true);
                this.txtBox.Focus();
                this.txtBox.SelectAll();
            }

            // Any type whose underlying value is non-zero flips Checked, writing the model
            // directly. The cache is not cleared here, but Checked is part of the key, so a
            // different entry is used.
            if ((int)this.item.MenuItemType != 0)
                this.item.Checked = (this.item.Checked == true ? false : true);

            if (this.MenuItemType == brariZa.Misc.mcMenuItemType.TextList)
            {
                // Advances to the next string and wraps: with list A, B, C and value C, index 2
                // becomes 3, which wraps to 0, giving A. A value not in the list gives IndexOf -1,
                // which moves to the first entry.
                int val = this.Item.StringList.IndexOf(this.Item.Value);

                if (++val >= this.Item.StringList.Count)
                    val = 0;
                this.Item.Value = this.Item.StringList[val];
                this.DisposeCache();
            }

            // Repaints before either event is raised, so handlers run with the row already showing
            // its new state.
            this.Refresh();

            if (this.item.SubItems.Count > 0 && this.PopupSubItems != null)
                this.PopupSubItems(this, EventArgs.Empty);

            // Because && binds tighter than ||, Click is raised when SubItems is null, or when it
            // is empty, a handler exists and the type is neither Text nor Password.
            if (this.item.SubItems == null || this.item.SubItems.Count == 0 && this.Click != null && this.MenuItemType != brariZa.Misc.mcMenuItemType.Text && this.MenuItemType != brariZa.Misc.mcMenuItemType.Password)
                this.Click(this, EventArgs.Empty);

            // Still raises Control.Click for every click that was not a drag, including those that
            // popped up sub-items.
            base.OnClick(e);
        }
    }
}
