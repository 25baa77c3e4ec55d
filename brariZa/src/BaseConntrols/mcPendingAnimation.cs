/*
 * Draws a 3x3 grid of squares in ForeColor that fill one after another and then empty again. A
 * form timer advances counter every 150 ms while the control is visible and repaints it, and
 * OnPaint turns counter into the number of filled cells.
 */
namespace brariZa.BaseConntrols 
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;

	
	public class mcPendingAnimation : UserControl 
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private int counter = 1;
		Timer t1 = new Timer();

		public mcPendingAnimation()
		{
			InitializeComponent();
			t1.Enabled = true;
			t1.Interval = 150;
			t1.Tick += new EventHandler(T1Handler);
		}
	
		private void T1Handler(object o, EventArgs e) 
		{
			if (this.Visible) 
			{
				counter++;
				this.Refresh();
			}
		}

		/// <summary>
		/// Empty because OnPaint covers the whole client area with its bitmap, so erasing first
		/// would only flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{}
		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle r = this.ClientRectangle;
			
			using (Bitmap bmp = new Bitmap(r.Width, this.ClientRectangle.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
			using (Graphics graphics = Graphics.FromImage(bmp))
			using (Brush brush = new SolidBrush(this.ForeColor))
			{
				graphics.Clear(this.BackColor);
				Rectangle r2 = this.ClientRectangle;
				int w = r2.Width / 3;
				int h = this.ClientRectangle.Height / 3;
				int c = 0;

				for (int y = 0; y < 3; y++) 
				{
					for (int x = 0; x < 3; x++) 
					{
						// Below 9, cells 0 through counter are filled; from 9 up, cells 0 through
						// 18 minus counter are filled. So counter 3 fills four cells and counter
						// 13 fills six.
						if ((c <= counter && counter < 9) || (counter >= 9 && c <= (9 - (counter - 9))))
						{
							graphics.FillRectangle(brush, new Rectangle((x * w) + 1, (y * h)+1, w-2, h-2));
						}
						else 
						{
							// Past 18, counter wraps back to 1. Otherwise the first empty cell
							// ends drawing, since every later cell would be empty too.
							if (counter > 18)
								counter = 1;
							else
							{
								//break out of the for loop
								x = 4;
								y = 4;
								break;
							}
						}
						
						c++;
					}
				}
				e.Graphics.DrawImage(bmp, 0, 0);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			this.SuspendLayout();
			// 
			// mcPendingAnimation
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name = "mcPendingAnimation";
			this.Size = new System.Drawing.Size(30, 30);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
