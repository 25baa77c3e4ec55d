using System;
using System.Drawing;
using System.Windows.Forms;
using GoogleReader.NET;
using brariZa;
using brariZa.BaseConntrols;
using brariZa.Misc;

namespace GReader
{
	/// <summary>
	/// Shows one entry as HTML, with a bottom panel of buttons for what FeedEntry offers: close,
	/// previous, next, read/unread, star, like, share and e-mail.
	/// The top row is shown; dragging the panel up shows the rest.
	/// </summary>
	public class FeedViewerControl : UserControl
	{
		private HTMLPanel html;
		private mcPanel panel;
		private mcSimpleButton close, previous, next, read, star, like, share, email;
		private FeedEntry _entry;
		private bool _externalBrowser;
		private Bitmap _mipmap;
		private mcPropertyManagement _locale = new mcPropertyManagement();

		public event EventHandler PreviousEntry;
		public event EventHandler NextEntry;
		public event EventHandler Hidden;
		/// <summary>
		/// The shown entry changed; may be raised off the UI thread.
		/// </summary>
		public event EventHandler ItemUpdated;

		public FeedViewerControl()
		{
			InitializeComponent();
		}

		#region props
		/// <summary>
		/// The shown entry. Setting it shows the entry and marks it read.
		/// </summary>
		public FeedEntry Entry
		{
			get { return _entry; }
			set
			{
				if (_entry != null)
					_entry.Changed -= new FeedEntry.ChangedEventHandler(Entry_Changed);
				_entry = value;
				_entry.Changed += new FeedEntry.ChangedEventHandler(Entry_Changed);

				string info = _entry.EntrySource.Title + "<br>" + _entry.Author;
				// DateTime.MaxValue marks an entry with no publish date.
				if (_entry.Published != DateTime.MaxValue)
					info += " " + _entry.Published.ToString("g");
				html.Text = "<b>" + _entry.Title + "</b><br>" + info + "<br><br>" +
					(string.IsNullOrEmpty(_entry.Content) ? _entry.Summary : _entry.Content);
				UpdateFlags();

				if (!_entry.Read)
					_entry.MarkAsRead();
			}
		}

		/// <summary>
		/// Whether links open in the system browser rather than in the viewer.
		/// </summary>
		public bool ExternalBrowser
		{
			get { return _externalBrowser; }
			set
			{
				_externalBrowser = value;
				html.OpenLinkInBrowser = value;
			}
		}

		/// <summary>
		/// The theme's sprite; the buttons use its 32 pixel icons in the columns Form1 leaves free.
		/// </summary>
		public Bitmap MipMap
		{
			get { return _mipmap; }
			set
			{
				_mipmap = value;
				SetImage(close, 1);
				SetImage(previous, 4);
				SetImage(next, 6);
				SetImage(read, 10);
				SetImage(star, 11);
				SetImage(like, 14);
				SetImage(share, 15);
				SetImage(email, 16);
			}
		}

		public Color HtmlLinkColor
		{
			get { return html.LinkColor; }
			set { html.LinkColor = value; }
		}

		public Color PanelBackColor
		{
			get { return panel.BackColor; }
			set
			{
				panel.BackColor = value;
				foreach (Control button in panel.Controls)
					button.BackColor = value;
			}
		}

		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				base.BackColor = value;
				html.BackColor = value;
			}
		}

		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				base.ForeColor = value;
				html.ForeColor = value;
				foreach (Control button in panel.Controls)
					button.ForeColor = value;
			}
		}
		#endregion

		/// <summary>
		/// Takes the button captions from the locale file.
		/// </summary>
		public void UpdateLocales(string localeFile)
		{
			_locale.Load(localeFile);
			close.Text = _locale.GetValue("viewer_close");
			previous.Text = _locale.GetValue("viewer_previous");
			next.Text = _locale.GetValue("viewer_next");
			read.Text = _locale.GetValue("viewer_read");
			star.Text = _locale.GetValue("viewer_star");
			like.Text = _locale.GetValue("viewer_like");
			share.Text = _locale.GetValue("viewer_share");
			email.Text = _locale.GetValue("viewer_email");
		}

		private void SetImage(mcSimpleButton button, int column)
		{
			// Pushed image on the first row of the 32 pixel set, normal image on the row below.
			button.ImageNormal = button.ImagePushed = _mipmap;
			button.RectPushedImage = new Rectangle(column * 32, 128, 32, 32);
			button.RectNormalImage = new Rectangle(column * 32, 160, 32, 32);
		}

		/// <summary>
		/// The toggle buttons show the entry's flags as checked.
		/// </summary>
		private void UpdateFlags()
		{
			read.Checked = _entry.Read;
			star.Checked = _entry.Starred;
			like.Checked = _entry.Like;
			share.Checked = _entry.Shared;
		}

		#region events
		void Entry_Changed(object sender, string action)
		{
			UpdateFlags();
			if (ItemUpdated != null)
				ItemUpdated(this, EventArgs.Empty);
		}

		void close_Click(object sender, EventArgs e)
		{
			if (Hidden != null)
				Hidden(this, EventArgs.Empty);
		}

		void previous_Click(object sender, EventArgs e)
		{
			if (PreviousEntry != null)
				PreviousEntry(this, EventArgs.Empty);
		}

		void next_Click(object sender, EventArgs e)
		{
			if (NextEntry != null)
				NextEntry(this, EventArgs.Empty);
		}

		void read_Click(object sender, EventArgs e)
		{
			if (_entry.Read)
				_entry.MarkAsUnRead();
			else
				_entry.MarkAsRead();
		}

		void star_Click(object sender, EventArgs e)
		{
			if (_entry.Starred)
				_entry.RemoveStar();
			else
				_entry.AddStar();
		}

		void like_Click(object sender, EventArgs e)
		{
			if (_entry.Like)
				_entry.MarkUnlike();
			else
				_entry.MarkLike();
		}

		void share_Click(object sender, EventArgs e)
		{
			if (_entry.Shared)
				_entry.Unshare();
			else
				_entry.Share();
		}

		void email_Click(object sender, EventArgs e)
		{
			_entry.Email();
		}
		#endregion

		private mcSimpleButton NewButton(string name, int x, int y, int width, EventHandler click)
		{
			mcSimpleButton button = new mcSimpleButton();
			button.Name = name;
			button.Location = new Point(x, y);
			button.Size = new Size(width, 32);
			button.Click += click;
			panel.Controls.Add(button);
			return button;
		}

		private void InitializeComponent()
		{
			this.html = new HTMLPanel();
			this.panel = new mcPanel();
			this.SuspendLayout();
			// top row: icons; below: wide buttons with captions
			close = NewButton("close", 3, 6, 32, close_Click);
			previous = NewButton("previous", 41, 6, 32, previous_Click);
			next = NewButton("next", 79, 6, 32, next_Click);
			read = NewButton("read", 117, 6, 32, read_Click);
			star = NewButton("star", 155, 6, 32, star_Click);
			like = NewButton("like", 193, 6, 32, like_Click);
			share = NewButton("share", 3, 44, 234, share_Click);
			email = NewButton("email", 3, 82, 234, email_Click);
			this.panel.Dock = DockStyle.Bottom;
			this.panel.Size = new Size(240, 38);
			this.panel.PanelIsOpen = false;
			this.html.Dock = DockStyle.Fill;
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.html);
			this.Controls.Add(this.panel);
			this.Name = "FeedViewerControl";
			this.Size = new Size(240, 294);
			this.ResumeLayout(false);
		}
	}
}
