using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace brariZa
{
	/// <summary>
	/// Panel drawn as a rounded rectangle inside the control's bounds, with a separate border
	/// color.
	/// </summary>
	public class mcRoundPanel : mcControl
	{
		private Container components = null;

		private Color _mBorderColor;

		/// <summary>
		/// Corner rounding value, exposed as RoundEdges and passed to GDIWrapper.RoundRect.
		/// Defaults to 10.
		/// </summary>
		private int _mTopTransparent = 10;

		public mcRoundPanel()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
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
			this.components = new System.ComponentModel.Container();
		}
		#endregion


		#region Propertyk

		/// <summary>
		/// A control szegélyének színe
		/// </summary>
		public Color BorderColor
		{
			get { return _mBorderColor; }
			set { _mBorderColor = value; }
		}
		/// <summary>
		/// A sarkok lekerekítésének mértéke
		/// </summary>
		public int RoundEdges
		{
			get { return _mTopTransparent; }
			set { _mTopTransparent = value; }
		}
		#endregion

		public override void Draw(Graphics gx)
		{
			Rectangle r;
			Rectangle rc = this.Bounds;

			// Width and height are one pixel smaller so the right and bottom border lines fall
			// inside the bounds. Drawing uses Bounds, the control's position in its parent, not
			// client coordinates.
			r = new Rectangle(rc.X, this.Bounds.Y, this.Bounds.Width - 1, this.Bounds.Height - 1);

			GDIWrapper.RoundRect(
						gx,
						r,
						_mTopTransparent,
						this.BackColor,
						_mBorderColor
			);
		}
	}
}
