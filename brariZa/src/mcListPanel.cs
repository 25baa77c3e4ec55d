using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using brariZa.Network;
using brariZa.SmoothListBox;

namespace brariZa {
	/// <summary>
	/// Where mcListPanel.Flip moves the list: Up shows its first item.
	/// </summary>
	public enum Direction {
		Up
	}

	/// <summary>
	/// Touch list that scrolls an inner container. itemPosition.Y is how far the content is
	/// scrolled down, and the container's Top is always its negation.
	/// </summary>
	public class mcListPanel:UserControl  {
		public enum ViewType {
			List,
			Grid
		}
		
		public enum SlideEffect {
			SlideOutLeft,
			SlideOutRight,
			SlideOutBlind,
			None
		}
		
		private long startMotionTime;
		private Point itemPosition = new Point(0,0);
		private Point lastMoutPosition = new Point(0,0);
		private Point dragStart = new Point(0,0);
		private Point dragItem = new Point(0,0);
		
		private Point dragLastPoint = new Point(0,0);
		
		private bool isDragging;
		private int dragSpeed;
		private System.ComponentModel.IContainer components;
		private Timer motionTimer = new Timer();
		private Timer reorganizeTimer = new Timer();
		private Timer effectTimer = new Timer();
		private Timer scrollMotionTimer = new Timer();


		public mcListPanel():base() {
			InitializeComponent();
			
			

			motionTimer.Enabled = false;
			motionTimer.Interval = 25;
			motionTimer.Tick += new EventHandler(motionTimer_Tick);
			
			reorganizeTimer.Enabled = false;
			reorganizeTimer.Interval = 100;
			reorganizeTimer.Tick += new EventHandler(reorganizeTimer_Tick);
			
			effectTimer.Enabled = false;
			effectTimer.Interval = 25;
			effectTimer.Tick += new EventHandler(effectTimer_Tick);
			
			scrollMotionTimer.Enabled = false;
			scrollMotionTimer.Interval = 25;
			scrollMotionTimer.Tick += new EventHandler(scrollMotionTimer_Tick);
			
			container.Height = 100;
			container.MouseDown += new MouseEventHandler(panel_MouseDown);
			container.MouseUp += new MouseEventHandler(panel_MouseUp);
			container.MouseMove += new MouseEventHandler(panel_MouseMove);

			scroller.Visible = false;
			scroller.BringToFront();
			scroller.BackColor = Color.DarkGray;
			
			base.Controls.Add(container);
			base.Controls.Add(scroller);
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
				// A slide-out cut short by the dispose still resumes the web queue it suspended.
				if (effectTimer.Enabled)
					mcQueuedWebRequest.Resume();
				motionTimer.Dispose();
				reorganizeTimer.Dispose();
				effectTimer.Dispose();
				scrollMotionTimer.Dispose();
			}
			base.Dispose( disposing );
		}	
		
		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		}
		#endregion



		public override Color BackColor {
			get {
				return base.BackColor;
			}
			set {
				base.BackColor = value;
				if (container != null) {
					container.BackColor = value;
				}
			}
		}
		
		public Color ScrollIndicatorBackColor {
			get { return scroller.BackColor; }
			set { scroller.BackColor = value; }
		}
		
		private int scrollIndicatorLenght = 10;
		public int ScrollIndicatorWidth {
			get { return scrollIndicatorLenght; }
			set { scrollIndicatorLenght = value; }
		}

		/// <summary>
		/// Checks weter user is draging inside
		/// </summary>
		public bool IsDragging {
			get { return isDragging; }
		}
		
		/// <summary>
		/// Returns true if the currently moving/dragin the control
		/// </summary>
		public bool IsSliding {
			get { return motionTimer.Enabled; }
		}

		/// <summary>
		/// True while the user drags the list with the finger
		/// </summary>
		public bool UserIsSliding {
			get { return isDragging; }
		}

		private bool selectEnabled = true;
		/// <summary>
		/// Whether a tap selects an item (IExtendedListItem)
		/// </summary>
		public bool SelectEnabled {
			get { return selectEnabled; }
			set { selectEnabled = value; }
		}

		private bool unselectEnabled = false;
		/// <summary>
		/// Whether a tap on the selected item unselects it
		/// </summary>
		public bool UnselectEnabled {
			get { return unselectEnabled; }
			set { unselectEnabled = value; }
		}

		/// <summary>
		/// Height of all items as laid out
		/// </summary>
		public int ItemsHeight {
			get { return container.Height; }
		}

		/// <summary>
		/// Adds an item and lays it out with the others
		/// </summary>
		public void AddItem(Control control) {
			Controls.Add(control);
			ControlAdded(control);
		}

		/// <summary>
		/// Lays the items out at once and shows the first one, at once or by scrolling there
		/// </summary>
		public void Flip(Direction direction, bool animate) {
			LayoutItems();
			if (animate) {
				dragSpeed = itemPosition.Y / 4;
				motionTimer.Enabled = true;
			}
			else {
				itemPosition.Y = 0;
				UpdatePosition();
			}
		}

		private Control selectedItem;
		/// <summary>
		/// Tells every IExtendedListItem whether it is the tapped one
		/// </summary>
		private void SelectItem(Control tapped) {
			selectedItem = (unselectEnabled && selectedItem == tapped) ? null : tapped;
			foreach (Control control in Controls) {
				if (control is IExtendedListItem) {
					((IExtendedListItem)control).SelectedChanged(control == selectedItem);
				}
			}
		}
		
		private Control container = new Control();
		private Control scroller = new Control();
		
		/// <summary>
		/// Returns true if scrolling or viewing effect is running
		/// </summary>
		public bool IsEffectRunning {
			get { return effectTimer.Enabled; }
		}
		
		/// <summary>
		/// Returns the list of controls in the panel
		/// </summary>
		public Control.ControlCollection Controls {
			get { return container.Controls; }
		}
		
		/// <summary>
		/// Returns the list of controls in the panel
		/// </summary>
		public Control.ControlCollection Items {
			get { return container.Controls; }
		}
		
		/// <summary>
		/// Defines the margin of the controls you are about to add
		/// </summary>
		private Size itemMargin = new Size(0,0);
		public Size ItemMargin {
			get { return itemMargin; }
			set { itemMargin = value; }
		}
		
		private ViewType viewingType = mcListPanel.ViewType.List;
		/// <summary>
		/// Returnes the current viewing type for the control
		/// </summary>
		public ViewType ViewingType {
			get { return viewingType; }
			set { 
				viewingType = value;
				LayoutItems();
			}
		}
		
		/// <summary>
		/// Clears all the items from this container
		/// and discards the contorols
		/// </summary>
		public void Clear() { Clear(mcListPanel.SlideEffect.None); }

		private Array conrolsToDispose;
		/// <summary>
		/// Clears all the items with a nice effect added to them
		/// </summary>
		/// <param name="effect">Defines the effect to be shown</param>
		public void Clear(SlideEffect effect) {
			// Anything still sliding from an earlier Clear is disposed at once before the new
			// batch is captured.
			itemPosition.Y = 0;
			if (conrolsToDispose != null && conrolsToDispose.Length > 0) {
				foreach (Control control in conrolsToDispose) { control.Dispose(); }
			}
			
			conrolsToDispose = Array.CreateInstance(typeof(Control),Controls.Count);
			Controls.CopyTo(conrolsToDispose,0);


			// Moving the items out of the container lets them slide across the panel while the
			// container itself is empty.
			foreach (Control control in conrolsToDispose) {
				control.Parent = this;
				control.BringToFront();
			}
			// The empty container goes back to the top, where the new items start.
			UpdatePosition();
			// Queued web requests stay suspended until the slide-out finishes and the items are
			// disposed.
			effectTimer.Enabled = true;
			
			mcQueuedWebRequest.Suspend();
			this.slideEffect = effect;
			System.GC.Collect();
		}

		void effectTimer_Tick(object sender, EventArgs e)
		{
			int controlsToRemove = 0;
			int counter = 0;
			// Each tick moves an item by a fifth of its remaining distance, kept between 10 and
			// 120 pixels, so it starts quickly and never stalls.
			foreach (Control control in conrolsToDispose) {
				switch (this.slideEffect) {
					case mcListPanel.SlideEffect.SlideOutLeft:
						control.Left -= mcListPanel.Clamp((control.Width + control.Left) / 5, 10, 120);
						if(control.Right < 0) {
							controlsToRemove++;
						}
						break;
					case mcListPanel.SlideEffect.SlideOutRight:
						control.Left += mcListPanel.Clamp((container.Width - control.Left) / 5, 10, 120);
						if(control.Left > this.ClientRectangle.Width) {
							controlsToRemove++;
						}
						break;
					case mcListPanel.SlideEffect.SlideOutBlind:
						// Blind sends even-indexed items left and odd-indexed items right.
						if (counter % 2 == 0) {
							control.Left -= mcListPanel.Clamp((control.Width + control.Left) / 5, 10, 120);
							if(control.Right < 0) {
								controlsToRemove++;
							}
						}
						else {
							control.Left += mcListPanel.Clamp((container.Width - control.Left) / 5, 10, 120);
							if(control.Left > this.ClientRectangle.Width) {
								controlsToRemove++;
							}
						}
						break;
					case mcListPanel.SlideEffect.None:
						controlsToRemove++;
						break;
				}
				counter++;
			}
			// The effect ends only when every item is off-screen. With None, or an empty list,
			// that happens on the first tick.
			if (controlsToRemove == conrolsToDispose.Length) {
				effectTimer.Enabled = false;
				mcQueuedWebRequest.Resume();
				foreach (Control control in conrolsToDispose) {
					control.Dispose();
				}
				System.GC.Collect();
			}
		}

		
		private SlideEffect slideEffect = mcListPanel.SlideEffect.None;

		
		
		/// <summary>
		/// Attaxhes the neccesary mouse handlers to controls and calls the LayoutItems method
		/// </summary>
		/// <param name="control"></param>
		public void ControlAdded(Control control) {
			// Removing the handlers before adding them keeps an item that is added again from
			// being handled twice.
			control.MouseDown -= panel_MouseDown;
			control.MouseUp -= panel_MouseUp;
			control.MouseMove -= panel_MouseMove;
			control.MouseDown += new MouseEventHandler(panel_MouseDown);
			control.MouseUp += new MouseEventHandler(panel_MouseUp);
			control.MouseMove += new MouseEventHandler(panel_MouseMove);
			// The item stays hidden until the delayed layout places it, and repeated adds collapse
			// into a single layout 50 ms later.
			control.Visible = false;
			reorganizeTimer.Interval = 50;
			reorganizeTimer.Enabled = true;
		}

		/// <summary>
		/// Detaches the mouse handlers from a removed control and schedules a new layout
		/// </summary>
		/// <param name="control"></param>
		internal void ControlRemoved(Control control) {
			control.MouseDown -= panel_MouseDown;
			control.MouseUp -= panel_MouseUp;
			control.MouseMove -= panel_MouseMove;
			reorganizeTimer.Interval = 50;
			reorganizeTimer.Enabled = true;
		}

		/// <summary>
		/// Places the items, sizes the container to their total height, then applies the scroll
		/// bounds again.
		/// </summary>
		public void LayoutItems() {
			// Stoping this method, because it will aare called from Timers
			reorganizeTimer.Enabled = false;
			
			// Setup the main containers size
			container.Width = this.ClientRectangle.Width;
			container.Height = 0;
			
			// If theere are no items to layout, return
			if (Controls.Count <= 0) {
				container.Left = 0;
				container.Top = 0;
				itemPosition = new Point(0, 0);
				return;
			}
			
			Point layoutPnt = new Point(0,0);
			switch (ViewingType) {
					#region Layout items in list view
					case mcListPanel.ViewType.List:
						container.Height = 0;
						for (int i=0; i<Controls.Count; i++) {
							Controls[i].Left = layoutPnt.X + ItemMargin.Width;
							Controls[i].Top = layoutPnt.Y + ItemMargin.Height;
							Controls[i].Width = this.ClientRectangle.Width - ItemMargin.Width * 2 ;
							layoutPnt.Y += Controls[i].Height + itemMargin.Height;
							container.Height += Controls[i].Height + itemMargin.Height;
							Controls[i].Visible = true;
						}
						break;
					#endregion
					#region Layout items in grid view
				case mcListPanel.ViewType.Grid:
						container.Width = this.ClientRectangle.Width;
						container.Height = 0;
	
						for (int i=0; i<Controls.Count; i++) {
							// Starts a new row when the next item would run past the right edge.
							// The row starts below the bottom of the tallest item placed so far.
							if (layoutPnt.X + Controls[i].Width + ItemMargin.Width > container.ClientRectangle.Width) {
								layoutPnt.X = 0;
								layoutPnt.Y = container.Height + ItemMargin.Height;
							}
							Controls[i].Left = layoutPnt.X + ItemMargin.Width;
							Controls[i].Top = layoutPnt.Y + ItemMargin.Height;
							// Items in a row are two margins apart, because each one is also
							// offset by one margin.
							layoutPnt.X += Controls[i].Width + ItemMargin.Width * 2;
							container.Height = Math.Max(container.Height, Controls[i].Bottom + ItemMargin.Height);
							Controls[i].Visible = true;
						}
						break;
				#endregion
			}
			
			// Items that want to know their place are told it
			for (int i=0; i<Controls.Count; i++) {
				if (Controls[i] is IExtendedListItem) {
					((IExtendedListItem)Controls[i]).PositionChanged(i);
				}
			}

			UpdateScrollIndicator();
			
			scrollMotionTimer.Enabled = true;
		
			CheckBounds();
		}

		#region Handlers for mouse events relode to the control's sub controls/items
		void panel_MouseMove(object sender, MouseEventArgs e) {
			// Mouse events from the container and its items are raised again on the panel in its
			// own coordinates, so pressing on an item can still start a scroll.
			Point pnt = this.PointToClient(container.PointToScreen(new Point(e.X,e.Y)));
			OnMouseMove(new MouseEventArgs(e.Button, 0, pnt.X, pnt.Y, 0));
		}
		
		void panel_MouseUp(object sender, MouseEventArgs e) {
			if (!isDragging && selectEnabled && sender is IExtendedListItem) {
				SelectItem((Control)sender);
			}
			Point pnt = this.PointToClient(container.PointToScreen(new Point(e.X,e.Y)));
			OnMouseUp(new MouseEventArgs(e.Button, 0, pnt.X, pnt.Y, 0));
		}
		
		void panel_MouseDown(object sender, MouseEventArgs e) {
			Point pnt = this.PointToClient(container.PointToScreen(new Point(e.X,e.Y)));
			OnMouseDown(new MouseEventArgs(e.Button, 0, pnt.X, pnt.Y, 0));
		}
		#endregion
		
		

		/// <summary>
		/// Catching the mouse down event and memorizing stuff to creating a nice scroll effect
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e) {
			// While dragging, the base mouse events are held back so an item is not clicked at the
			// end of a drag.
			if (!isDragging) {
				base.OnMouseDown(e);
			}
			// Y is measured from the bottom, so moving the finger up increases y and scrolls the
			// content down.
			int y = this.ClientRectangle.Height - e.Y;
			lastMoutPosition = dragStart =  new Point(e.X - itemPosition.X, y - itemPosition.Y);
			dragLastPoint = itemPosition;
			dragItem = new Point(e.X, e.Y);
			dragSpeed = 0;
			isDragging = false;
		}
		
		/// <summary>
		/// Catching the MouseUp event and creating a scroll effect if needed
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseUp(MouseEventArgs e) {
			if (!isDragging) {
				base.OnMouseUp(e);
			}
			

			if (isDragging) {
				// Ticks are 100 ns, so delta is in tenths of a second. For example, 50 px over 0.2
				// s gives delta 2, and 50 / 2 / 10 = 2.
				double delta = (DateTime.Now.Ticks - startMotionTime) /1000000.0;
				double dy = dragLastPoint.Y - itemPosition.Y;
				// dy is the start position minus the end position. The motion timer subtracts
				// dragSpeed, so the content keeps moving the same way.
				dragSpeed = (int)(dy/delta)/10;
				motionTimer.Enabled = true;
				isDragging = false;
				UpdatePosition();
			}
			
			
			startMotionTime = 0;
			isDragging = false;
			CheckBounds();
		}
		
		/// <summary>
		/// Limits the scroll to bounds of the contorl
		/// </summary>
		private void CheckBounds() {
			// When the content fits, scrolling is reset, the content moved back and all motion stops.
			if (container.Height <= this.ClientRectangle.Height) {
				motionTimer.Enabled = false;
				itemPosition = new Point(0,0);
				UpdatePosition();
				return;
			}
			
			// Overscroll at the top sets a negative speed of a quarter of the overshoot, at least
			// 2 in size, which pulls the content back. At Y = -40 the speed is -10.
			if (itemPosition.Y < 0) {
				dragSpeed = itemPosition.Y / 4;
				if (dragSpeed > -2) {
					dragSpeed = -2;
				}
				motionTimer.Enabled = true;
			}
			
			// Overscroll at the bottom uses the mirror rule: a positive speed of at least 2.
			if (itemPosition.Y > container.ClientRectangle.Height - this.ClientRectangle.Height) {
				dragSpeed = -((container.ClientRectangle.Height - this.ClientRectangle.Height - itemPosition.Y) / 4);
				if (dragSpeed < 2) {
					dragSpeed = 2;
				}
				motionTimer.Enabled = true;
			}

		}
		
		/// <summary>
		/// Catching the mouse move event and creating a scrolling motion is needed
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseMove(MouseEventArgs e) {
			if (!isDragging) {
				base.OnMouseMove(e);
			}
			
			if (e.Button == MouseButtons.Left) {
				int y;
				Rectangle rect = container.ClientRectangle;
				// If the container is not initialized, leave the method
				if (!rect.IsEmpty) {
					// If the container's height is less or equal to this control's height, there is no reason to scroll, so leave the method
					if (container.ClientRectangle.Height < this.ClientRectangle.Height) {
						itemPosition = new Point(0,0);
						UpdatePosition();
						return;
					}
					// If the move distance was grater then 10 px or mouse is already dragging
					if ((Math.Abs(e.Y - dragItem.Y) > 10) || isDragging) {
						// Calculates the container's new position
						y = (this.ClientRectangle.Height - e.Y);
						itemPosition.Y = y - dragStart.Y ;
						// limits the movement bounds
						itemPosition.Y = mcListPanel.Clamp(itemPosition.Y, -(this.Height / 2), container.ClientRectangle.Height - this.ClientRectangle.Height / 2);

						if (lastMoutPosition != itemPosition) {
							UpdatePosition();
							isDragging = true;
							if (startMotionTime == 0) {
								startMotionTime = DateTime.Now.Ticks;
							}
						}
						lastMoutPosition = itemPosition;
					}
				}
			}
		}


		
		
		/// <summary>
		/// Moving the container
		/// </summary>
		/// <param name="e"></param>
		void motionTimer_Tick(object sender, EventArgs e)
		{
			// The speed shrinks by one every 25 ms tick. Below 2 the motion stops and the scroll
			// bar begins to slide away.
			if (Math.Abs(dragSpeed) >= 2) {
				itemPosition.Y -= dragSpeed;
				itemPosition.Y = mcListPanel.Clamp(itemPosition.Y, -(this.Height / 2), container.ClientRectangle.Height - this.ClientRectangle.Height / 2);
				if (dragSpeed > 0) {
					dragSpeed--;
				} else {
					dragSpeed++;
				}
				CheckBounds();
				UpdatePosition();
				return;
			}
			
			motionTimer.Enabled = false;
			scrollMotionTimer.Enabled = true;
		}
		
		/// <summary>
		/// updates the position of the container and restricts the motion to bounds
		/// </summary>
		private void UpdatePosition() {

			UpdateScrollIndicator();
			container.Location = new Point(itemPosition.X, -itemPosition.Y);
			container.Refresh();
		}
		
		/// <summary>
		/// Drawing the scroll bar
		/// </summary>
		private void UpdateScrollIndicator() {
			if (container.Height > this.Height) {
				// The bar length is the visible fraction of the panel. With a 200 px panel and 800
				// px of content the bar is 50 px long and moves Y/4.
				float barLen = ((float)this.ClientRectangle.Height/container.Height) * this.ClientRectangle.Height;
				float barLoc = itemPosition.Y * ((float)this.ClientRectangle.Height/container.Height);
				scroller.Visible = true;
				scroller.BringToFront();
				scroller.Left = this.ClientRectangle.Width - ScrollIndicatorWidth;
				scroller.Top = (int)barLoc;
				scroller.Width = ScrollIndicatorWidth;
				scroller.Height = (int)barLen;
			}
			else {
				scroller.Visible = false;
			}
			// Any scroll update stops the slide-away, so the bar returns to its place while the
			// content moves.
			scrollMotionTimer.Enabled = false;
		}
		
		void scrollMotionTimer_Tick(object sender, EventArgs e)
		{
			// Slides the bar one pixel per tick until it leaves the right edge.
			scroller.Left += 1;
			if(scroller.Left > this.Width) {
				scrollMotionTimer.Enabled = false;
			}
		}
		
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			UpdateScrollIndicator();
			// Layout is delayed 200 ms after a resize, so a series of resizes causes only one
			// layout.
			reorganizeTimer.Interval = 200;
			reorganizeTimer.Enabled = true;
		}

		
		void reorganizeTimer_Tick(object sender, EventArgs e)
		{
			LayoutItems();
		}
		
		
		public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
		{
			if(value.CompareTo(max) > 0)
				return max;
			if(value.CompareTo(min) < 0)
				return min;
			return value;
		}
	}
}
