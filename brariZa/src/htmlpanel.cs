/*
 * Renders a small subset of HTML into an off-screen bitmap and shows it in a control that scrolls
 * by dragging and zooms by gesture. Setting Text runs Recreate, which calls Tokenize to split the
 * markup into word and tag tokens, then CreateBitmapsInMemory to lay them out, then RenderText to
 * draw them into m_bitmap. OnPaint copies that bitmap, offset by the scroll value, through a back
 * buffer. Image URLs found while tokenizing are queued and fetched one at a time by a timer, and
 * each arriving image triggers a new layout. The static m_bypassCalc flag gates layout and
 * drawing: both run only while it is set, and each clears it when it finishes.
 */
namespace brariZa
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	using System.IO;
	using System.Drawing.Imaging;
	using Misc;

	public class HTMLPanel : mcBaseControl
	{
		/// <summary>
		/// Pixels added to m_endPoint on each update tick; a positive value scrolls down the page.
		/// </summary>
		private int m_scrollBarVelocity;
		private int m_startPointY;
		private int m_startPointX;
		private bool m_mouseMoved;
		/// <summary>
		/// Counts update ticks so that the velocity decays on every second tick only.
		/// </summary>
		private int m_frames;
		/// <summary>
		/// Scroll position in layout pixels that drag and fling move toward; it is copied into the
		/// scroll bar's Value.
		/// </summary>
		private int m_endPoint = 0;
		/// <summary>
		/// Static, so it is shared by every HTMLPanel instance; setting it requests a new layout
		/// and render.
		/// </summary>
		private static bool m_bypassCalc = false;
		/// <summary>
		/// Slide direction: -1 slides left, 1 slides right, 0 means no slide is running.
		/// </summary>
		private int m_side = 0;
		/// <summary>
		/// Horizontal offset at which OnPaint draws the slide snapshot.
		/// </summary>
		private int m_left = 0;
		/// <summary>
		/// Set while one image request is in flight, so that the timer starts no second one.
		/// </summary>
		private bool m_bBusy = false;
		private string m_url = string.Empty;
		private int m_maxClientRectWidth;
		private bool m_breakOnImages = true;
		private bool m_openLinkInBrowser = false;
		private bool m_scrollBarAlwaysVisible = false;
		private double m_startZoom;
		private bool m_disposed;
		/// <summary>
		/// m_bitmap holds the whole rendered page, m_bitmap_broken the 30 by 30 placeholder for
		/// missing images, m_bitmap_buffer the paint back buffer, and m_bitmap_scrap the snapshot
		/// used while sliding.
		/// </summary>
		private Bitmap m_bitmap;
		private Bitmap m_bitmap_broken;
		private Bitmap m_bitmap_buffer;
		private AsyncHttpResponse m_response = null;
		private Bitmap m_bitmap_scrap = null;
		private VScrollBar verticalScroll_afterControlCreated;
		private IContainer m_components;
		private SubclassWindowProc m_interceptMouse = new SubclassWindowProc();
		private List<Token> m_tokens = new List<Token>();
		private System.Windows.Forms.Timer m_updateTimer = new System.Windows.Forms.Timer();
		private System.Windows.Forms.Timer m_slideTimer = new System.Windows.Forms.Timer();
		private System.Windows.Forms.Timer loadImageTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// FIFO queue of absolute image URIs still to be fetched; asyncTimer_Tick takes from the
		/// front.
		/// </summary>
		private List<string> m_urisForImages = new List<string>();

		public HTMLPanel()
		{
			// Reading Handle below forces the window to be created so it can be subclassed to
			// receive zoom gestures; the scroll bar must already exist, because
			// InitializeComponent creates it.
			InitializeComponent();
			this.AutoScaleMode = AutoScaleMode.Dpi;
			verticalScroll_afterControlCreated.ValueChanged += new EventHandler(verticalScroll_ValueChanged);
			m_updateTimer.Enabled = true;
			m_updateTimer.Interval = 50;
			m_updateTimer.Tick += new EventHandler(m_updateTimer_Tick);

			loadImageTimer.Enabled = true;
			loadImageTimer.Interval = 500;
			loadImageTimer.Tick += new EventHandler(this.asyncTimer_Tick);

			m_slideTimer.Enabled = false;
			m_slideTimer.Interval = 50;
			m_slideTimer.Tick += new EventHandler(m_slideTimer_Tick);
			if (m_scrollBarAlwaysVisible == false)
				this.Scrollbar = false;
			this.m_interceptMouse.SubclassHWnd(this.Handle);
			this.m_interceptMouse.ZoomBegin += new SubclassWindowProc.ZoomBeginEventHandler(m_interceptMouse_ZoomBegin);
			this.m_interceptMouse.ZoomEnd += new SubclassWindowProc.ZoomEndEventHandler(m_interceptMouse_ZoomEnd);
			this.m_interceptMouse.Zooming += new SubclassWindowProc.ZoomingEventHandler(m_interceptMouse_Zooming);
		}
		public bool BreakOnImages
		{
			get { return m_breakOnImages; }
			set { m_breakOnImages = value; }
		}
		private Color m_linkColor = Color.Blue;
		/// <summary>The colour of links and their underline
		/// </summary>
		public Color LinkColor
		{
			get { return m_linkColor; }
			set { m_linkColor = value; }
		}
		public bool OpenLinkInBrowser
		{
			get { return m_openLinkInBrowser; }
			set { m_openLinkInBrowser = value; }
		}

		/// <summary>This value indicates whether to show a scroll bar or to have it always hidden
		/// </summary>
		public bool ShowScrollBar
		{
			get { return m_scrollBarAlwaysVisible; }
			set { m_scrollBarAlwaysVisible = value; }
		}

		/// <summary>
		/// Every 500 ms this starts at most one download, tagged with its URI so that the response
		/// handler can find the matching token. When the queue has just been emptied, the same tick
		/// clears m_bBusy and stops the timer; the response handler also clears m_bBusy in its
		/// finally block.
		/// </summary>
		private void asyncTimer_Tick(object sender, EventArgs e)
		{
			if (m_urisForImages.Count > 0)
			{
				if (m_bBusy == false)
				{
					m_bBusy = true;
					this.m_response = new AsyncHttpResponse();
					m_response.Response += new AsyncResponseEventHandler(asyncResponse_Response);
					m_response.AsyncHttpResponseDataObject.Tag = m_urisForImages[0];
					m_response.CallAsyncronous(m_urisForImages[0], AsyncHttpResponse.Method.Get);
					m_urisForImages.RemoveAt(0);
				}
			}

			if (m_urisForImages.Count <= 0)
			{
				if (m_bBusy == true)
				{
					m_bBusy = false;
					this.loadImageTimer.Enabled = false;
				}
			}
		}

		void m_interceptMouse_Zooming(object sender, Point startPoint, Point endPoint)
		{
			// The gesture's percentage change is added to the zoom captured at ZoomBegin and then
			// clamped to between 0.5 and 2.0. Example: a start of 1.0 and a delta of 30 give 1.3;
			// a delta of 150 gives 2.5, which is clamped to 2.0.
			float zoom = (float)(this.m_startZoom + this.m_interceptMouse.GetZoomDeltaPercentual(startPoint, endPoint, this.ClientRectangle) / 100.0);
			this.Zoom = ((zoom > 2.0f) ? 2.0f : ((zoom < 0.5f) ? 0.5f : zoom));
		}

		void m_interceptMouse_ZoomEnd(object sender, Point startPoint, Point endPoint)
		{
		}

		void m_interceptMouse_ZoomBegin(object sender, Point startPoint, Point endPoint)
		{
			this.m_startZoom = this.Zoom;
		}

		public bool IsDisposed
		{
			get { return m_disposed; }
		}	

		/// <summary>The url of the document that is currently rendered
		/// </summary>
		public string Url
		{
			get { return m_url; }
			set
			{
				m_url = value;
			}
		}
		public string BaseUrl
		{
			get
			{
				if (string.IsNullOrEmpty(this.Url))
					return string.Empty;
				return this.Url.Substring(0, this.Url.LastIndexOf('/')) + '/';
			}
		}

		/// <summary>Absolutely the main property of this control, set this to a html doc
		/// And this control will render the html
		/// </summary>
		public string Text
		{
			get { return m_text; }
			set
			{
				// Clears pending image downloads of the old document. Line breaks become spaces,
				// so the tokenizer splits words at them; only tags start new lines.
				m_urisForImages.Clear();
				loadImageTimer.Enabled = false;
				m_bypassCalc = true;
				m_text = value.Replace(Environment.NewLine, " ").Replace("\n", " ").Replace("\r", " ");
				verticalScroll_afterControlCreated.Value = 0;
				m_endPoint = 0;
				verticalScroll_afterControlCreated.Visible = false;
				Recreate(true);
			}
		}
		private float m_zoom = 1.0f;
		private string m_text;

		public float Zoom
		{
			get { return m_zoom; }
			set
			{
				// Font size is 10 times the zoom. Dropping the back buffer and rebuilding without
				// re-tokenizing keeps the tokens and their loaded images.
				try
				{
					m_zoom = value;
					HTMLPanel.m_bypassCalc = true;
					m_bitmap_buffer = null;
					GC.Collect();
					Recreate(false);
				}
				catch (Exception e)
				{
					mcTools.LogError("Line: " + e.Message + " " + e.StackTrace, false, false);
				}
			}
		}

		/// <summary>
		/// Shows a placeholder first, then replaces Text with the body returned by GetResponse, so
		/// the document is tokenized twice.
		/// </summary>
		public void Load(string url)
		{
			this.Url = url;
			this.Text = "Loading url...";
			AsyncHttpResponse response = new AsyncHttpResponse();
			AsyncHttpResponseObject responseObject = response.GetResponse(url, string.Empty, AsyncHttpResponse.Method.Get);
			this.Text = responseObject.Response;
		}

		protected override void OnResize(EventArgs e)
		{
			// The back buffer is dropped so that OnPaint allocates one of the new size. The scroll
			// bar is null until InitializeComponent creates it.
			m_bypassCalc = true;
			this.m_bitmap_buffer = null;
			GC.Collect();
			if (verticalScroll_afterControlCreated != null)
			{
				verticalScroll_afterControlCreated.Value = 0;
				this.Recreate(false);
				this.Invalidate();
			}
			base.OnResize(e);
		}

		private void Recreate(bool tokenize)
		{
			// With an empty client area nothing is built, not even tokens, until a later call
			// arrives.
			if (ClientRectangle.IsEmpty)
				return;
			// Save our bypassCalc counter
			bool cache = m_bypassCalc;
			if (tokenize)
				Tokenize();
			// Recreate my bitmaps
			CreateBitmapsInMemory();
			// restore our bypassCalc
			m_bypassCalc = cache;
			// render the text and set up the scroll bar
			RenderText();
			// invalidate to force Paint
			this.Invalidate();
		}

		/// <summary>
		/// Passes the pending-recalculation flag as the tokenize argument, so it re-tokenizes only
		/// when a rebuild is pending.
		/// </summary>
		public void Initialize() { Recreate(m_bypassCalc); }

		public bool Scrollbar
		{
			get { return this.verticalScroll_afterControlCreated.Visible; }
			set { this.verticalScroll_afterControlCreated.Visible = value; }
		}

		/// <summary>
		/// Lays out the tokens: it gives each word, bullet, rule and image a rectangle in page
		/// coordinates and sums the page height into m_bitmap_length. A word's font, brush, link
		/// and underline state are stamped from the tags that come before it.
		/// </summary>
		private void CreateBitmapsInMemory()
		{
			if (m_disposed)
				return;
			if (m_bypassCalc == false)
				return;
			try
			{
				Rectangle cache = this.ClientRectangle;
				cache.Inflate(-5, -5);
				cache.X = 5;
				cache.Y = 5;
				Graphics gfxScrap = null;
				int width = cache.Width;
				int left = 0;
				int nextLeft = 0;
				int nextleftest = 0;
				int nextRight = 0;
				bool link = false;
				bool underlined = false;
				if (verticalScroll_afterControlCreated.Visible == true)
				{
					width -= verticalScroll_afterControlCreated.Width;
				}
				// The usable width is the client width minus 10 pixels of margin, and also minus
				// the scroll bar's width when the bar is visible.
				m_maxClientRectWidth = width;
				m_bitmap_length = 0;

				// m_bitmap_length was just set to zero, so measuring uses the control's own
				// Graphics.
				if (m_bitmap == null && width > 2 && this.m_bitmap_length > 2)
				{
					m_bitmap = new Bitmap(width + 10, m_bitmap_length);
					gfxScrap = Graphics.FromImage(m_bitmap);
					// Clear the graphics of the bitmap
					gfxScrap.Clear(this.BackColor);
				}
				else
				{
					gfxScrap = this.CreateGraphics();
				}

				if (this.m_bitmap_broken == null)
				{
					m_bitmap_broken = new Bitmap(30, 30);
					Graphics gfxTemp = Graphics.FromImage(m_bitmap_broken);
					gfxTemp.Clear(Color.White);
					gfxTemp.DrawLine(new Pen(Color.Red, 2), 5, 5, 25, 25);
					gfxTemp.DrawLine(new Pen(Color.Red, 2), 25, 5, 5, 25);
					gfxTemp.DrawRectangle(Pens.Gray, 1, 1, 28, 28);
					gfxTemp.Dispose();
				}
				Font f = new Font(FontFamily.GenericSansSerif, 10 * m_zoom, FontStyle.Regular);
				Brush b = new SolidBrush(this.ForeColor);
				int maxY = 0;
				for (int i = 0; i < m_tokens.Count; i++)
				{
					if (m_tokens[i] == null)
						continue;
					if (string.IsNullOrEmpty(m_tokens[i].Text) == false && string.IsNullOrEmpty(m_tokens[i].Tag) == true)
					{
						m_tokens[i].Font = (Font)f.Clone();
						// Spaces are swapped for another character only for measuring; the drawn
						// text keeps its own spaces.
						Size siz = Gdi.MeasureString(gfxScrap, m_tokens[i].Text.Replace(' ', Convert.ToChar(255)), this.ClientRectangle, m_tokens[i].Font);
						siz.Width = siz.Width - 1;
						m_tokens[i].TextBrush = b;
						m_tokens[i].IsInLink = link;
						m_tokens[i].Underlined = underlined;
						if (siz.Height > maxY)
							maxY = siz.Height;
						// Wraps when the word would pass the usable width. Example: width 180,
						// left 150, nextLeft 0 and a word 40 wide give 190 > 180, so the word
						// starts a new line at nextLeft and the page grows by the tallest height
						// seen on the previous line; the new line's height starts at this word's.
						if (left + nextLeft + siz.Width > width)
						{
							// and move to the next line
							left = nextLeft;
							m_bitmap_length += maxY;
							maxY = siz.Height;
						}
						m_tokens[i].ClientRectangle = new Rectangle(left + nextLeft, m_bitmap_length, siz.Width, siz.Height);
						left += siz.Width;
						// Once the line start moves below the bottom of a floated image, its width
						// is taken back out of the indent. Example: a 100 by 80 image at height
						// 200 sets nextLeft to 100 and nextleftest to 280, so text is indented
						// until a line starts below 280.
						if (nextleftest > 0)
						{
							if (m_bitmap_length > nextleftest)
							{
								nextLeft -= nextRight;
								nextleftest = 0;
								nextRight = 0;
							}
						}
					}
					else if (string.IsNullOrEmpty(m_tokens[i].Text) == true && string.IsNullOrEmpty(m_tokens[i].Tag) == false)
					{
						// Tags were lowercased when they were tokenized, so these exact
						// comparisons match. Closing tags flip the style bit with XOR, and each
						// change builds a new Font.
						if (m_tokens[i].Tag == "<b>")
							f = new Font(f.Name, f.Size, f.Style | FontStyle.Bold);
						if (m_tokens[i].Tag == "</b>")
							f = new Font(f.Name, f.Size, f.Style ^ FontStyle.Bold);
						if (m_tokens[i].Tag == "<i>")
							f = new Font(f.Name, f.Size, f.Style | FontStyle.Italic);
						if (m_tokens[i].Tag == "</i>")
							f = new Font(f.Name, f.Size, f.Style ^ FontStyle.Italic);
						if (m_tokens[i].Tag == "<u>")
						{
							m_tokens[i].Underlined = true;
							underlined = true;
						}
						if (m_tokens[i].Tag == "</u>")
						{
							m_tokens[i].Underlined = false;
							underlined = false;
						}
						if (m_tokens[i].Tag == "<s>")
							f = new Font(f.Name, f.Size, f.Style | FontStyle.Strikeout);
						if (m_tokens[i].Tag == "</s>")
							f = new Font(f.Name, f.Size, f.Style ^ FontStyle.Strikeout);
						// The brush reference is shared by every word in the link until the
						// closing tag restores the fore colour.
						if (m_tokens[i].Tag.StartsWith("<a href="))
						{
							b = new SolidBrush(m_linkColor);
							m_tokens[i].IsInLink = true;
							link = true;
						}
						if (m_tokens[i].Tag == "</a>")
						{
							m_tokens[i].IsInLink = false;
							link = false;
							b = new SolidBrush(this.ForeColor);
						}
						// Block tags end the current line: the indent resets and the page grows by
						// the current line height. A list item does this only when text is already
						// on the line.
						if (m_tokens[i].Tag.StartsWith("<p") || m_tokens[i].Tag.StartsWith("<h1") || m_tokens[i].Tag.StartsWith("<div") || m_tokens[i].Tag.StartsWith("<br") || ((m_tokens[i].Tag.StartsWith("<li") && left > 0) || m_tokens[i].Tag.StartsWith("<img")))
						{
							nextLeft = 0;
							left = nextLeft;
							m_bitmap_length += maxY;
						}
						if (m_tokens[i].Tag.StartsWith("<li"))
						{
							// Each list item, on its new line, indents the following text by 30
							// pixels; the bullet is a 7 by 7 dot 20 pixels in, centred on the
							// current line height.
							nextLeft += 30;
							m_tokens[i].ClientRectangle = new Rectangle(left + 20, m_bitmap_length + maxY / 2 - 4, 7, 7);
						}
						// A heading adds 10 pixels and records a full-width rule 1 pixel high,
						// centred in that gap.
						if (m_tokens[i].Tag.StartsWith("<h1"))
						{
							maxY = 10;
							m_bitmap_length += maxY;
							m_tokens[i].ClientRectangle = new Rectangle(0, m_bitmap_length - maxY / 2, width, 1);
						}
						// An image with no bitmap yet reserves 30 by 30 for the placeholder. With
						// BreakOnImages the page grows by the image height; otherwise the image
						// floats left and the following text is indented past it.
						if (m_tokens[i].Tag.StartsWith("<img"))
						{
							maxY = 0;
							left = 0;

							if (m_tokens[i].Image == null)
							{
								m_tokens[i].ClientRectangle = new Rectangle(left + nextLeft, m_bitmap_length, 30, 30);
								if (m_breakOnImages)
								{
									m_bitmap_length += 30;
								}
								else
								{
									nextLeft += 30;
									nextleftest = m_bitmap_length + 30;
									nextRight = 30;
								}
							}
							else
							{
								m_tokens[i].ClientRectangle = new Rectangle(left + nextLeft, m_bitmap_length, m_tokens[i].Image.Width, m_tokens[i].Image.Height);
								if (m_breakOnImages)
								{
									m_bitmap_length += m_tokens[i].Image.Height;

								}
								else
								{
									nextLeft += m_tokens[i].Image.Width;
									nextleftest = m_bitmap_length + m_tokens[i].Image.Height;
									nextRight = m_tokens[i].Image.Width;
								}
							}

						}
					}
				}
				// Adds the last line's height plus one more line as a bottom margin.
				m_bitmap_length += maxY * 2;
				// Clearing m_bitmap makes RenderText allocate a new bitmap of the new height.
				m_bitmap = null;
				GC.Collect();
				gfxScrap.Dispose();
				m_bypassCalc = false;
			}
			catch (Exception e)
			{
				mcTools.LogError(e.Message + " " + e.StackTrace, false, false);
			}
			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Runs only after a layout: it needs m_bitmap to be null and a height of more than 2;
		/// otherwise it returns and leaves m_bypassCalc set.
		/// </summary>
		private void RenderText()
		{
			if (m_disposed)
				return;
			if (!m_bypassCalc)
				return;
			try
			{
				Graphics gfxScrap = null;
				if (m_bitmap == null && this.ClientRectangle.Width > 2 && this.m_bitmap_length > 2)
				{
					m_bitmap = new Bitmap(this.ClientRectangle.Width, m_bitmap_length);
					gfxScrap = Graphics.FromImage(m_bitmap);
					// Clear the graphics of the bitmap
					gfxScrap.Clear(this.BackColor);
				}
				else
					return;
				foreach (Token item in m_tokens)
				{
					if (item == null)
						continue;
					if (string.IsNullOrEmpty(item.Text) == false && string.IsNullOrEmpty(item.Tag) == true)
					{
						gfxScrap.DrawString(item.Text, item.Font, item.TextBrush, item.ClientRectangle.Left, item.ClientRectangle.Top);
						if (item.IsInLink)
						{

							// Link words get an underline in the link colour along the bottom of
							// their rectangle; <u> text gets one in the fore colour.
							gfxScrap.DrawLine(new Pen(m_linkColor), item.ClientRectangle.Left, item.ClientRectangle.Bottom, item.ClientRectangle.Right, item.ClientRectangle.Bottom);
						}
						if (item.Underlined)
						{
							gfxScrap.DrawLine(new Pen(this.ForeColor), item.ClientRectangle.Left, item.ClientRectangle.Bottom, item.ClientRectangle.Right, item.ClientRectangle.Bottom);
						}

					}
					else if (string.IsNullOrEmpty(item.Text) == true && string.IsNullOrEmpty(item.Tag) == false)
					{
						if (item.Tag.StartsWith("<li"))
						{
							gfxScrap.FillEllipse(new SolidBrush(this.ForeColor), item.ClientRectangle);
						}
						if (item.Tag.StartsWith("<h1"))
						{
							gfxScrap.DrawLine(Pens.LightGray, item.ClientRectangle.Left, item.ClientRectangle.Top, item.ClientRectangle.Right, item.ClientRectangle.Top);
						}
						if (item.Tag.StartsWith("<img"))
						{
							if (item.Image == null)
							{
								gfxScrap.DrawImage(m_bitmap_broken, item.ClientRectangle.Left, item.ClientRectangle.Top);
							}
							else
							{
								gfxScrap.DrawImage(item.Image, item.ClientRectangle.Left, item.ClientRectangle.Top);
							}
						}
					}
				}
				gfxScrap.Dispose();
				// The scroll range is the page height and one page step is the client height.
				verticalScroll_afterControlCreated.Minimum = 0;
				verticalScroll_afterControlCreated.Maximum = m_bitmap.Height;
				verticalScroll_afterControlCreated.LargeChange = this.ClientRectangle.Height;
				// A short page hides the bar; a tall page shows it only when ShowScrollBar is set.
				if (m_bitmap.Height < this.ClientRectangle.Height)
				{
					this.Scrollbar = false;
				}
				else if (this.m_scrollBarAlwaysVisible == true)
					this.Scrollbar = true;
				m_bypassCalc = false;
			}
			catch (Exception e)
			{
				mcTools.LogError(e.Message + " " + e.StackTrace, false, false);
			}
		}

		/// <summary>
		/// A drag sets m_mouseMoved; while it is set, a click follows no link.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			if (m_mouseMoved)
				return;
			Point p = this.PointToClient(Control.MousePosition);
			// Adding the scroll value turns the window point into page coordinates.
			p.Y += verticalScroll_afterControlCreated.Value;
			bool isInLink = false;
			foreach (Token item in m_tokens)
			{
				if (item.ClientRectangle != Rectangle.Empty)
				{
					if (item.ClientRectangle.Contains(p))
					{
						int i = m_tokens.IndexOf(item);
						// From the word that was hit, this walks backwards to the nearest opening
						// anchor; meeting "</a>" first means the word is not inside a link.
						do
						{
							if (!string.IsNullOrEmpty(m_tokens[i].Tag))
							{
								if (m_tokens[i].Tag == "</a>")
								{
									break;
								}
								if (m_tokens[i].Tag.StartsWith("<a href"))
								{
									if (this.m_openLinkInBrowser == true)
									{
										// Resolves the href against BaseUrl, and opens it with the
										// shell only when it forms an absolute http or https URI.
										string newUrl = CombineUrl(this.BaseUrl, m_tokens[i].Attribute);
										newUrl = newUrl.Replace("%22", "\"");
										newUrl = newUrl.Replace("%20", "");
										Uri linkUri;
										if (Uri.TryCreate(newUrl, UriKind.Absolute, out linkUri) &&
											(linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
										{
											System.Diagnostics.Process.Start(newUrl, string.Empty);
										}
									}
									else
									{
										// Loads a relative redirect path with the escaped href
										// instead. Load re-tokenizes m_tokens, so the breaks below
										// must leave the foreach at once, before it reads the
										// changed list again.
										string mergedUrl = string.Format("api/links/redirect_user_to_url/{0}", Uri.EscapeDataString(m_tokens[i].Attribute));
										this.m_openLinkInBrowser = true;
										this.Text = "Loading url...";
										this.Load(mergedUrl);
									}
									isInLink = true;
									break;
								}
							}
							i--;
						} while (i >= 0);

						if (isInLink)
							break;
					}
				}

			}
			base.OnClick(e);
		}

		private void verticalScroll_ValueChanged(object sender, EventArgs e)
		{
			this.Refresh();
		}

		protected override void OnPaintBackground(PaintEventArgs e) { }

		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_disposed)
				return;
			if (m_bitmap_buffer == null)
				m_bitmap_buffer = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
			Graphics gfx = Graphics.FromImage(m_bitmap_buffer);
			gfx.Clear(this.BackColor);
			// The page is drawn 5 pixels in, shifted up by the scroll value; the slide snapshot is
			// drawn on top at m_left.
			if (m_bitmap != null)
				gfx.DrawImage(m_bitmap, 5, 5 - verticalScroll_afterControlCreated.Value);
			if (m_bitmap_scrap != null)
				gfx.DrawImage(m_bitmap_scrap, m_left, 0);

			if (this.m_scrollBarAlwaysVisible == false && verticalScroll_afterControlCreated.Maximum > this.ClientRectangle.Height)
			{
				if (this.ClientRectangle.Height > 0)
				{
					// Draws a thin scroll indicator when the real bar is hidden. Example: a client
					// height of 200 and a Maximum of 800 give a thumb 50 high; a Value of 400 puts
					// it at y 100.
					float height = ((float)this.ClientRectangle.Height / verticalScroll_afterControlCreated.Maximum) * this.ClientRectangle.Height;
					float y = verticalScroll_afterControlCreated.Value * ((float)this.ClientRectangle.Height / verticalScroll_afterControlCreated.Maximum);
					gfx.DrawRectangle(Pens.Gray, new Rectangle(this.ClientRectangle.Width - 6, (int)y, 5, (int)height));
				}
			}
			gfx.Dispose();
			e.Graphics.DrawImage(m_bitmap_buffer, 0, 0);
		}

		/// <summary>
		/// Splits m_text into tokens. Each word token keeps its trailing space and has an empty
		/// Tag; each tag token holds the lowercased tag text and has empty Text.
		/// </summary>
		private void Tokenize()
		{
			if (m_disposed)
				return;
			int img = 0;

			m_tokens.Clear();
			bool tag = false;
			StringBuilder sb = new StringBuilder(4096);
			StringBuilder sb2 = new StringBuilder(4096);
			for (int i = 0; i < m_text.Length; i++)
			{
				Token o = new Token();
				// Outside a tag, a space ends a word; '<' ends the current word and starts a tag,
				// and inside a tag '>' closes it (outside one it is text). Tag text in sb2 keeps
				// both the '<' and the '>'.
				if ((m_text[i] == ' ' && tag == false) || (m_text[i] == '<') || (m_text[i] == '>' && tag == true))
				{
					if (m_text[i] == ' ' || m_text[i] == '<')
					{
						// A '<' right after a space or another tag yields a token with empty Text
						// and Tag, which layout, drawing and click hit-testing all skip.
						o.Text = DecodeEntities(sb.ToString());
						if (m_text[i] == ' ')
						{
							o.Text += ' ';
						}
						o.Tag = string.Empty;
						m_tokens.Add(o);
						sb = new StringBuilder(4096);
					}
					if (m_text[i] == '<') { tag = true; sb2.Append('<'); }
					if (m_text[i] == '>')
					{
						tag = false;
						sb2.Append('>');
						o.Text = string.Empty;
						o.Tag = sb2.ToString();
						o.Tag = o.Tag.ToLower();
						if (o.Tag.StartsWith("<img") && o.Image == null)
						{
							// The URL is cut from sb2, which keeps the original case. Example:
							// <img src="a.png"> gives a.png, which is then resolved against
							// BaseUrl.
							string imgUrl = sb2.ToString();
							imgUrl = imgUrl.Replace("&nbsp", "\"");
							if (imgUrl.IndexOf("src=\"") > 0)
								imgUrl = imgUrl.Substring(imgUrl.IndexOf("src=\"") + 5);
							if (imgUrl.IndexOf("\"") > 0)
								imgUrl = imgUrl.Substring(0, imgUrl.IndexOf("\""));
							// get the image later in a non-blocking way
							string imgUri = CombineUrl(this.BaseUrl, imgUrl);
							o.Attribute = imgUri;

							Uri uriResult;
							// Only absolute URIs are queued for download; any other image gets a 1
							// by 1 bitmap, so no placeholder is drawn for it.
							if (Uri.TryCreate(imgUri, UriKind.Absolute, out uriResult))
							{
								m_urisForImages.Add(imgUri);
								loadImageTimer.Enabled = true;
							}
							else
							{
								o.Image = new Bitmap(1, 1, PixelFormat.Format16bppRgb555);
							}

							img = img + 1;
						}
						if (o.Tag.StartsWith("<a href="))
						{
							string linkUrl = sb2.ToString();
							linkUrl = linkUrl.Replace("&nbsp", "\"");
							if (linkUrl.IndexOf("href=\"") > 0)
								linkUrl = linkUrl.Substring(linkUrl.IndexOf("href=\"") + 6);
							if (linkUrl.IndexOf("\"") > 0)
								linkUrl = linkUrl.Substring(0, linkUrl.IndexOf("\""));
							o.Attribute = linkUrl;
						}
						m_tokens.Add(o);
						sb2 = new StringBuilder(4096);
					}
				}
				else
				{
					if (tag == false)
					{
						sb.Append(m_text[i]);
					}
					else
					{
						sb2.Append(m_text[i]);
					}
				}

			}
			// The word still pending at the end of the text becomes a token like any other.
			if (sb.Length > 0)
			{
				// The text after the last space or tag would otherwise be lost.
				Token o = new Token();
				o.Text = DecodeEntities(sb.ToString());
				o.Tag = string.Empty;
				m_tokens.Add(o);
			}
		}


		#region help statics
		public delegate void RecreateDelegate(bool tokenize);

		/// <summary>
		/// Replaces the character references a word token may hold.
		/// </summary>
		private static string DecodeEntities(string word)
		{
			// Only these three references are replaced; all others stay as written.
			return word.Replace("&#8364;", "€").Replace("&nbsp;", " ").Replace("&#252;", "ü");
		}

		private static string CombineUrl(string document, string url)
		{
			if (document != string.Empty)
			{
				if (document.EndsWith("/") == false)
					document = document + "/";
				Uri uriA = new System.Uri(new System.Uri(document), url);
				return (uriA.ToString());
			}
			return (url);
		}
		#endregion
		/// <summary>Will be called when async http response stream from or to server happens ...
		/// This method will translate the bytes received into the appropriate object and stick it into the appropriate token ... thread safe ...
		/// </summary>
		private void asyncResponse_Response(object sender, AsyncHttpResponseObject ro)
		{
			if (m_disposed)
				return; // We're already disposed ...
			try
			{
				// An empty body leaves the image token without a bitmap, so the placeholder stays.
				if (ro.Bytes == null || ro.Bytes.Length <= 0)
					return;
				MemoryStream ms = new MemoryStream(ro.Bytes);
				if (ms == null)
					return;
				Bitmap bmp = new Bitmap(ms);
				for (int i = 0; i < m_tokens.Count; i++)
				{
					// The request's tag is the URI that was queued, which Tokenize also stored as
					// the token's Attribute; the search stops at the first token that matches.
					if (m_tokens[i].Attribute == (string)((AsyncHttpResponse)sender).AsyncHttpResponseDataObject.Tag)
					{
						Rectangle scaledRect = this.ThreadSafeClientRectangle();
						scaledRect.Inflate(-20, -10);
						scaledRect = mcControl.GetScaledRectangle(bmp, scaledRect);

						// Images larger than the client area less its margins are shrunk to the
						// size GetScaledRectangle returns; smaller ones are used as they are.
						if (scaledRect.Width < bmp.Width ||
							scaledRect.Height < bmp.Height)
						{
							Bitmap resizedBmp = new Bitmap(scaledRect.Width, scaledRect.Height);

							Graphics g = Graphics.FromImage(resizedBmp);
							g.DrawImage(bmp, new Rectangle(0, 0, scaledRect.Width, scaledRect.Height), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
							m_tokens[i].Image = (Bitmap)resizedBmp.Clone();
							g.Dispose();
							resizedBmp.Dispose();
						}
						else
						{
							m_tokens[i].Image = bmp;
						}
						// The layout is rebuilt on the UI thread, through Invoke when the response
						// arrives on another thread.
						m_bypassCalc = true;
						if (this.InvokeRequired == true)
						{
							this.Invoke(new RecreateDelegate(Recreate), new object[] { false });
						}
						else
							Recreate(false);
						break;
					}
				}
			}
			catch (Exception exc)
			{
				mcTools.LogError(string.Format("Error downloading image, presumably async http response stream to server, {0} {1}", exc.Message, exc.StackTrace), false, false);
			}
			finally
			{
				// Clearing m_bBusy lets the next timer tick start the next download.
				m_bBusy = false;
			}
		}

		#region initialize component
		private void InitializeComponent()
		{
			this.verticalScroll_afterControlCreated = new VScrollBar();
			this.SuspendLayout();
			// 
			// vScrollBar1
			// 
			this.verticalScroll_afterControlCreated.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
						| AnchorStyles.Right)));
			this.verticalScroll_afterControlCreated.Location = new Point(167, 0);
			this.verticalScroll_afterControlCreated.Name = "vScrollBar1";
			this.verticalScroll_afterControlCreated.Size = new Size(33, 226);
			this.verticalScroll_afterControlCreated.TabIndex = 0;
			// 
			// HTMLPanel
			// 
			this.AutoScaleMode = AutoScaleMode.Inherit;
			this.Controls.Add(this.verticalScroll_afterControlCreated);
			this.Name = "HtmlPanel";
			this.Size = new Size(200, 226);
			this.ResumeLayout(false);
		}
		#endregion
		#region render timers

		/// <summary>
		/// Every 50 ms this moves the scroll by the velocity. Outside a drag the velocity also
		/// decays by 1 on every second tick, so a fling of 30 stops after about 3 seconds.
		/// </summary>
		private void m_updateTimer_Tick(object sender, EventArgs e)
		{
			if (m_disposed)
			{
				m_updateTimer.Enabled = false;
				return; // We're already disposed ...
			}
			m_frames++;
			if (!m_mouseMoved && m_frames % 2 == 0)
				VelocUpdateTick();
			ScreenUpdateTick();
		}


		/// <summary>
		/// Moves the snapshot by a fifth of the width on each tick. Example: at a width of 200 it
		/// moves 40 pixels a tick and is off-screen after 5 ticks, when it is disposed and the
		/// slide state reset.
		/// </summary>
		private void m_slideTimer_Tick(object sender, EventArgs e)
		{
			if (m_bitmap_scrap != null)
			{
				if (m_side < 0)
				{
					m_left -= this.ClientRectangle.Width / 5;
				}
				else if (m_side > 0)
				{
					m_left += this.ClientRectangle.Width / 5;
				}
				if ((m_side < 0 && m_left <= -this.ClientRectangle.Width) ||
					(m_side > 0 && m_left >= this.ClientRectangle.Width))
				{
					m_slideTimer.Enabled = false;
					if (m_bitmap_scrap != null)
					{
						m_bitmap_scrap.Dispose();
						m_bitmap_scrap = null;
						m_side = 0;
						m_left = 0;
					}
				}
				this.Refresh();
			}
		}
		#endregion  

		#region mouse handlers
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (m_mouseMoved)
			{
				m_mouseMoved = false;
				// Doubling the drag velocity on release gives a fling, which the update timer then
				// carries out.
				m_scrollBarVelocity *= 2; // give it hud ...
				m_updateTimer.Enabled = true;
			}
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Records where a press starts and stops any fling in progress.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			m_startPointX = e.X;
			m_startPointY = e.Y;
			m_scrollBarVelocity = 0;
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Dragging upward gives a positive velocity, which scrolls down; the target is
				// clamped to the range from 0 to the page height minus the view height.
				m_scrollBarVelocity = m_startPointY - e.Y;
				m_endPoint += m_scrollBarVelocity;
				if (m_endPoint < 0)
					m_endPoint = 0;
				if (m_endPoint > m_bitmap_length - this.ClientRectangle.Height)
					m_endPoint = m_bitmap_length - this.ClientRectangle.Height;
				// A move of more than 5 pixels from the start point marks a drag; from then on
				// every move updates the scroll and resets the start point.
				if (m_startPointY < (e.Y - 5) ||
					m_startPointY > (e.Y + 5) || m_mouseMoved == true)
				{
					m_startPointX = e.X;
					m_startPointY = e.Y;
					m_scrollBarVelocity = CapVeloc(m_scrollBarVelocity);
					if (m_endPoint < verticalScroll_afterControlCreated.Minimum)
						m_endPoint = verticalScroll_afterControlCreated.Minimum;
					if (m_endPoint > verticalScroll_afterControlCreated.Maximum)
						m_endPoint = verticalScroll_afterControlCreated.Maximum;
					verticalScroll_afterControlCreated.Value = m_endPoint;
					m_mouseMoved = true;
				}
			}
			base.OnMouseMove(e);
		}
		#endregion

		#region rendering stuff

		/// <summary>
		/// Limits a velocity to between -15 and 15.
		/// </summary>
		public int CapVeloc(int v)
		{
			if (v > 15) return 15;
			if (v < -15) return -15;
			return v;
		}

		/// <summary>
		/// A velocity of zero stops the update timer; OnMouseUp starts it again after a drag.
		/// </summary>
		public void ScreenUpdateTick()
		{
			m_endPoint += m_scrollBarVelocity;
			if (m_endPoint < 0)
				m_endPoint = 0;
			if (m_endPoint > m_bitmap_length)
				m_endPoint = m_bitmap_length;
			verticalScroll_afterControlCreated.Value = m_endPoint;
			if (m_scrollBarVelocity != 0)
			{
				this.Refresh();
			}
			else
			{
				m_updateTimer.Enabled = false;
			}
		}

		/// <summary>
		/// Moves the velocity one step toward zero.
		/// </summary>
		public void VelocUpdateTick()
		{
			m_frames = 0;
			if (m_scrollBarVelocity > 0)
				m_scrollBarVelocity = m_scrollBarVelocity - 1;
			else if (m_scrollBarVelocity < 0)
				m_scrollBarVelocity = m_scrollBarVelocity + 1;
			else
				m_scrollBarVelocity = 0;
		}

		public void SlideOutLeft()
		{
			m_side = -1;
			if (!SlideOut())
				return;
			m_left = 0;
			m_slideTimer.Enabled = true;
		}

		public void SlideOutRight()
		{
			m_side = 1;
			if (!SlideOut())
				return;
			m_left = 0;
			m_slideTimer.Enabled = true;
		}

		/// <summary>
		/// Snapshots the visible view so it can slide away over the new content. Without a rendered
		/// page no snapshot is made and the slide does not start.
		/// </summary>
		private bool SlideOut()
		{
			if (m_bitmap == null)
			{
				return false;
			}
			m_bitmap_scrap = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height,
				PixelFormat.Format24bppRgb);
			Graphics gfx = Graphics.FromImage(m_bitmap_scrap);
			gfx.Clear(this.BackColor);
			gfx.DrawImage(m_bitmap, 5, 5 - verticalScroll_afterControlCreated.Value);
			return true;
		}
		#endregion

		#region cleanup
		/// <summary>Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_components != null)
				{
					m_components.Dispose();
				}
			}
			// Each resource is released in its own try block, so a failure releasing one does not
			// stop the others.
			try
			{
				if (m_bitmap != null)
				{
					m_bitmap.Dispose();
				}
			}
			catch { }
			try
			{
				if (m_bitmap_broken != null)
				{
					m_bitmap_broken.Dispose();
				}
			}
			catch { }
			try
			{
				if (verticalScroll_afterControlCreated != null)
				{
					verticalScroll_afterControlCreated.Dispose();
				}
			}
			catch { }
			try
			{
				if (this.m_tokens != null)
				{
					foreach (Token item in this.m_tokens)
					{
						item.Dispose();
					}
					m_tokens.Clear();
				}
			}
			catch { }
			// Timers and the response handler check this flag and do nothing once it is set.
			m_disposed = true;
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Height in pixels of the laid-out page, which CreateBitmapsInMemory sets; it sizes
		/// m_bitmap and bounds scrolling.
		/// </summary>
		private int m_bitmap_length;
	}
}
