/*
 * Shows a tree of mcMenuItems one level at a time in an mcListPanel over the form's background.
 * The top level is filled on first activation. An item's PopupSubItems replaces the list with its
 * sub-items and remembers where Back leads, and each fill redraws a white rounded backdrop behind
 * the list. Clicking an item stores it in SelectedItem and, with CloseOnSelection, closes with
 * DialogResult OK. The X button or a click on the form closes with Abort unless OK was set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using brariZa.Misc;

namespace brariZa {
	public class mcMenu:mcForm {
		private brariZa.Misc.mcMenuItems menu = new brariZa.Misc.mcMenuItems();
		public mcMenuItems Items {
			get { return menu; }
			set { menu = value; }
		}
		
		private bool closeOnSelection = true;
		public bool CloseOnSelection {
			get { return closeOnSelection; }
			set { closeOnSelection = value; }
		}
		
		private mcMenuItem MenuItem = null;
		public mcMenuItem SelectedItem {
			get { return MenuItem; }
			set { MenuItem = value; }
		}
			
			
		private System.ComponentModel.IContainer components = null;
		private brariZa.BaseConntrols.mcToolbar toolbar;
		private mcButton closeButton;
		private mcButton backButton;
		private mcListPanel menuList;
		/// <summary>
		/// The item whose SubItems form the level above the one shown; null sends Back to the top
		/// level.
		/// </summary>
		private mcMenuItem prevItem = null;
		private bool alreadyOpened;
		/// <summary>
		/// The dimmed background as it was before the first backdrop was drawn on it.
		/// </summary>
		private Bitmap plainBackground;

		public mcMenu() : base () {
			InitializeComponent();
			
			DialogResult = DialogResult.Abort;
			// The wait cursor stays until FillItemsArray resets it.
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			TransparentBackground = true;
			TransparentBackgroundLightness = 50;
			Closing += new System.ComponentModel.CancelEventHandler(form_Closing);
			menu.ItemAdded += new EventHandler(menu_ItemAdded);
			menu.ItemRemoved += new EventHandler(menu_ItemRemoved);
		}


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
				if (plainBackground != null)
					plainBackground.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.menuList = new brariZa.mcListPanel();
			this.toolbar = new brariZa.BaseConntrols.mcToolbar();
			this.closeButton = new brariZa.mcButton();
			this.backButton = new brariZa.mcButton();
			this.toolbar.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuList
			// 
			this.menuList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.menuList.Location = new System.Drawing.Point(14, 39);
			this.menuList.Name = "menuList";
			this.menuList.Size = new System.Drawing.Size(212, 261);
			this.menuList.TabIndex = 1;
			// 
			// toolbar
			// 
			this.toolbar.BackColor = System.Drawing.Color.Black;
			this.toolbar.Controls.Add(this.closeButton);
			this.toolbar.Controls.Add(this.backButton);
			this.toolbar.Dock = System.Windows.Forms.DockStyle.Top;
			this.toolbar.Location = new System.Drawing.Point(0, 0);
			this.toolbar.Name = "toolbar";
			this.toolbar.Size = new System.Drawing.Size(240, 31);
			// 
			// closeButton
			// 
			this.closeButton.Alpha = ((uint)(0u));
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this.closeButton.ForeColor = System.Drawing.Color.White;
			this.closeButton.IsToggleButton = false;
			this.closeButton.Location = new System.Drawing.Point(212, 3);
			this.closeButton.Name = "closeButton";
			this.closeButton.NormalImageShow = true;
			this.closeButton.Pushed = false;
			this.closeButton.Size = new System.Drawing.Size(25, 23);
			this.closeButton.TabIndex = 4;
			this.closeButton.Text = "X";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// backButton
			// 
			this.backButton.Alpha = ((uint)(0u));
			this.backButton.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this.backButton.ForeColor = System.Drawing.Color.White;
			this.backButton.IsToggleButton = false;
			this.backButton.Location = new System.Drawing.Point(3, 3);
			this.backButton.Name = "backButton";
			this.backButton.NormalImageShow = true;
			this.backButton.Pushed = false;
			this.backButton.Size = new System.Drawing.Size(50, 23);
			this.backButton.TabIndex = 3;
			this.backButton.Text = "<<Back";
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// mcMenu
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(240, 320);
			this.ControlBox = false;
			this.Controls.Add(this.toolbar);
			this.Controls.Add(this.menuList);
			this.MinimizeBox = false;
			this.Name = "mcMenu";
			this.Text = "mcMenu";
			this.Load += new System.EventHandler(this.mcMenu_Load);
			this.Click += new System.EventHandler(this.mcMenu_Click);
			this.toolbar.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		void form_Closing(object sender, System.ComponentModel.CancelEventArgs e) {			
			foreach (brariZa.SmoothListBox.mcMenuItemControl m in menuList.Items) {
				m.Dispose();
			}
			menuList.Items.Clear();
			System.GC.Collect();
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// OnActivated runs on every activation; the flag fills the top level only the first
			// time.
			if (!alreadyOpened) {
				alreadyOpened = true;
				prevItem = null;
				FillItemsArray(menu);
			}
		}
		
		
		void mcMenu_Load(object sender, EventArgs e) {
			
		}
		
		void menu_ItemAdded(object sender, EventArgs e) {
			
		}
		
		void menu_ItemRemoved(object sender, EventArgs e) {
			
		}
		
		void FillItemsArray( brariZa.Misc.mcMenuItems items) {
			// The item controls of the level left are disposed, not only taken out of the list.
			Control[] oldItems = new Control[menuList.Items.Count];
			menuList.Items.CopyTo(oldItems, 0);
			menuList.Items.Clear();
			foreach (Control oldItem in oldItems) { oldItem.Dispose(); }

			menuList.SuspendLayout();
			
			foreach (brariZa.Misc.mcMenuItem i in items) {
				brariZa.SmoothListBox.mcMenuItemControl item = new brariZa.SmoothListBox.mcMenuItemControl(i);
				item.PopupSubItems += new EventHandler(item_PopupSubItems);
				item.Click += new EventHandler(item_Click);
				menuList.AddItem(item);
			}
			Cursor.Current = System.Windows.Forms.Cursors.Default;
			if (items.Equals(menu)) {
				backButton.Visible = false;
			}
			else {
				backButton.Visible = true;
			}
			// AddItem only hides each item and schedules a layout. Flip lays them out now and
			// scrolls to the top, so ItemsHeight below is current.
			menuList.Flip(Direction.Up,false);
			menuList.Left = this.ClientRectangle.X + 10;
			menuList.Width = this.ClientRectangle.Width - 20;
			menuList.ResumeLayout();
			// A short list shrinks to fit its items and is centred vertically; a longer one fills
			// the form below the toolbar again, as laid out.
			if (menuList.ItemsHeight < this.Height - 30) {
				// For example, a 320 px form with 200 px of items: 200 < 290, so Height is 200 and
				// Top is 160 - 100 = 60.
				menuList.Height = menuList.ItemsHeight;
				menuList.Top = this.Height / 2 - menuList.ItemsHeight / 2;
			}
			else {
				// With the designer sizes this gives Top 31 + 8 = 39 and Height 320 - 39 - 20 =
				// 261.
				menuList.Top = toolbar.Bottom + 8;
				menuList.Height = this.ClientSize.Height - menuList.Top - 20;
			}
			
			DrawMenu();
		}
		
		void DrawMenu() {
			using(Graphics g = Graphics.FromImage(Background)) {
				// Each level's backdrop is drawn on the plain dimmed background, so an earlier
				// level's larger backdrop goes.
				if (plainBackground == null)
					plainBackground = (Bitmap)Background.Clone();
				else
					g.DrawImage(plainBackground, 0, 0);
				Rectangle rect = menuList.Bounds;
				// The corner diameter is the first item's height, or 30 when the list is empty,
				// made even so the offset is exact. An item 25 px high gives size 24 and offset
				// 12, so the backdrop reaches 12 px above and below the list, with circles
				// rounding its corners.
				int size = 30;
				if (menuList.Items != null && menuList.Items.Count > 0) {
					size = menuList.Items[0].Height;
				}
				if (size % 2 != 0) {
					size--;
				}
				int offset = size / 2;
				g.FillRectangle(Brushes.White,new Rectangle(rect.X + offset, rect.Y - offset, rect.Width - size, rect.Height + size +1));
				g.FillEllipse(Brushes.White,rect.X, rect.Y - offset, size, size);
				g.FillEllipse(Brushes.White,rect.Right - size, rect.Y - offset, size, size);
				g.FillEllipse(Brushes.White,rect.X, rect.Bottom - offset, size, size);
				g.FillEllipse(Brushes.White,rect.Right- size, rect.Bottom - offset, size, size);
			}
		}

		void item_Click(object sender, EventArgs e) {
			if (sender is brariZa.SmoothListBox.mcMenuItemControl) {
				// SelectedItem is recorded even when the form stays open.
				MenuItem = ((brariZa.SmoothListBox.mcMenuItemControl)sender).Item;
				
				if (!closeOnSelection) {
					return;
				}

				this.DialogResult = DialogResult.OK;
				// An item that is more than a plain choice (it checks, edits or cycles) waits half a
				// second before the form closes, so its new state shows.
				if (((brariZa.SmoothListBox.mcMenuItemControl)sender).Item.MenuItemType != mcMenuItemType.None) { System.Threading.Thread.Sleep(500); }
				
			}
			Close();
		}

		void item_PopupSubItems(object sender, EventArgs e) {
			if (sender is brariZa.SmoothListBox.mcMenuItemControl) {
				// The clicked item's Parent is stored so Back returns to the level that contains
				// the clicked item.
				prevItem = ((brariZa.SmoothListBox.mcMenuItemControl)sender).Item.Parent;
				FillItemsArray(((brariZa.SmoothListBox.mcMenuItemControl)sender).Item.SubItems);
			}
		}

		void backButton_Click(object sender, EventArgs e) {
			if (prevItem != null) {
				FillItemsArray( prevItem.SubItems );
				// The next Back climbs one level higher.
				prevItem = prevItem.Parent;
			}
			else {
				FillItemsArray( menu );
			}
		}

		void closeButton_Click(object sender, EventArgs e) {
			Close();
		}
		
		/// <summary>
		/// A click on the form outside its controls closes the menu.
		/// </summary>
		void mcMenu_Click(object sender, EventArgs e) {
			Close();
		}
	}
}
