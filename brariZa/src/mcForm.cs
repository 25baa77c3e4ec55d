/*
 * A form that, outside design mode, fits itself to the foreground window's rectangle on each
 * resize when not on a mobile device, starts maximized on one, and hands painting and resize work
 * to an mcFormImpl helper. If TransparentBackground is set before load, OnLoad captures the screen
 * behind the client area, adjusts its brightness and stores it in the helper, readable through
 * Background. A hidden control docked at the bottom grows to the height covered by the soft input
 * panel whenever mcTools reports it shown, which shrinks the area left for other docked controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Permissions;
using brariZa.Misc;

namespace brariZa
{
    /// <summary>
    /// Provides an always-filling Form that fixes some windows mobile default behavior along with 
    /// transparent background capability for windows mobile.
    /// </summary>
    public class mcForm : Form
    {
        #region Members

        // to avoid stupid problems with designer and "this.X"
        Control invbtm = new Control();

        // private vars
        mcFormImpl impl;
        bool transparentBg = false;
        int transparentBgLightness = 0;
        IContainer components;
        #endregion

        #region Constructor
        public mcForm()
        {
            // The helper is created before InitializeComponent because setting ClientSize there
            // can raise OnResize, which calls impl.OnResize.
            impl = new mcFormImpl(this);

            InitializeComponent();

            // The handler is attached to a static event, so it is removed in mcForm_Disposed to
            // stop the event keeping this form reachable.
            mcTools.SIPVisibilityChanged += new mcTools.SIPHandler(invbtm_VisibilityChanged);
            this.Disposed += new EventHandler(mcForm_Disposed);
            if (mcTools.IsMobileDevice)
            {
                this.WindowState = FormWindowState.Maximized;
            }
        }

        void invbtm_VisibilityChanged(object sender, bool visible)
        {
            if (visible)
            {
                this.SuspendLayout();
                invbtm.Visible = true;
                // The spacer covers everything from the panel's top edge down; for example, a
                // client height of 294 and a panel top of 214 give a height of 80.
                invbtm.Height = this.ClientRectangle.Height - mcTools.GetSipRectangle().Top;
                this.ResumeLayout();
            }
            else
            {
                this.SuspendLayout();
                invbtm.Visible = false;
                this.ResumeLayout();
            }
        }

        void mcForm_Disposed(object sender, EventArgs e)
        {
            // A new delegate still removes the earlier one, since delegate equality compares
            // target and method.
            mcTools.SIPVisibilityChanged -= new mcTools.SIPHandler(invbtm_VisibilityChanged);
            invbtm.Dispose();
            impl = null;
        }
        #endregion

        #region Overrides
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The snapshot is taken once here, so the property must be set before the form loads.
            if (this.TransparentBackground)
            {
                if (this.Site == null || !this.Site.DesignMode)
                {
                    impl.bg = GDIWrapper.Snapshot(this.RectangleToScreen(this.ClientRectangle));
                    impl.bg = GDIWrapper.AdjustBrightness(impl.bg, TransparentBackgroundLightness);
                }
            }

            SuspendLayout();
            invbtm.Height = 1;
            // Height 1 is only the starting size; the SIP handler sets the real height when the
            // panel appears.
            invbtm.Dock = DockStyle.Bottom;
            invbtm.Visible = false;
            invbtm.BackColor = Color.Black;
            Controls.Add(invbtm);
            // Docking runs from the back of the z-order, so sending the spacer back makes it claim
            // the bottom edge before other docked controls.
            invbtm.SendToBack();
            ResumeLayout();
        }

        // new properties
        public Bitmap Background
        {
            get
            {
                return impl.bg;
            }
        }
        public bool TransparentBackground
        {
            get
            {
                return transparentBg;
            }
            set
            {
                transparentBg = value;
            }
        }
        public int TransparentBackgroundLightness
        {
            get
            {
                return transparentBgLightness;
            }
            set
            {
                transparentBgLightness = value;
            }
        }
        protected override void OnResize(EventArgs e)
        {
            if (this.Site == null || !this.Site.DesignMode)
            {
                if (!mcTools.IsMobileDevice)
                {
                    // Setting the bounds below can raise OnResize again; that stops once the form
                    // already matches the foreground window's rectangle.
                    IntPtr desktopHwnd = NativeMethods.GetForegroundWindow();
                    // use GetWindowRect to get the desired rectangle from the foreground window (desktop)
                    NativeMethods.RECT desktopRect = new NativeMethods.RECT();
                    NativeMethods.GetWindowRect(desktopHwnd, ref desktopRect);
                    // fit the form into the rectangle
                    this.Left = desktopRect.Left;
                    this.Top = desktopRect.Top;
                    this.Width = desktopRect.Right - desktopRect.Left;
                    this.Height = desktopRect.Bottom - desktopRect.Top;
                }
            }
            impl.OnResize(e);
            base.OnResize(e);
        }

        // let our new method do the painting stuff (= no flickering!) :)
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // don't paint, _impl.OnPaint deals with this
        }

        // let our _new method do the paint stuff ======> no flickering
        protected override void OnPaint(PaintEventArgs e)
        {
            // base.OnPaint is not called, so handlers attached to the Paint event do not run.
            impl.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // mcForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Name = "mcForm";
            this.Text = "mcForm";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
