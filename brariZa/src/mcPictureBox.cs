/*
 * Draws an assigned mcAlphaImage into the control's Bounds, keeping its own alpha value and
 * pushing it onto each image assigned. Setting Alpha before or after Image therefore gives the
 * same result, and disposing the control also disposes its image.
 */
using System;
using System.Drawing;

namespace brariZa
{
	public class mcPictureBox : mcControl
	{
		public enum DisplayMode
		{
			Stretch,
			Original
		}

		mcAlphaImage _mImg;
		uint _mAlpha;

		public mcPictureBox()
		{

		}

		/// <summary>
		/// A controlhoz tartozó alpha bitmap
		/// </summary>
		public mcAlphaImage Image
		{
			get { return _mImg; }
			set
			{
				this._mImg = value;
				// A newly assigned image takes the stored alpha, so it does not keep its own
				// earlier value.
				if (_mImg != null) this._mImg.Alpha = _mAlpha;
			}
		}

		/// <summary>
		/// A kép átlátszósága
		/// </summary>
		public uint Alpha
		{
			get { return _mAlpha; }
			set
			{
				this._mAlpha = value;
				if (_mImg != null) this._mImg.Alpha = _mAlpha;
			}
		}

		#region Destuktor
		protected override void Dispose(bool disposing)
		{
			if (disposing && (_mImg != null))
			{
				// The control owns the image here, so the same image must not be shared with
				// another control.
				_mImg.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		public override void Draw(Graphics gx)
		{
			if (_mImg != null)
				_mImg.Draw(gx, this.Bounds);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}
	}
}
