using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using brariZa.Network;
using brariZa.Misc;

namespace brariZa
{
	/// <summary>
	/// Panel that slides open and closed on a 25 ms timer and can be resized by dragging
	/// vertically. Drag events from child controls are sent on to it.
	/// </summary>
	public class mcPanel : Panel
	{
		public delegate void SlideCloseDelegate();

		private Timer timSlide = new Timer();
		private Timer timDelayedClose = new Timer();
		private int _mDestinationHeight;
		private Container components = null;
		private bool _mbAllowOpen = true;
		private bool _mbTransparent = true;

		private ImageRenderer _mRend;

		private int _bottomOffer, _topOffer;
		private bool _mbMoving = false;
		private Point _ctlDown = Point.Empty;
		private int mnSelectionidx, mnLastSelidx;
		
		public mcPanel()
		{
			_mRend = new ImageRenderer(this);

			this.timSlide.Interval = 25;
			this.timSlide.Enabled = false;
			timSlide.Tick += new EventHandler(mcPanelItem_tick);

			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing)
			{
				// A slide cut short by the dispose still resumes the web queue it suspended.
				if (timSlide.Enabled)
					mcQueuedWebRequest.Resume();
				timSlide.Dispose();
				timDelayedClose.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		#region Events
		public event System.EventHandler SlideEnd;
		#endregion

		#region Propertyk
		/// <summary>
		/// Igaz, ha a panel nyitott állapotban van
		/// </summary>
		public bool PanelIsOpen
		{
			get { return _mbAllowOpen; }
			set { _mbAllowOpen = value; }
		}

		/// <summary>
		/// Ha az mcPanel egybe van építve egy mcForm-mal amiben transparency engedélyezett, akkor a panel aláfest
		/// </summary>
		public bool Transparent
		{
			get { return _mbTransparent; }
			set { _mbTransparent = value; }
		}

		/// <summary>
		/// Az előzőleg kiválasztott control tabindexe
		/// </summary>
		public int LastControlIndex
		{
			get { return mnLastSelidx; }
		}

		/// <summary>
		/// Az utolsó kiválasztott control tabindexe
		/// </summary>
		public int CurrentControlIndex
		{
			get { return mnSelectionidx; }
		}
		#endregion

		protected override void OnClick(EventArgs e)
		{
			if (_mbMoving)
				return;

			base.OnClick(e);
			SlideClose();
		}

		/// <summary>
		/// Handlers are removed before being added again, so repeated parent changes never
		/// subscribe the same child twice. Children added later are not hooked up.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			// A gyermek controlok egéreseményeinek feliratkoztatása
			foreach (Control cc in this.Controls)
			{
				cc.MouseDown -= new MouseEventHandler(mcPanel_OnControlMouseDown);
				cc.MouseUp -= new MouseEventHandler(mcPanel_OnControlMouseUp);
				cc.MouseMove -= new MouseEventHandler(mcPanel_OnControlMouseMove);
				cc.MouseDown += new MouseEventHandler(mcPanel_OnControlMouseDown);
				cc.MouseUp += new MouseEventHandler(mcPanel_OnControlMouseUp);
				cc.MouseMove += new MouseEventHandler(mcPanel_OnControlMouseMove);
			}
		}

		#region Event controll által híváskezelő
		/// <summary>
		/// A gyermek controlok egéreseményeinek továbbítása a panelnek
		/// </summary>
		private void mcPanel_OnControlMouseMove(object sender,MouseEventArgs e){
			// Child coordinates are converted through screen space into panel client coordinates,
			// so drag tracking works whichever child is pressed.
			Point newPos = this.PointToClient((sender as Control).PointToScreen(new Point(e.X, e.Y)));
			this.OnMouseMove(new MouseEventArgs(e.Button, 0, newPos.X, newPos.Y, 0));
		}
		private void mcPanel_OnControlMouseUp(object sender, MouseEventArgs e)
		{
			Point newPos = this.PointToClient((sender as Control).PointToScreen(new Point(e.X, e.Y)));
			this.OnMouseUp(new MouseEventArgs(e.Button, 0, newPos.X, newPos.Y, 0));
			if (!this._mbMoving)
				this.mnSelectionidx = (sender as Control).TabIndex;
		}
		private void mcPanel_OnControlMouseDown(object sender, MouseEventArgs e)
		{
			mnLastSelidx = this.mnSelectionidx;
			this.mnSelectionidx = (sender as Control).TabIndex;
			Point newPos = this.PointToClient((sender as Control).PointToScreen(new Point(e.X, e.Y)));
			this.OnMouseDown(new MouseEventArgs(e.Button, 0, newPos.X, newPos.Y, 0));
		}
		#endregion

		#region Eredeti események
		protected override void OnResize(EventArgs e)
		{
			_mRend.setCanvasSize(e);
			
			base.OnResize(e);

			if (Transparent && Parent is mcForm && _mRend.getBitmap() == null)
				if (((mcForm)Parent).TransparentBackground)
					_mRend.setBitmap(((mcForm)Parent).Background);
		}

		/// <summary>
		/// Akkor aktiválódik amikor a panelen belüli controlt vagy a panelt lenyomjuk
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			_ctlDown = new Point(e.X, e.Y);

			base.OnMouseDown(e);
		}

		/// <summary>
		/// Amikor a felhasználó elengedi az egeret
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// While dragging, other siblings had redraw suspended; it is resumed here. Crossing a
			// boundary then finishes with a slide.
			if (_mbMoving)
			{
				foreach (Control cc in this.Parent.Controls) 
					if (cc != this)
						NativeMethods.ResumeRedraw(cc);

				// A szülő panel átméretezése
				if (!this.PanelIsOpen && this.Height > GetControlMaxResizeBoundary().Height)
					SlideOpen();
				else if (this.PanelIsOpen && this.Height < GetControlMinResizeBoundary().Height)
					SlideClose();

				// Felszabadítjuk
				this._mbMoving = false;
			}
			else
				base.OnMouseUp(e);
		}
		
		/// <summary>
		/// Átméretezés húzással
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// A drag starts only once the pointer has moved more than 10 px vertically with a
			// button held. This keeps small jitter on a click from counting as a drag.
			if ((!_mbMoving) && (e.Button != MouseButtons.None) && (Math.Abs(e.Y - _ctlDown.Y) > 10))
			{
				foreach (Control cc in this.Parent.Controls)
					if(cc != this)
						NativeMethods.SuspendRedraw(cc);

				_topOffer = GetControlMinResizeBoundary().Height;
				_bottomOffer = GetControlMaxResizeBoundary().Height;

				_mbMoving = true;
			}

			// Méretezési rutin
			if (_mbMoving)
			{
				// Height follows the pointer's distance from the parent's bottom edge, minus 10
				// px, clamped between the two boundary heights taken when the drag began.
				int requestedHeight = this.Parent.Height - this.PointToScreen(this.Parent.PointToClient(new Point(e.X, e.Y))).Y - 10;

				if (requestedHeight > _topOffer)
					requestedHeight = _topOffer;

				if (requestedHeight < _bottomOffer)
					requestedHeight =_bottomOffer;

				this.Height = requestedHeight;
				
				this.Refresh();
			}

			base.OnMouseMove(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e) { }

		protected override void OnPaint(PaintEventArgs e)
		{
			// Ha ez dizájn mód
			if(this.Site != null && this.Site.DesignMode) 
				e.Graphics.DrawImage(_mRend.getBitmap(), 0, 0);
			else
				_mRend.draw(e);
		}
		#endregion

		#region Csúszás
		/// <summary>
		/// A megadott késleltetés után becsukja a panelt
		/// </summary>
		public void SlideClose(int delay)
		{
			// Each call adds another Tick handler to the same timer.
			timDelayedClose.Interval = delay;
			timDelayedClose.Enabled = true;
			timDelayedClose.Tick += new EventHandler(timDelayedClose_tick);
		}

		private void timDelayedClose_tick(object sender, EventArgs e)
		{
			timDelayedClose.Enabled = false;
			// The delayed timer is disposed after firing once.
			timDelayedClose.Dispose();

			// Ha nem a control szálán fut, akkor a control szálán hívjuk meg
			if (this.InvokeRequired)
				this.Invoke(new SlideCloseDelegate(this.SlideClose));
			else
				this.SlideClose();
		}

		/// <summary>
		/// Becsukatja a panelt
		/// </summary>
		public void SlideClose()
		{
			this.BringToFront();

			// Kiszámolja a cél méretet a panelen belül
			int requestedSize = GetControlMaxResizeBoundary().Height;
			// Below 32 px, the current height jumps to 32 before sliding, while the slide target
			// stays the smaller value.
			if (requestedSize < 32)
				this.Height = 32;

			this._mDestinationHeight = requestedSize;
			this._mbAllowOpen = false;
			this.timSlide.Enabled = true;

			// Queued web requests stay suspended for the whole slide; the tick that finishes it
			// resumes them.
			mcQueuedWebRequest.Suspend();
		}

		/// <summary>
		/// Kinyitja a panelt
		/// </summary>
		public void SlideOpen()
		{
			this.BringToFront();

			// Kiszámolja a lehető legnagyobb formátumot a panelen belül
			Rectangle lgcRVal = GetControlMinResizeBoundary();

			this._mDestinationHeight = lgcRVal.Height + 6;
			this._mbAllowOpen = true;
			this.timSlide.Enabled = true;

			mcQueuedWebRequest.Suspend();
		}

		/// <summary>
		/// A felső controlok befoglaló téglalapja
		/// </summary>
		private Rectangle GetControlMaxResizeBoundary()
		{
			Rectangle r1 = new Rectangle(0, 0, 0, 0);

			foreach (Control cc in this.Controls)
			{
				if (cc .Top < (cc.Height / 2))
				{
					if (r1.X > cc.Left)	r1.X = cc.Left;
					if (r1.Y > cc.Top)		r1.Y = cc.Top;
					if (r1.Right <cc.Right) r1.Width = cc.Right;
					if (r1.Bottom < cc.Bottom) r1.Height = cc.Bottom;
				}
			}

			// Visszatérő érték
			return r1;
		}

		/// <summary>
		/// A látható controlok befoglaló téglalapja
		/// </summary>
		private Rectangle GetControlMinResizeBoundary()
		{
			Rectangle r1 = new Rectangle(0, 0, 0, 0);

			foreach (Control cc in this.Controls)
			{
				// An mcControl keeps its window hidden and holds its visibility in its own Visible.
				if ((cc is mcControl) ? ((mcControl)cc).Visible : cc.Visible)
				{
					if (r1.X > cc.Left)		r1.X = cc.Left;
					if (r1.Y > cc.Top)		r1.Y = cc.Top;
					if (r1.Right <cc.Right) r1.Width = cc.Right;
					if (r1.Bottom < cc.Bottom) r1.Height = cc.Bottom;
				}
			}

			// Visszatérő érték
			return r1;
		}

		/// <summary>
		/// A csúszás léptetése
		/// </summary>
		private void mcPanelItem_tick(object sender, EventArgs e)
		{
			// The slide ends once it is within 2 px of the target in its direction, then snaps to
			// it exactly.
			if ((_mbAllowOpen == true) && (_mDestinationHeight < (this.Height + 2)) ||
					(_mbAllowOpen == false) && (_mDestinationHeight > (this.Height - 2)) ||
					(this.Height == _mDestinationHeight))
			{
				this.Height = _mDestinationHeight;
				this.timSlide.Enabled = false;
				this.Refresh();

				mcQueuedWebRequest.Resume();

				if (SlideEnd != null)
					SlideEnd(this, new EventArgs());

				this.SendToBack();
			}
			else
			{				
				// Each tick moves half the remaining distance, e.g. from 100 toward 20: 60, 40,
				// 30, and so on, until the 2 px rule ends the slide.
				if (_mDestinationHeight > this.Height)
					this.Height += Math.Abs((this.Height - _mDestinationHeight) / 2);
				else
					if (_mDestinationHeight < this.Height)
						this.Height -= Math.Abs((this.Height - _mDestinationHeight) / 2);
			}
		}
		#endregion
	}
}
