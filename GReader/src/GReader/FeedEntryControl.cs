/*
 * Draws one feed entry as a list row or a grid tile. It renders into an offscreen bitmap and keeps
 * cloned copies keyed by the pushed, checked and enabled states, so repaints of a state it has
 * already seen are a single blit. Assigning Entry subscribes to the entry's Changed event and, in
 * list view, measures the title and info text to size the row. Property setters and entry changes
 * drop the cache so the next paint renders again. A mouse press shows the pushed look at once, and
 * a 400 ms timer started on release clears it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using GoogleReader.NET;
using brariZa;
using brariZa.Misc;


namespace GReader
{
	/// <summary>
	/// Drawing is fully custom: OnPaintBackground does nothing and OnPaint covers the whole client
	/// area from the cache or a fresh render.
	/// </summary>
	public class FeedEntryControl : mcListPanelControl
	{
		StringFormat sf = new StringFormat();

		// fonts
		Font         _fontSmall		= new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular);	
		/// <summary>
		/// Used in place of _font for list-view titles that mcTools.ContainsAssianCharacters
		/// reports true for.
		/// </summary>
		Font		 _fontCN        = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
		
		// caching
		Hashtable 	 _offScr        = new Hashtable();                      
			
		// _pushed
		bool		 _pushed        = false;
		/// <summary>
		/// Works as a one-shot timer: OnMouseUp enables it and the tick disables it, so the pushed
		/// look lasts about 400 ms after release.
		/// </summary>
		Timer        _unPushTimer   = new Timer();
		
		// size
		Size         lastSize       = new Size();
		
		// colors 
		Color        _tileBackColor = Color.FromArgb(200, 200, 200);
		Color        _backColor     = Color.White;
		Color        _foreColor     = Color.Black;
		Brush        _foreBrush     = new SolidBrush(Color.Black);		
		Color        _infoColor     = Color.Black;
		Brush        _infoBrush     = new SolidBrush(Color.Black);
		Color        _separatorColor= Color.LightGray;
		Pen          _separatorPen  = Pens.LightGray;
		Color        _backColorPushed=Color.LightGray;
		
		// icons
	    private static Bitmap _icon_starred_enabled     = null;
		/// <summary>
		/// Static, so every instance shares one copy, loaded by the first Init call.
		/// </summary>
		private static Bitmap _icon_like_enabled        = null;
		private static Bitmap _icon_shared_enabled      = null;
		private static Bitmap _icon_starred_disabled    = null;
		private static Bitmap _icon_like_disabled       = null;
		private static Bitmap _icon_shared_disabled     = null;
		/// <summary>
		/// When true, assigning Entry requests a teaser image sized to the control, and grid
		/// painting draws it.
		/// </summary>
		private bool          _loadTileImages           = false;
		
		// item
		mcMenuItem	 _item	        = new mcMenuItem();
		Font         _font          = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Regular);
		Bitmap       _image				= null;
		Bitmap		 _imagePushed			= null;
		Rectangle	 _bitmapRect= Rectangle.Empty;
		Rectangle	 _bitmapPushedRect= Rectangle.Empty;
		
		// FeedEntry
		FeedEntry 	 _entry			= null;
		
		// offscreen bitmap
		Bitmap       _offScrBmp     = null;
				
		public delegate void VoidDelegate();
		#region ctl
		/// <summary>
		/// Height 1 is a placeholder meaning "not sized yet": OnResize and OnPaint skip their work
		/// while Height is 1 or less.
		/// </summary>
		public FeedEntryControl()
		{
			InitializeComponent();
			
			// set an initial height - controls just wont do 0!!
			this.Height = 1;
						
			this.Disposed += new EventHandler(FeedEntryControl_Disposed);
			_unPushTimer.Enabled = false;
			_unPushTimer.Interval = 400;
			_unPushTimer.Tick += new EventHandler(_unPushTimer_Tick);
			Init();
		}
		
		void _unPushTimer_Tick(object sender, EventArgs e)
		{
			_unPushTimer.Enabled = false;
			_pushed = false;
			Refresh();
		}
	        /// <summary>
	        /// This constructor does not set the placeholder height, so the control keeps the
	        /// designer size of 230x66 from InitializeComponent.
	        /// </summary>
	        public FeedEntryControl(mcMenuItem item)
	        {
		        InitializeComponent();
		        this.Disposed += new EventHandler(FeedEntryControl_Disposed);
				_unPushTimer.Interval = 400;
				_unPushTimer.Tick += new EventHandler(_unPushTimer_Tick);
		        Init();
				Item = item;
	        }
	        
		/// <summary>
		/// Runs after disposal. It stops the timer, frees the cached bitmaps and fonts, and
		/// detaches from the entry's Changed event so the entry stops calling into this control.
		/// </summary>
		void FeedEntryControl_Disposed(object sender, EventArgs e)
		{
			if (_unPushTimer!=null)
			{
				_unPushTimer.Tick     -= new EventHandler(_unPushTimer_Tick);
				_unPushTimer.Enabled   = false;
				_unPushTimer.Dispose();
			}
			if (_offScr!=null)
				ClearOffScreenCache();
			if (_entry!=null)
				_entry.Changed -= new FeedEntry.ChangedEventHandler(Entry_Changed);
			if (_font!=null)
				_font.Dispose();
			if (_fontSmall!=null)
				_fontSmall.Dispose();
			if (_fontCN!=null)
				_fontCN.Dispose();
			if (_offScrBmp!=null)
				_offScrBmp.Dispose();			
				
			Tag = null;
			GC.Collect();
		}
		void Init()
		{
			// Each icon loads only while its static field is null, so later instances reuse the
			// bitmaps.
			if (_icon_starred_enabled==null)
				_icon_starred_enabled = mcTools.LoadFromResource("GReader.Resources.icon_starred_enabled.png");
	        if (_icon_like_enabled==null)
	        	_icon_like_enabled = mcTools.LoadFromResource("GReader.Resources.icon_like_enabled.png");
	        if (_icon_shared_enabled==null)
	        	_icon_shared_enabled = mcTools.LoadFromResource("GReader.Resources.icon_shared_enabled.png");
	        if (_icon_starred_disabled==null)
	        	_icon_starred_disabled = mcTools.LoadFromResource("GReader.Resources.icon_starred_disabled.png");
	        if (_icon_like_disabled==null)
	        	_icon_like_disabled = mcTools.LoadFromResource("GReader.Resources.icon_like_disabled.png");
	        if (_icon_shared_disabled==null)
	        	_icon_shared_disabled = mcTools.LoadFromResource("GReader.Resources.icon_shared_disabled.png");	        
		}
		/// <summary>
		/// Work happens only when the size really changed and the height is past the placeholder;
		/// otherwise base.OnResize is not called. SetHeight may change Height, which raises this
		/// handler again with the new size.
		/// </summary>
		protected override void OnResize(EventArgs e) 
		{
			if (lastSize!=this.Size && this.Height>1)
			{
				this.ClearOffScreenCache();
				base.OnResize(e);
			
				if (this.Entry!=null)
					this.SetHeight();
			}
			lastSize = this.Size;
		}		
	        #endregion
	        #region props
		/// <summary>
		/// Hides the base Tag so that assigning it drops the cache and repaints immediately.
		/// </summary>
		public new object Tag 
		{
			get 
			{ 
				return base.Tag; 
			}
			set
			{
				base.Tag = value;
				this.ClearOffScreenCache();
				this.Invalidate();
				this.Refresh();
			}
		}	
		public bool LoadTileImages
		{
			get 
			{ 
				return _loadTileImages; }
			set 
			{ 
				_loadTileImages = value; }
		}				
		/// <summary>
		/// Disposes every cached clone and the working bitmap. It nulls the working bitmap so the
		/// next paint allocates one at the current client size.
		/// </summary>
		void ClearOffScreenCache()
		{
			foreach (object o in _offScr.Values)
				if (o is Bitmap)
					((Bitmap)o).Dispose();
			if (_offScr!=null)
				_offScr.Clear();
			if (_offScrBmp!=null)
				_offScrBmp.Dispose();				
			_offScrBmp = null;
		}
		public Color TileBackColor
		{
			get 
			{
				return _tileBackColor;
			}
			set 
			{
				_tileBackColor = value;
			}
		}		
	        /// <summary>
	        /// Kept in a field of its own rather than on the base control. It fills the list-view
	        /// background and is the shadow colour of grid-view text.
	        /// </summary>
	        public override Color BackColor
	        {
		        set 
		        {
			        _backColor = value; 
			        ClearOffScreenCache();
		        }
		        get 
		        { 
			        return _backColor; 
		        }
	        }	
	        public override Color ForeColor
	        {
		        set 
		        {
			        _foreColor = value; 
			        // A new brush is made on each assignment; OnPaint draws the title with it.
			        _foreBrush = new SolidBrush(value);
			        ClearOffScreenCache();
		        }
		        get 
		        { 
			        return _foreColor; 
		        }
	        }
		public Color InfoColor
	        {
		        set 
		        {
			        _infoColor = value; 
			        _infoBrush = new SolidBrush(value);
			        ClearOffScreenCache();
		        }
		        get 
		        { 
			        return _infoColor; 
		        }
	        }	
		public Color SeparatorColor
	        {
		        set 
		        {
			        _separatorColor = value; 
			        _separatorPen = new Pen(value);
			        ClearOffScreenCache();
		        }
		        get 
		        { 
			        return _separatorColor; 
		        }
	        }	
	        public Color BackColorPushed
	        {
		        set
		        {
			        _backColorPushed = value;
			        ClearOffScreenCache();
		        }
		        get
		        {
			        return _backColorPushed;
		        }
	        }	
	        public mcMenuItem Item
		{
			get { return _item; }
			set { _item = value; }
		}	
		/// <summary>
		/// Stored on the menu item, which is also where OnPaint reads Checked to build its cache
		/// key.
		/// </summary>
		public bool Checked
		{
			get 
			{
				return _item.Checked;
			}
			set 
			{
				_item.Checked = value;
				ClearOffScreenCache();
			}			
		}
		public mcMenuItemType CheckType
		{
			get 
			{
				return _item.MenuItemType;
			}
			set 
			{
				_item.MenuItemType = value;			
				ClearOffScreenCache();
			}			
		}			
		public Font Font
		{
			get 
			{ 
				return _font; 
			}
			set 
			{ 
				_font = value; 
				ClearOffScreenCache();
			}
		}	
		public Bitmap Image
		{
			get
			{
				return _image;
			}
			set 
			{
				_image = value;
				ClearOffScreenCache();
			}
		}	
		public Bitmap ImagePushed
		{
			get
			{
				return _imagePushed;
			}
			set 
			{
				_imagePushed = value;
			}
		}				
		public Rectangle BitmapRect
		{
			get
			{
				return _bitmapRect;
			}
			set 
			{
				_bitmapRect = value;
			}
		}		
	        public Rectangle BitmapRectPushed
		{
			get
			{
				return _bitmapPushedRect;
			}
			set 
			{
				_bitmapPushedRect = value;
			}
		}	
		/// <summary>
		/// Left empty so the background is not erased first; OnPaint clears the full offscreen
		/// bitmap itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) 
		{}	
		/// <summary>
		/// Falls back to "Untitled" when the title is null or empty. Entry must be set before this
		/// is read.
		/// </summary>
		string TextContent
		{
			get 
			{
				string text = !string.IsNullOrEmpty(Entry.Title) ? Entry.Title:"Untitled";
				return text;
			}	
		}	        
		public FeedEntry Entry
		{
			get 
			{ 
				return _entry;
			}
			set 
			{ 
				// The control stops listening to the entry it showed before.
				if (_entry!=null)
					_entry.Changed -= new FeedEntry.ChangedEventHandler(Entry_Changed);
				_entry = value;

				// Requests the teaser image at the current control size, e.g. 230x66.
				if (_loadTileImages)
					_entry.GetTeaserImage(this.Size);
				
				// Removing before adding keeps at most one subscription, even when the same entry
				// is assigned again.
				Entry.Changed -= new FeedEntry.ChangedEventHandler(Entry_Changed);
				Entry.Changed += new FeedEntry.ChangedEventHandler(Entry_Changed);

				SetHeight();
			}
		}		
		/// <summary>
		/// Built from the entry's flags. Example: Published equal to DateTime.MaxValue (the date is
		/// skipped), source title "News", Like and Shared true, UnreadCount -1 (the count is
		/// skipped) gives "News - liked - shared".
		/// </summary>
		public string InfoText
		{
			get 
			{
				string text = "";
				
				if (_entry.Published!=DateTime.MaxValue)
					text += _entry.Published.ToShortDateString() + " ";
				text += _entry.EntrySource.Title;
				
				if (_entry.Like)
		        	text += " - liked";
				if (_entry.Starred)
					text += " - starred";
				if (_entry.Shared)
					text += " - shared";
				if (_entry.UnreadCount>=0)
					text += string.Format("{0} unread", Entry.UnreadCount);
				
				return text;
			}	
		}		
		/// <summary>
		/// Only list view is resized; grid tiles keep their size. Text is measured against the
		/// client rectangle, so wrapping and therefore height depend on the current width.
		/// </summary>
		void SetHeight()
		{
			if (ViewingType==mcListPanel.ViewType.List)
			{
				using (Graphics g = CreateGraphics())
				{
					Size szText = Size.Empty;
					Size szInfo = Size.Empty;
	
					if (!string.IsNullOrEmpty(TextContent))
						szText = Gdi.MeasureString(g, TextContent, this.ClientRectangle, _font);
					if (!string.IsNullOrEmpty(InfoText))
						szInfo = Gdi.MeasureString(g, InfoText, this.ClientRectangle, _fontSmall);
	
					// The 2 × small font size gap matches the offset OnPaint puts above the title
					// for the info line. Example: title 14 px, info 10 px, small font 7 → 14 + 10
					// + 14 + 5 = 43.
					if (!szText.IsEmpty || szInfo.IsEmpty)
						this.Height = szText.Height + szInfo.Height + (int)_fontSmall.Size*2 + 5;

					// if we set a new height there might be existing offscreen bitmaps - clear them
				  	ClearOffScreenCache();				
				}
			}
		}
		#endregion
		
		/// <summary>
		/// On a cache hit the stored bitmap is blitted. Otherwise the current state is rendered
		/// into _offScrBmp, blitted, and a clone is stored under the state key. Any exception is
		/// logged and that paint is dropped.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{				
			Rectangle clRect = this.ClientRectangle;

			try
			{
				// dont draw if we dont have any height!
				if (!this.Visible || this.Height<=1)
					return;
				
				// do we have an offscreen bitmap to paint ?
				string hash = String.Format("{0}{1}{2}", _pushed.ToString(), Item.Checked.ToString(), Enabled.ToString());
				// The key joins three bools, e.g. "FalseTrueTrue" for not pushed, checked and
				// enabled, so at most eight images are cached.
				if (_offScr.ContainsKey(hash))
				{
					e.Graphics.DrawImage((Bitmap)_offScr[hash],0,0);
				}
				else
				{					
					// we dont have offscreen available - paint and cache it!
					if (_offScrBmp==null)
						_offScrBmp = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

					// The working bitmap is reused for every state render and cleared first, so
					// nothing from the previous state remains.
					using(Graphics osbmpg = Graphics.FromImage(_offScrBmp))
					{
						// paint to offscreen bitmap - depends on pushed state
						Rectangle rect = Rectangle.Empty;
						Bitmap bmp = null;
						// The pushed state uses the pushed image, rectangle and background in both
						// views.
						if (!_pushed)
						{
							rect = _bitmapRect;
							bmp = _image;
							if (this.ViewingType==mcListPanel.ViewType.List)
								osbmpg.Clear(_backColor);
							else
								osbmpg.Clear(_tileBackColor);
						}	
						else
						{
							rect = _bitmapPushedRect;
							bmp = _imagePushed;
							osbmpg.Clear(_backColorPushed);
						}
							
						if (this.ViewingType==mcListPanel.ViewType.List)
						{
							// The source rectangle is copied at its own size, right-aligned and
							// centred vertically. Example: 230x66 control, 16x16 rect → drawn at x
							// 214, y 25.
							if (bmp!=null && rect!=Rectangle.Empty)
								osbmpg.DrawImage(bmp,	new Rectangle(ClientRectangle.Width-rect.Width, ClientRectangle.Height/2-rect.Height/2, rect.Width, rect.Height),	rect,GraphicsUnit.Pixel);
						
							// Moves the title down by twice the small font size (14 px at 7 pt),
							// leaving room for the info line drawn at 0,0.
							clRect.Y += (int)_fontSmall.Size*2;
							if (!mcTools.ContainsAssianCharacters(TextContent))
								osbmpg.DrawString(TextContent, _font, _foreBrush, clRect);
							else
								osbmpg.DrawString(TextContent, _fontCN, _foreBrush, clRect);
								
							osbmpg.DrawString(InfoText, _fontSmall, _infoBrush, 0, 0);
							// Draws the separator along the bottom pixel row.
							osbmpg.DrawLine(_separatorPen, 0, ClientRectangle.Height-1, 
								ClientRectangle.Width, ClientRectangle.Height-1);
						}
						else if (this.ViewingType==mcListPanel.ViewType.Grid)
						{
							// draw teaser image
							
							// dont draw teaser image if a menu item is currently pushed - it will not look comfortable
							if (Entry.TeaserImage!=null && !_pushed && this._loadTileImages)
							   	osbmpg.DrawImage(Entry.TeaserImage, ClientRectangle.Width-Entry.TeaserImage.Width, 
									ClientRectangle.Height-Entry.TeaserImage.Height);
							
							
							// Measured on the offscreen graphics so the layout boxes below match
							// the fonts actually drawn.
							Size szInfo = string.IsNullOrEmpty(InfoText) ? new Size(0,0) : Gdi.MeasureString(osbmpg, InfoText, ClientRectangle, _fontSmall);
							Size szText = string.IsNullOrEmpty(TextContent) ? new Size(0,0) : Gdi.MeasureString(osbmpg, TextContent, ClientRectangle, _font);
							
							// Each text is drawn first in the background colour, offset 1 px right
							// and down, as a shadow. The title sits 5 px below the info line.
							osbmpg.DrawString(InfoText, _fontSmall,	new SolidBrush(_backColor), new Rectangle(1,1, szInfo.Width, szInfo.Height));
							osbmpg.DrawString(TextContent, _font, new SolidBrush(_backColor), new Rectangle(1,szInfo.Height+5+1, szText.Width, szText.Height));							
							
							osbmpg.DrawString(InfoText, _fontSmall,	_infoBrush, new Rectangle(0,0, szInfo.Width, szInfo.Height));
							osbmpg.DrawString(TextContent, _font, _foreBrush, new Rectangle(0,szInfo.Height+5, szText.Width, szText.Height));

							
						}
					}
					// paint offscreen image
					if (_offScrBmp!=null)
					{
						e.Graphics.DrawImage(_offScrBmp, 0, 0);
						// A clone is cached because _offScrBmp is redrawn for the next state. The
						// cache owns the clone, and ClearOffScreenCache disposes it.
						_offScr.Add(hash, _offScrBmp.Clone());
					}
				}
			}
			catch (Exception ex)
			{
				mcTools.LogError(string.Format("FeedEntryControl::OnPaint thrown : {0}\r\n{1}", ex.Message, ex.StackTrace), false, false);
				return;
			}
		}
		/// <summary>
		/// Refresh paints the pushed look synchronously, before base raises MouseDown to any
		/// handlers.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) 
		{ 
			_pushed = true;
			Refresh();
			base.OnMouseDown(e); 
		}
		/// <summary>
		/// Pushed is not cleared here; the timer tick clears it and repaints.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) 
		{ 	
			_unPushTimer.Enabled = true;
			base.OnMouseUp(e); 
		}
	        #region EntryEvents
		void Entry_Changed(object sender, string action)
		{
			try
            {
                // Changed may be raised off the UI thread; it is handled again on the UI thread, where
                // the cache is cleared and painted, and a control disposed in the meantime is ignored.
                if (this.InvokeRequired)
                    this.Invoke(new FeedEntry.ChangedEventHandler(Entry_Changed), sender, action);
                else
                {
                    // The entry's title and flags feed every cached state, so all of them are
                    // dropped rather than only the current one.
                    ClearOffScreenCache();
                    this.Invalidate();
                }
			}
            catch (System.ObjectDisposedException) { }
            catch (Exception ex)
            {
                mcTools.LogError(String.Format("FeedEntryControl::Entry_Changed thrown : {0}\r\n{1}", ex.Message, ex.StackTrace), false, false);
            }
		}
		#endregion
        #region Designer generated code
		/// <summary>
		/// Disposes the designer components; base.Dispose then raises Disposed, which runs
		/// FeedEntryControl_Disposed for the remaining cleanup.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Sets DPI auto-scaling from a 96 DPI design base and a default size of 230x66.
		/// </summary>
		private void InitializeComponent()
		{ 
			this.SuspendLayout();
			// 
			// FeedEntryControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode       = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Name           = "FeedEntryControl";
			this.Size           = new System.Drawing.Size(230, 66);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
}
}
