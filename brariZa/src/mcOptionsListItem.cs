using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using brariZa.SmoothListBox;

namespace brariZa {

	/// <summary>
	/// List row for one option: a group header or a Boolean, MultiString or StringEditor entry. The
	/// parent list reports selection through SelectedChanged, which steps or toggles the value.
	/// </summary>
	public class mcOptionsListItem : UserControl, IExtendedListItem
	{
		private mcOptionsListView.OptionItem _mOption;
		private bool _mbClicked = false;
		private Font _mFont = new Font(FontFamily.GenericSansSerif, 12F, FontStyle.Bold),
			_mDescFont = new Font(FontFamily.GenericSansSerif, 8F, FontStyle.Regular),
			_mValueFont = new Font(FontFamily.GenericSansSerif, 10F, FontStyle.Bold),
			_mGroupFont = new Font(FontFamily.GenericSansSerif, 11F, FontStyle.Bold);
		private Brush _mTextBrush = new SolidBrush(Color.Black), _mGroupTextBrush = new SolidBrush(Color.White);
		private System.Drawing.Bitmap _mBmp;
		private string _mOptionsKey = string.Empty;
		private System.ComponentModel.IContainer components;
		private TextBox strValueEditor;

		/// <summary>
		/// The text box must exist before the OptionItem setter runs, because the setter writes to
		/// it; so InitializeComponent comes first.
		/// </summary>
		public mcOptionsListItem(mcOptionsListView.OptionItem optionItem)
		{
			InitializeComponent();
			OptionItem = optionItem;

			// Event handler-ek
			strValueEditor.TextChanged += new EventHandler(strValueEditor_TextChanged);
		}

		/// <summary>
		/// A listelem hozzárendelt opciójának kulcsát adja vissza
		/// Csoport esetén üres
		/// Minden más esetben a csoport és az opció nevét, szóközök nélkül, 
		/// ponttal elválasztva adja vissza pl DefProvider.Log
		/// </summary>
		public string OptionsKey
		{
			get { return _mOptionsKey; }
		}

		~mcOptionsListItem()
		{
		}
		
		/// <summary>
		/// Every keystroke is written straight into the option, so the value is current even if the
		/// row is never deselected.
		/// </summary>
		void strValueEditor_TextChanged(object sender, EventArgs e)
		{
			_mOption.Value = strValueEditor.Text;
		}

		/// <summary>
		/// A listelem mcOptionsListView.OptionItem értéke
		/// </summary>
		public mcOptionsListView.OptionItem OptionItem
		{
			get { return this._mOption; }
			// Height is measured from the real fonts. A group row is only the description-font
			// line plus 10 px; other rows stack title and description with 4 px spare.
			set
			{
				this._mOption = value;
				Graphics graph = this.CreateGraphics();
				SizeF textSize = graph.MeasureString(_mOption.Text, _mFont);
				// When Text is empty (groups), the group name is measured instead, so the header
				// height follows the name it shows.
				SizeF descSize = graph.MeasureString(string.IsNullOrEmpty(_mOption.Text) ? _mOption.Group : _mOption.Text, _mDescFont);
				this.Height = (int)(textSize.Height + descSize.Height + 4);

				// Csoport esetén csak a csoport nevét jelenítse meg
				if (_mOption.IsGroup)
					this.Height = (int)descSize.Height + 10;
				else
				{
					this.Height = (int)(textSize.Height + descSize.Height + 4);

					// Key is group and text with spaces removed, joined by a dot, e.g. group "Def
					// Provider", text "Log" gives "DefProvider.Log". Groups keep the key they
					// already had.
					_mOptionsKey = string.Format("{0}.{1}", _mOption.Group.Replace(" ", string.Empty), _mOption.Text.Replace(" ", string.Empty));
				}

				// Stringszerkesztő esetén átvesszük a megjelenítendő szöveget
				if (_mOption.OptionType == mcOptionsListView.OptionTypes.StringEditor)
					strValueEditor.Text = _mOption.Value as string;

				// Szerkesztő control elrejtése a következő aktiválásig
				strValueEditor.Visible = false;

				// Kép újralétrehozásának kikényszerítése; the old bitmap is disposed
				if (this._mBmp != null) this._mBmp.Dispose();
				this._mBmp = null;

				graph.Dispose();
			}
		}

		/// <summary>
		/// Left empty because OnPaint covers the whole client area from the bitmap; erasing first
		/// would only cause flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Disposing and dropping the cached bitmap makes the next paint redraw with the
			// pressed-state gradient.
			if (_mBmp != null) _mBmp.Dispose();
			_mBmp = null;

			_mbClicked = true;

			Invalidate();
			base.OnMouseDown(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (_mBmp != null) _mBmp.Dispose();
			_mBmp = null;

			_mbClicked = false;
			this.Invalidate();
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Drawing goes to an off-screen bitmap sized to the client area, which is then copied in
		/// one step. The bitmap is rebuilt only after it has been set to null.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Ha nincs meg a háttér bitmap, akkor azt létrehozzuk
			if (_mBmp == null)
				_mBmp = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

			Graphics gxx = Graphics.FromImage(this._mBmp);

			if (!_mOption.IsGroup)
			{
				if (_mbClicked)
					GDIWrapper.GradientFill(gxx, ClientRectangle, Color.FromArgb(200, 200, 200), Color.FromArgb(240, 240, 240), GDIWrapper.FillDirection.TopToBottom);
				else
					GDIWrapper.GradientFill(gxx, ClientRectangle, Color.FromArgb(230, 230, 230), Color.FromArgb(240, 240, 240), GDIWrapper.FillDirection.LeftToRight);

				Pen pn = new Pen(Color.FromArgb(220, 220, 220));
				// Alsó margó
				gxx.DrawLine(
					pn,
					ClientRectangle.Left, ClientRectangle.Height - 1,
					ClientRectangle.Width, ClientRectangle.Height - 1);

				if (_mOption != null)
				{
					SizeF textSize = gxx.MeasureString(_mOption.Text, _mFont);

					// A rövid név kiírása
					gxx.DrawString(_mOption.Text, _mFont, _mTextBrush, 0, 0);

					// A leíró kiírása. Ha StringEditor, akkor a már szerkesztett értéket
					if (_mOption.OptionType == mcOptionsListView.OptionTypes.StringEditor)
						gxx.DrawString(_mOption.Value as string, _mDescFont, _mTextBrush, 0, textSize.Height + 2);
					else
						gxx.DrawString(_mOption.Description, _mDescFont, _mTextBrush, 0, textSize.Height + 2);

					string strKi = string.Empty;
					// Boolean shows "Enabled" or "Disabled" only when the value really is a bool;
					// other types leave the right-hand text empty.
					if (_mOption.OptionType == mcOptionsListView.OptionTypes.Boolean)
					{
						if (_mOption.Value is bool)
							strKi = ((bool)_mOption.Value) ? "Enabled" : "Disabled";
					}
					else if (_mOption.OptionType == mcOptionsListView.OptionTypes.MultiString)
						strKi = ((string[])_mOption.Value)[_mOption.SelectedValue];

					// The value text is right-aligned with a 10 px margin, e.g. width 200 and text
					// width 50 puts it at x = 140.
					SizeF szKi = gxx.MeasureString(strKi, _mValueFont);
					gxx.DrawString(strKi, _mValueFont, _mTextBrush, this.ClientRectangle.Width - szKi.Width - 10, 0);
				}
			}
			else
			{
				// Ha csoport, akkor egyszerűen kiírjuk a csoport nevét

				Rectangle t1 = ClientRectangle;
				Rectangle t2 = ClientRectangle;
				// The header is split into two halves with mirrored gradients. With an odd height
				// the bottom pixel row stays unfilled.
				t1.Height /= 2; t2.Height /= 2;
				t2.Y = t1.Height;

				GDIWrapper.GradientFill(gxx, t2, Color.FromArgb(90, 90, 100), Color.FromArgb(180, 180, 180), GDIWrapper.FillDirection.TopToBottom);
				GDIWrapper.GradientFill(gxx, t1, Color.FromArgb(180, 180, 180), Color.FromArgb(90, 90, 100), GDIWrapper.FillDirection.TopToBottom);
				
				StringFormat sfmt = new StringFormat();
				sfmt.Alignment = StringAlignment.Center;
				sfmt.LineAlignment = StringAlignment.Center;

				gxx.DrawString(
					_mOption.Group,
					_mGroupFont,
					_mGroupTextBrush,
					this.ClientRectangle,
					sfmt);
			}

			// A háttér bitmap kirajzolása
			e.Graphics.DrawImage(_mBmp, 0, 0);

			gxx.Dispose();
		}

		/// <summary>
		/// A szülő lista jelzi, hogy a listelem kijelölése megváltozott.
		/// A kijelölés alapján módosítja az értéket.
		/// </summary>
		/// <param name="isSelected">Ha a listelem kijelölődött akkor igazat, ha elvesztette akkor hamisat vár</param>
		/// <remarks>Boolean és MultiString opciók léptetése történik</remarks>
		public void SelectedChanged(bool isSelected)
		{
			// A kijelölt listelem megváltozásakor, ha bool, akkor toggle-öli, ha MultiString, akkor lépteti az értéket 
			if ((isSelected) && (!_mOption.IsGroup))
			{
				// Value is cast directly here, so a Boolean option must hold a bool when it is
				// selected.
				if (_mOption.OptionType == mcOptionsListView.OptionTypes.Boolean)
					if ((bool)_mOption.Value == true)
						_mOption.Value = false;
					else
						_mOption.Value = true;

				if (_mOption.OptionType == mcOptionsListView.OptionTypes.MultiString)
				{
					// Selection steps forward and wraps to 0 after the last array entry, e.g. with
					// three choices: 0, 1, 2, 0.
					_mOption.SelectedValue += 1;

					if (_mOption.SelectedValue >= ((string[])_mOption.Value).Length)
						_mOption.SelectedValue = 0;
				}
			}

			// StringEditor esetén a listán feljön a szerkesztő control
			if (_mOption.OptionType == mcOptionsListView.OptionTypes.StringEditor)
			{
				strValueEditor.Visible = isSelected;

				// A szerkesztő controlról van szó
				if (isSelected)
				{
					if (strValueEditor.Text != _mOption.Value as string)
						strValueEditor.Text = _mOption.Value as string;

					strValueEditor.Focus();
					strValueEditor.SelectAll();

					// The soft input panel follows the editor: shown on select, hidden on
					// deselect.
					mcTools.ShowSIP(true);
				}
				else
				{
					mcTools.ShowSIP(false);
				}
			}

			Invalidate();
		}

		/// <summary>
		/// Ha a szülő átrendezi a listelemeket, a listelem ezen a funkción át értesülhet arról, hogy hol is a helye most
		/// </summary>
		/// <param name="index">A listelem indexe</param>
		public void PositionChanged(int index)
		{

		}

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
			this.strValueEditor = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// strValueEditor
			// 
			this.strValueEditor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.strValueEditor.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold);
			this.strValueEditor.Location = new System.Drawing.Point(3, 8);
			this.strValueEditor.Name = "strValueEditor";
			this.strValueEditor.Size = new System.Drawing.Size(194, 24);
			this.strValueEditor.TabIndex = 0;
			// 
			// mcOptionsListItem
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.strValueEditor);
			this.Name = "mcOptionsListItem";
			this.Size = new System.Drawing.Size(200, 35);
			this.ResumeLayout(false);

		}
		#endregion

	}
}
