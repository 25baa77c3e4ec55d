/*
 * Image button drawn onto the base class's OffScreen surface. Property setters store state and set
 * NeedRefresh, and OnPaint redraws only when NeedRefresh is set, choosing the disabled, pushed or
 * normal image and adding the text. A press shows the pushed image at once and starts a 600 ms
 * timer. The button returns to normal once the timer finds no mouse button held, or on a mouse
 * move after the timer has stopped. Checked keeps the pushed image shown.
 */
namespace brariZa.BaseConntrols
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.ComponentModel;

	public class mcSimpleButton : mcBaseControl
	{
		#region "Delagtes"
		public delegate void RefreshDelegate();
		#endregion

		#region "Designers defined"
		private System.ComponentModel.IContainer components;
		#endregion

		#region "Member definations"
		private bool pushed, isChecked;
		private Size textSize;
		private Bitmap normalImage, pushedImage, disabledImage;
		private Rectangle normalImageRectangle, disabledImageRectangle, pushedImageRectangle;
		private string sButtonText = String.Empty;
		private Timer buttonPressTimer = new Timer();
		#endregion

		#region "Constructor and Destructors"
		public mcSimpleButton() : base()
		{
			InitializeComponent();
			buttonPressTimer.Enabled = false;
			buttonPressTimer.Interval = 600;
			buttonPressTimer.Tick += new EventHandler(this.buttonPressTimerHandler);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		
		#region "Designer generated code"
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// mcSimpleButton
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "mcSimpleButton";
			this.Size = new System.Drawing.Size(64, 64);
			this.ResumeLayout(false);
		}
		#endregion

		#region "Class Properties"
		public override string Text
		{
			set
			{
				sButtonText = value;
				NeedRefresh = true;
				using (Graphics g = this.CreateGraphics())
				{
					// OnPaint uses this size to centre the text vertically and to decide whether
					// it fits; CreateGraphics needs a window handle.
					textSize = g.MeasureString(sButtonText, this.Font).ToSize();
				}
			}
			get { return sButtonText; }
		}

		public bool Pushed
		{
			set { NeedRefresh = true; pushed = value; this.Refresh(); }
			get { return pushed; }
		}

		public bool Checked
		{
			set { NeedRefresh = true; isChecked = value; this.Refresh(); }
			get { return isChecked; }
		}
		public Bitmap ImageNormal
		{
			set { NeedRefresh = true; normalImage = value; }
			get { return normalImage; }
		}

		public Bitmap ImagePushed
		{
			set { NeedRefresh = true; pushedImage = value; }
			get { return pushedImage; }
		}

		public Bitmap ImageDisabled
		{
			set { NeedRefresh = true; disabledImage = value; }
			get { return disabledImage; }
		}

		/// <summary>
		/// Source rectangle within ImageNormal; OnPaint copies only this part of the bitmap, at its
		/// own size.
		/// </summary>
		public Rectangle RectNormalImage
		{
			set { NeedRefresh = true; normalImageRectangle = value; }
			get { return normalImageRectangle; }
		}

		public Rectangle RectDisabledImage
		{
			set { NeedRefresh = true; disabledImageRectangle = value; }
			get { return disabledImageRectangle; }
		}

		public Rectangle RectPushedImage
		{
			set { NeedRefresh = true; pushedImageRectangle = value; }
			get { return pushedImageRectangle; }
		}
		#endregion

		#region "Class Methods"
		public override void Refresh()
		{
			// When called from another thread, the repaint is moved onto the control's thread with
			// a blocking Invoke.
			if (this.InvokeRequired)
			{
				this.Invoke(new RefreshDelegate(base.Refresh));
				return;
			}
			base.Refresh();
		}
		#endregion

		#region "Class events"
		protected override void OnMouseDown(MouseEventArgs e)
		{
			buttonPressTimer.Enabled = true;
			NeedRefresh = true;
			this.Pushed = true;
			this.Refresh();
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Unpushes only after the timer has stopped and never while Checked, so a quick click
			// still shows the pushed image for at least one 600 ms tick.
			if (pushed && !isChecked && !buttonPressTimer.Enabled)
			{
				pushed = false;
				NeedRefresh = true;
				this.Refresh();
			}
		}

		private void buttonPressTimerHandler(object o, EventArgs e)
		{
			// While any mouse button is held, the timer keeps ticking every 600 ms.
			if (MouseButtons == MouseButtons.None)
			{
				buttonPressTimer.Enabled = false;
				NeedRefresh = true;
				this.Pushed = false;
				this.Refresh();
			}
		}

		public void PerformClick()
		{
			OnClick(EventArgs.Empty);
		}
		#endregion

		#region "Paint votes"
		protected override void OnPaint(PaintEventArgs e)
		{
			if (NeedRefresh)
			{
				OffScreen.Clear(this.BackColor);

				Bitmap image = null;
				Rectangle imageRectangle = new Rectangle();
				// Disabled takes priority over pushed or checked, which take priority over normal.
				if (!this.Enabled)
				{
					image = disabledImage;
					imageRectangle = disabledImageRectangle;
				}
				else if (pushed || isChecked)
				{
					image = pushedImage;
					imageRectangle = pushedImageRectangle;
				}
				else
				{
					image = normalImage;
					imageRectangle = normalImageRectangle;
				}

				int imageWidth = 0;
				if (image != null)
				{
					imageWidth = imageRectangle.Width;
					// The image is drawn at the left edge and centred vertically: a 32-pixel-high
					// image in a 64-pixel-high button starts at y 16.
					OffScreen.DrawImage(image,
						new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Height / 2 - imageRectangle.Height / 2, imageRectangle.Width, imageRectangle.Height),
						imageRectangle, GraphicsUnit.Pixel);
				}
				else
				{
					OffScreen.DrawRectangle(Pens.Black,
						new Rectangle(0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1));
				}

				if (!String.IsNullOrEmpty(Text))
				{
					// Text is drawn 2 pixels right of the image only if it fits. With width 64 and
					// a 32-pixel image, 25-pixel text (59) is drawn at x 34, while 31-pixel text
					// (65) is not drawn.
					if (textSize.Width + imageWidth + 2 < this.ClientRectangle.Width)
					{
						using (SolidBrush brush = new SolidBrush(this.ForeColor))
							OffScreen.DrawString(Text, this.Font, brush,
								this.ClientRectangle.Left + imageWidth + 2, this.ClientRectangle.Height / 2 - textSize.Height / 2);
					}
				}
			}
			base.OnPaint(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{

		}
		#endregion
	}
}
