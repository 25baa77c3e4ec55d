/*
 * A list item that registers with the mcListPanel two levels up, sizes its height to its text,
 * paints through an off-screen bitmap and raises LongClick for a held press. Mouse down records
 * the time and starts a 100 ms poll. A tick after more than one second raises LongClick unless the
 * panel is dragging, and mouse up stops the poll. OnClick then drops the click that ends a long
 * press.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using brariZa.Network;

namespace brariZa {
	public class mcListPanelControl : UserControl {
		private Control parentControl;
		private Timer tTimer = new Timer();
		private long lastEvent = 0;
		private bool longClicked = false;
		private System.ComponentModel.IContainer components;
		
		public mcListPanelControl() : base() {
			InitializeComponent();
			
			tTimer.Enabled = false;
			tTimer.Interval = 100;
			tTimer.Tick += new EventHandler(tTimer_Tick);
		}

		public event EventHandler LongClick;

		protected override void OnParentChanged(EventArgs e)	{
			base.OnParentChanged(e);
			// Items sit in the panel's inner container, so the panel is Parent.Parent. It is
			// remembered because after removal Parent is null and ControlRemoved must still reach
			// it. ControlAdded unsubscribes before it subscribes, so an item also registered
			// through AddItem gets no second handler.
			if (this.Parent != null && this.Parent.Parent != null) {
				if (this.Parent.Parent is mcListPanel) {
					((mcListPanel)Parent.Parent).ControlAdded(this);
					parentControl = Parent.Parent;
				}
			}
			else {
				if (parentControl != null && parentControl is mcListPanel) {
					((mcListPanel)parentControl).ControlRemoved(this);
				}
			}
		}

		private string _text;
		/// <summary>
		/// Hides Control.Text, so OnPaint draws this value. Setting it sets Height to the measured
		/// text height and leaves Width unchanged.
		/// </summary>
		public new string Text {
			get { return _text; }
			set {
				_text = value;
				using (Graphics g = this.CreateGraphics()) {
					Size size = g.MeasureString(_text,this.Font).ToSize();
					this.Height = size.Height;
				}
			}
		}
		
		/// <summary>
		/// Describes the current viewing type of the parent list panel
		/// </summary>
		public mcListPanel.ViewType ViewingType {
			get {
				if (this.Parent != null && this.Parent.Parent != null && this.Parent.Parent is mcListPanel) {
					return ((mcListPanel)this.Parent.Parent).ViewingType;
				}
				return mcListPanel.ViewType.List;
			}
		}
		
		protected override void OnPaintBackground(PaintEventArgs e)
		{

		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The border is drawn at Width-1 and Height-1 because DrawRectangle covers one pixel
			// beyond its size on the right and bottom.
			using (Bitmap buffer = new Bitmap(this.Width, this.Height, PixelFormat.Format24bppRgb)) {
				using (Graphics g = Graphics.FromImage(buffer)) {
					g.Clear(this.BackColor);
					g.DrawRectangle(Pens.Black, new Rectangle(0,0,this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
					using (SolidBrush brush = new SolidBrush(this.ForeColor))
						g.DrawString(Text, this.Font, brush, ClientRectangle);
					e.Graphics.DrawImage(buffer,0,0);
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// With the 100 ms poll, LongClick comes between about 1.0 and 1.1 seconds after the
			// press.
			tTimer.Enabled = true;
			lastEvent = DateTime.Now.Ticks;
			longClicked = false;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// A release within the second is a short tap: no LongClick follows it.
			tTimer.Enabled = false;
			base.OnMouseUp(e);
		}

		void tTimer_Tick(object sender, EventArgs e)
		{
			try {
				if(DateTime.Now.Ticks - lastEvent > 10000000) {
					tTimer.Enabled = false;
					if(this.Parent != null && this.Parent.Parent != null && this.Parent.Parent is mcListPanel && ((mcListPanel)this.Parent.Parent).IsDragging) {
						return;
					}
					
					if(LongClick != null) {
						longClicked = true;
						LongClick(this,EventArgs.Empty);
					}
				}
			}
			catch(Exception ex) {
				mcTools.LogError(String.Format("LongClickEventCatcher->InitializeComponent Exception: {0}  -  {1}",ex.Message,ex.StackTrace), false, false);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			try {
				// If these checks throw, the click is still raised.
				if(this.Parent != null && this.Parent.Parent != null && this.Parent.Parent is mcListPanel && ((mcListPanel)this.Parent.Parent).IsDragging) {
					return;
				}
				
				// A press that raised LongClick, or was held longer than 3 seconds, produces no click.
				if(longClicked || DateTime.Now.Ticks - lastEvent > 30000000) {
					return;
				}
			}
			catch {}
			base.OnClick(e);
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			if(this.Parent != null && this.Parent.Parent != null && this.Parent.Parent is mcListPanel && ((mcListPanel)this.Parent.Parent).IsDragging) {
				return;
			}
			base.OnDoubleClick(e);
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
				// tTimer is not in components, so it is disposed here.
				tTimer.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		}
		#endregion
	}
}
