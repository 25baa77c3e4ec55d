/*
 * Paints a text label, with an optional ForeColor outline, onto whatever Graphics Draw is given,
 * positioned by its Bounds. OnPaint draws only in design mode, so at run time the text shows only
 * where Draw is called.
 */
using System.Drawing;
using System.Windows.Forms;

namespace brariZa {
	public class mcLable : mcControl {
		
		private bool border;
		private StringAlignment verticalAllignment;
		private StringAlignment horizontalAllignment;

		public mcLable() : base() {
			
		}

		public bool Border {
			get { return border; }
			set {
				if(border == value) { return; }
				border = value;
				Refresh();
			}
		}
		
		public StringAlignment VerticalAllignment {
			get { return verticalAllignment; }
			set { verticalAllignment = value; }
		}

		public StringAlignment HorizontalAllignment {
			get { return horizontalAllignment; }
			set { horizontalAllignment = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if(Site != null && this.Site.DesignMode) {
				e.Graphics.Clear(BackColor);
				Draw(e.Graphics);
			}
		}


		public override void Draw(Graphics gx) 
		{
			// Bounds is relative to the parent, so under an mcRoundPanel the panel's own offset is
			// added: a label at (5,5) in a panel at (20,40) draws at (25,45).
			Rectangle rect = Bounds;
			if(Parent is mcRoundPanel) {
				rect.X += Parent.Bounds.X;
				rect.Y += Parent.Bounds.Y;
			}
			if(border) {
				Pen p = new Pen(this.ForeColor);
				gx.DrawRectangle(p, rect);
				p.Dispose();
			}
			rect.Inflate(-4, -2);

			SolidBrush b = new SolidBrush(ForeColor);
			StringFormat sf = new StringFormat();
			sf.Alignment = horizontalAllignment;
			sf.LineAlignment = verticalAllignment;
			gx.DrawString(this.Text, this.Font, b, rect, sf);
			b.Dispose();
			sf.Dispose();
		}
	}
}
