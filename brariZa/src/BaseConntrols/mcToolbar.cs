/*
 * Panel that shows a picture box behind its child controls as a backdrop. Setting Dock to Bottom
 * or Top loads a matching backdrop resource, and Image reads or replaces the backdrop directly.
 */
namespace brariZa.BaseConntrols 
{ 
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;

	public class mcToolbar : mcPanel 
	{
		#region "Designers defined"
		private System.ComponentModel.IContainer components;
		#endregion

		#region "Member definations"
		mcPictureBox picStyle = new mcPictureBox();
		#endregion

		#region "Constructors and Destructors"
		public mcToolbar()
		{
			InitializeComponent();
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

		#region "Designer defined code"
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// mcToolbar
			// 
			this.Name = "mcToolbar";
			this.Size = new System.Drawing.Size(240, 60);
			this.ResumeLayout(false);
		}
		#endregion

		#region "Class properties"
		public override DockStyle Dock 
		{
			set 
			{
				base.Dock = value;
				// Any other dock value keeps whatever backdrop is already set.
				if (value == DockStyle.Bottom) 
				{
					picStyle.Image = mcAlphaImage.CreateFromResource("mc(3)2.png");
					return;
				}
				if (value == DockStyle.Top) 
				{
					picStyle.Image = mcAlphaImage.CreateFromResource("mcDownNoBlend.png");
					return;
				}
			}
			get { return base.Dock;	}
		}

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			// The backdrop is added on the first scaling pass. The Contains check stops a rescale
			// from adding it twice, and SendToBack keeps it under the other children.
			if (!this.Controls.Contains(this.picStyle))
			{
				this.Controls.Add(this.picStyle);
				this.picStyle.Left = 0;
				this.picStyle.Top = 0;
				this.picStyle.Width = this.ClientRectangle.Width;
				this.picStyle.Height = this.ClientRectangle.Height;
				this.picStyle.Dock = DockStyle.Fill;
				this.picStyle.SendToBack();
			}
		}

		public mcAlphaImage Image 
		{
			set { picStyle.Image = value; }
			get { return picStyle.Image; }
		}
		#endregion
	}
}
