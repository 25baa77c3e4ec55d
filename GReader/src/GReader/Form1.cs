/*
 * Runs the main window of a small feed reader, built around one list panel, a bottom button panel
 * and one article viewer control. The constructor loads stored settings, the locale strings and
 * the theme, then maps each button onto a tile of the theme's sprite sheet. OnLoad hooks the
 * reader's static events and the request-queue events, then opens the initial view. A view button
 * sets the title, asks the reader for a feed and marks itself through PushControl. Feed results
 * come back through reader_FeedReady, which moves onto the UI thread and rebuilds the list in
 * NoItems or FillList. Tapping a list entry either loads a subscription or opens the viewer, and
 * the settings page is read back by SaveSettings through each row's Name.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Timers;
using System.Collections;
using GoogleReader.NET;
using brariZa;
using brariZa.BaseConntrols;
using brariZa.SmoothListBox;
using System.Reflection;
using brariZa.Network;

#endregion

namespace GReader
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Client for the feed service. It is built from stored credentials when settings exist and
        /// rebuilt with new credentials in SaveSettings; its events are static and are hooked once
        /// in OnLoad.
        /// </summary>
        private GoogleReader.NET.GoogleReader reader;
        
        /// <summary>
        /// Delegate types for Control.Invoke, so that callbacks arriving on another thread can
        /// rerun the matching method on the UI thread.
        /// </summary>
        private delegate void EnableButtonsDelegate(bool enabled);
        public delegate void ShowPendingAnimationDelegate();
        public delegate void HidePendingAnimationDelegate();
        public delegate void DelegateNoItems();
        public delegate void FillListDelegate(GoogleReader.NET.Feed feed);
        private delegate void UpdateItemDelegate(FeedViewerControl fvc);

        /// <summary>
        /// Static images shared by all list items. mipmap is the current theme's sprite sheet and
        /// is replaced on every SetTheme call; arrow32 and arrow64 are the row icons of the Home
        /// menu.
        /// </summary>
        private static Bitmap rss16normal, rss16read, rss32normal, rss32read, arrow32, arrow64, mipmap;

        /// <summary>
        /// The single article viewer, reused for every entry and for the about page; it stays
        /// hidden until ShowFVC brings it over the whole form.
        /// </summary>
        private FeedViewerControl fvc = new FeedViewerControl();

        /// <summary>
        /// This default instance is replaced by the deserialized settings in the constructor and is
        /// only recreated when nothing was stored.
        /// </summary>
        private Settings _settings = new Settings();

        /// <summary>
        /// Used only for a short vibration when next or previous navigation runs past the end of
        /// the feed.
        /// </summary>
        private brariZa.mcTools.LED led = new brariZa.mcTools.LED();

        /// <summary>
        /// Strings of the active locale; GetValue looks up keys such as "button_home" and
        /// "title_signin".
        /// </summary>
        private brariZa.Misc.mcPropertyManagement _locale = new brariZa.Misc.mcPropertyManagement();
        /// <summary>
        /// Maps a locale name to the path of its .properties file; GetLocales fills it, and both
        /// the constructor and SaveSettings look up _settings.Locale in it.
        /// </summary>
        private Hashtable _locales = new Hashtable();

        /// <summary>
        /// Holds the theme's named colours and its sprite sheet; SetTheme loads it by name.
        /// </summary>
        private Theme _theme = new Theme();

        /// <summary>
        /// TabIndex of the checked button just before the last PushControl call.
        /// </summary>
        private int _lastPage;
        /// <summary>
        /// Labels for the initial view choice. Each index equals a value of _settings.InitialView
        /// and a case of the switch in OnLoad: 0 Home, 1 Reading, 2 Starred, 3 Shared, 4 Feeds. The
        /// constructor replaces them with localized labels in the same order.
        /// </summary>
        private string[] views = new string[] { "Home", "Reading list", "Shared items", "Share in Google Reader", "Subscriptions" };
        
        /// <summary>
        /// The order matters: settings come first because the reader, the locale and the theme all
        /// depend on them, and the theme must be loaded before the sprite rectangles below point
        /// into it.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // only 1 simultanious request
            mcQueuedWebRequest.MaxSimultaniousRequests = 1;

            // deserialize settings
            _settings = GoogleReader.NET.SerializationHelper.DeserializeCache<Settings>("settings");
            // A null result means no settings were stored; the else branch then uses an
            // unauthenticated reader and default Settings.
            if (_settings != null)
            {
                reader = new GoogleReader.NET.GoogleReader(_settings.Username, _settings.Password);
                // Entry count and read-item visibility are copied onto the reader here and again
                // in SaveSettings, so these two settings reach the reader only through those two
                // places.
                reader.FeedEntryCount = _settings.FeedEntryCount;
                reader.ShowReadItems = _settings.ShowReadItems;
            }
            else
            {
                reader = new GoogleReader.NET.GoogleReader();
                _settings = new Settings();
            }

            // log startup
            mcTools.LogError(string.Format("starting up version {0}", this.GetType().Assembly.GetName().Version.ToString()), false, false);

            // hook the panel Event
            mcPanel1.SlideEnd += new EventHandler(mcPanel1_SlideEnd);

            // setup locales
            GetLocales();
            // _settings.Locale must equal the "locale" value of one of the files GetLocales just
            // found. For a missing name the Hashtable returns null and ToString throws.
            _locale.Load(_locales[_settings.Locale].ToString());

            // The localized labels keep the index order that InitialView and the OnLoad switch
            // rely on.
            views = new string[] { _locale.GetValue("button_home"), _locale.GetValue("button_reading"), _locale.GetValue("button_starred"),
                            _locale.GetValue("button_shareditems"), _locale.GetValue("button_feeds") };

            // setup theme        
            UpdateLocales();
            // Loads mipmap, which the button rectangles below refer to.
            SetTheme(_settings.Theme);

            //
            // Set form size to 240 X 300 if not running on a mobile device
            //
            if (!mcTools.IsMobileDevice)
            {
                Width = 240;
                Height = 300;
            }
            // Hides the soft input panel at startup.
            mcTools.ShowSIP(false);

            // On Windows CE the window fills the screen; OnLoad repeats this after the form is
            // shown.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                WindowState = FormWindowState.Maximized;
            }           

            // hook viewer navigation
            fvc.PreviousEntry += new EventHandler(fvc_PreviousEntry);
            fvc.NextEntry += new EventHandler(fvc_NextEntry);

            ////////////////////////////////////////////////////////////////////////

            int y = 0, x = 64;
            // Picks the tile size of the sprite sheet from the designer button height. Tall
            // buttons use 64-pixel tiles in the top rows (y 0), small ones use 32-pixel tiles
            // starting at y 128. Each button takes its pushed image from one row and its normal
            // image from the row below. For example, with x 32 and y 128, Starred in column 5 gets
            // pushed (160,128,32,32) and normal (160,160,32,32).
            if (Reading.Height <= 34)
            {
                y = 128;
                x = 32;
            }
            // upper nav
            Reading.RectPushedImage = new Rectangle(0, y, x, x);
            Reading.RectNormalImage = new Rectangle(0, y + x, x, x);

            // Column of each button on the sheet: Reading 0, Feeds 2, Shared 3, Starred 5, Home 7,
            // Reload 8, MoreMenu 12, MarkAllRead 13; FillList uses column 9 for the feed tiles.
            Starred.RectPushedImage = new Rectangle(5 * x, y, x, x);
            Starred.RectNormalImage = new Rectangle(5 * x, y + x, x, x);

            Feeds.RectPushedImage = new Rectangle(2 * x, y, x, x);
            Feeds.RectNormalImage = new Rectangle(2 * x, y + x, x, x);

            Shared.RectPushedImage = new Rectangle(3 * x, y, x, x);
            Shared.RectNormalImage = new Rectangle(3 * x, y + x, x, x);

            Home.RectPushedImage = new Rectangle(7 * x, y, x, x);
            Home.RectNormalImage = new Rectangle(7 * x, y + x, x, x);

            Reload.RectPushedImage = new Rectangle(8 * x, y, x, x);
            Reload.RectNormalImage = new Rectangle(8 * x, y + x, x, x);

            MoreMenu.RectPushedImage = new Rectangle(12 * x, y, x, x);
            MoreMenu.RectNormalImage = new Rectangle(12 * x, y + x, x, x);

            MarkAllRead.RectPushedImage = new Rectangle(13 * x, y, x, x);
            MarkAllRead.RectNormalImage = new Rectangle(13 * x, y + x, x, x);
                        
            // Loaded into static fields from the embedded resources.
            rss16normal = GReader.Properties.Resources.rss_16_normal;
            rss16read = GReader.Properties.Resources.rss_16_read;
            rss32normal = GReader.Properties.Resources.rss_32_normal;
            rss32read = GReader.Properties.Resources.rss_32_read;

            /////////////////////////////////////////////////////////////////////
            // setup fvc

            fvc.Visible = false;
            // The viewer fills the whole form while visible; ShowFVC hides the other controls and
            // brings it to the front.
            fvc.Dock = DockStyle.Fill;
            // Hidden fires when the viewer closes itself and restores the list view; ItemUpdated
            // sends the entry's new state back to the reader and the list.
            fvc.Hidden += new EventHandler(fvc_Hidden);
            fvc.ItemUpdated += new EventHandler(fvc_ItemUpdated);
            this.Controls.Add(fvc);

            // The arrow icons must be loaded before OnLoad can build the Home menu that uses them.
            arrow32 = mcTools.LoadFromResource("GReader.Resources.arrow32.png");
            arrow64 = mcTools.LoadFromResource("GReader.Resources.arrow64.png");
        }

        /// <summary>
        /// Applies a theme by name. It runs from the constructor, from every activation on a
        /// desktop, and from SaveSettings when the theme changed. Every button uses the same sprite
        /// sheet for its normal and pushed images; the rectangles set in the constructor select the
        /// tile.
        /// </summary>
        private void SetTheme(string themeName)
        {
            _theme.Load(themeName);
            mipmap = _theme.MipMap;

            // setup form
            Reading.ImageNormal = Reading.ImagePushed = Starred.ImageNormal = Starred.ImagePushed =
            Feeds.ImageNormal = Feeds.ImagePushed = Shared.ImageNormal = Shared.ImagePushed =
            Home.ImageNormal = Home.ImagePushed = Reload.ImageNormal = Reload.ImagePushed = mipmap;
            MoreMenu.ImageNormal = MoreMenu.ImagePushed = mipmap;
            MarkAllRead.ImageNormal = MarkAllRead.ImagePushed = mipmap;

            // The colour keys "panelBackground", "foregroundColor", "backgroundColor" and
            // "htmlLinkColor" come from the theme's properties.
            Reading.BackColor = Starred.BackColor = Feeds.BackColor = Shared.BackColor = Home.BackColor = MarkAllRead.BackColor = Reload.BackColor = MoreMenu.BackColor = _theme.properties.GetColor("panelBackground");
            Reading.ForeColor = Starred.ForeColor = Feeds.ForeColor = Shared.ForeColor = Home.ForeColor = MarkAllRead.ForeColor = Reload.ForeColor = MoreMenu.ForeColor = _theme.properties.GetColor("foregroundColor");

            this.BackColor = _theme.properties.GetColor("backgroundColor");
            this.ForeColor = _theme.properties.GetColor("foregroundColor");

            smoothListView1.BackColor = _theme.properties.GetColor("backgroundColor");

            // setup controls
            mcPendingAnimation1.BackColor = _theme.properties.GetColor("backgroundColor");
            mcPendingAnimation1.ForeColor = _theme.properties.GetColor("foregroundColor");

            mcTitleBar1.BackColor = _theme.properties.GetColor("backgroundColor");
            mcTitleBar1.ForeColor = _theme.properties.GetColor("foregroundColor");
            
            mcPanel1.BackColor = _theme.properties.GetColor("panelBackground");

            // fvc
            fvc.BackColor = _theme.properties.GetColor("backgroundColor");
            fvc.ForeColor = _theme.properties.GetColor("foregroundColor");
            // The viewer gets the same sprite sheet, so its icons change with the theme.
            fvc.MipMap = _theme.MipMap;
            fvc.HtmlLinkColor = _theme.properties.GetColor("htmlLinkColor");
            fvc.PanelBackColor = _theme.properties.GetColor("panelBackground");
        }

        #region fvc events

        /// <summary>
        /// Asks the reader for the entry after the one now shown. A null result means there is
        /// none, so the device vibrates for 50 and the current entry stays.
        /// </summary>
        private void fvc_NextEntry(object sender, EventArgs e)
        {
            FeedEntry entry = reader.GetNextFeedEntry(fvc.Entry.ID);
            if (entry == null)
            {
                led.Vibrate(50);
                return;
            }

            fvc.Entry = entry;
            ShowFVC();
        }

        /// <summary>
        /// Same lookup toward the previous entry. On success it only makes the viewer visible and
        /// brings it forward, without hiding the title bar, list and panel as ShowFVC does.
        /// </summary>
        private void fvc_PreviousEntry(object sender, EventArgs e)
        {
            FeedEntry entry = reader.GetPreviousFeedEntry(fvc.Entry.ID);
            if (entry == null)
            {
                led.Vibrate(50);
                return;
            }

            fvc.Visible = true;
            fvc.Entry = entry;
            fvc.BringToFront();
        }

        /// <summary>
        /// The sender is the viewer whose entry changed.
        /// </summary>
        void fvc_ItemUpdated(object sender, EventArgs e)
        {
            FeedViewerControl fvc = (FeedViewerControl)sender;
            UpdateItem(fvc);
        }

        /// <summary>
        /// The event can arrive on another thread, so the call is rerun through Invoke and the
        /// original call returns. On the UI thread the entry is stored with the reader, then
        /// matching list rows are restyled. The cast in the loop expects the list to hold
        /// FeedEntryControl items at that time.
        /// </summary>
        private void UpdateItem(FeedViewerControl fvc)
        {
            if (InvokeRequired)
            {
                this.Invoke(new UpdateItemDelegate(UpdateItem), new object[] { fvc });
                return;
            }
            reader.UpdateFeedEntry(fvc.Entry);

            // update ctrl in list
            foreach (FeedEntryControl item in smoothListView1.Items)
            {
                // Every row with the same entry ID is restyled; the loop does not stop at the
                // first match.
                if (item.Entry.ID == fvc.Entry.ID)
                {
                    // update control font
                    if (fvc.Entry.Read)
                    {
                        // A Font cannot be changed in place, so a new one is built with the same
                        // name and size and only the style switched: regular when read, bold when
                        // unread.
                        item.Font = new Font(item.Font.Name, item.Font.Size, FontStyle.Regular);
                    }
                    else
                    {
                        item.Font = new Font(item.Font.Name, item.Font.Size, FontStyle.Bold);
                    }                    
                }
            }
        }

        /// <summary>
        /// Closing the viewer brings back the title bar, list and button panel.
        /// </summary>
        void fvc_Hidden(object sender, EventArgs e)
        {            
            HideFVC();
        }

        #endregion
        #region UI events

        /// <summary>
        /// Runs once the form is first shown. It hooks events, shows the window, optionally
        /// authenticates, then builds the initial view.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Simple initialization here
            GoogleReader.NET.GoogleReader.Authenticated += new GoogleReader.NET.SuccessEventHandler(reader_Authenticated);
            // These events are static on the GoogleReader class, so they are attached to the class
            // and not to the reader instance.
            GoogleReader.NET.GoogleReader.FeedReady += new GoogleReader.NET.FeedReadEventHandler(reader_FeedReady);
            GoogleReader.NET.GoogleReader.FinishedDownloading += new GoogleReader.NET.SuccessEventHandler(reader_FinishedDownloading);

            // Queue start and finish drive the pending animation for all web requests.
            mcQueuedWebRequest.FinishedQueue += new EventHandler(mcQueuedWebRequest_FinishedQueue);
            mcQueuedWebRequest.StartedQueue += new EventHandler(mcQueuedWebRequest_StartedQueue);

            // The animation starts hidden and is shown only while the request queue is working.
            HidePendingAnimation();
            
            Show();
            Focus();
            BringToFront();

            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                WindowState = FormWindowState.Maximized;
            }

            mcTitleBar1.Title = _locale.GetValue("title_signin");
            // The short pause and DoEvents let the window paint the sign-in title before
            // authentication and the first view start.
            System.Threading.Thread.Sleep(100);
            Application.DoEvents();
            
            // Authentication runs only when the setting is on; otherwise the Home page shows a
            // sign-in row.
            if (_settings.LoginOnStartup)
            {
                reader.Authenticate();
            }
            // Calls the matching button handler directly. A value outside 0 to 4 builds no view
            // and checks no button.
            switch (_settings.InitialView)
            {
                case 0: Home_Click(this, EventArgs.Empty); break;
                case 1: Reading_Click(this, EventArgs.Empty); break;
                case 2: Starred_Click(this, EventArgs.Empty); break;
                case 3: Shared_Click(this, EventArgs.Empty); break;
                case 4: Feeds_Click(this, EventArgs.Empty); break;
            }

            // Attached only after the first view is built.
            Deactivate += new EventHandler(Form1_Deactivate);
            Activated += new EventHandler(Form1_Activated);

            // On a desktop the window caption mirrors the title bar.
            if (!mcTools.IsMobileDevice)
            {
                Text = "tiny GReader - " + mcTitleBar1.Title;
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so the marshalling wrapper is used.
        /// </summary>
        void mcQueuedWebRequest_StartedQueue(object sender, EventArgs e)
        {            
            ShowPendingAnimation();
        }

        void mcQueuedWebRequest_FinishedQueue(object sender, EventArgs e)
        {            
            HidePendingAnimation();
        }

        /// <summary>
        /// On a desktop every activation reapplies the theme stored in settings; on a mobile device
        /// the caption is cleared while the form is active. A full garbage collection is forced
        /// each time.
        /// </summary>
        void Form1_Activated(object sender, EventArgs e)
        {
            if (!mcTools.IsMobileDevice)
            {
                SetTheme(_settings.Theme);
            }
            if (mcTools.IsMobileDevice)
            {
                Text = "";
            }
            GC.Collect();
        }

        /// <summary>
        /// On a mobile device the caption is set while the form is in the background and cleared
        /// again on Activated.
        /// </summary>
        void Form1_Deactivate(object sender, EventArgs e)
        {
            if (mcTools.IsMobileDevice)
            {
                Text = "tiny GReader - " + mcTitleBar1.Title;
            }
            GC.Collect();
        }

        void reader_FinishedDownloading(object sender, bool success)
        {
        }

        /// <summary>
        /// Moves the authentication result onto the UI thread before touching controls.
        /// </summary>
        void reader_Authenticated(object sender, bool success)
        {            
            if (InvokeRequired)
            {
                this.Invoke(new EnableButtonsDelegate(EnableButtons), success);
                return;
            }

            EnableButtons(success);
        }

        /// <summary>
        /// The flag is not read. The Home page is rebuilt only when Home is the checked button, so
        /// its sign-in or sign-out row matches the new state of reader.IsAuthenticated.
        /// </summary>
        private void EnableButtons(bool enabled)
        {
            // init reader load reading after successfull login
            if (Home.Checked )
            {
                Home_Click(this, EventArgs.Empty);
            }                       
        }

        /// <summary>
        /// Called when the reader has a feed ready, possibly on a worker thread. For the
        /// subscription list it first fills in per-subscription counts on the calling thread, then
        /// marshals to the UI thread and shows either a placeholder or the entries.
        /// </summary>
        void reader_FeedReady(object sender, GoogleReader.NET.Feed feed)
        {
            // get count of posts for each subscription
            if (feed.FormatType == GoogleReader.NET.Types.FormatType.GoogleFeedlist)
            {
                // Each subscription's counts are reset and recounted from that subscription's feed
                // as the reader holds it. A reader.GetFeed(ID) result of null leaves both at 0.
                // For example, a feed of 3 entries with 1 unread gives Count 3 and UnreadCount 1.
                foreach (FeedEntry subscription in feed.Entries)
                {
                    subscription.Count = 0;
                    subscription.UnreadCount = 0;

                    // get subscription feed
                    if (reader.GetFeed(subscription.ID) != null)
                    {
                        // count all feeds
                        foreach (FeedEntry entry in reader.GetFeed(subscription.ID).Entries)
                        {
                            subscription.Count++;
                            if (!entry.Read)
                            {
                                subscription.UnreadCount++;
                            }
                        }
                    }
                }
            }
            /////////////////////              

            if (feed.Entries.Count <= 0)
            {
                // After Invoke returns, the method returns so that NoItems does not run a second
                // time on this thread.
                if (smoothListView1.InvokeRequired)
                {
                    smoothListView1.Invoke(new DelegateNoItems(NoItems));
                    return;
                }

                NoItems();
            }
            else
            {
                // Same pattern for a non-empty feed: FillList runs once, on the UI thread.
                if (smoothListView1.InvokeRequired)
                {
                    smoothListView1.Invoke(new FillListDelegate(FillList), feed);
                    return;
                }
                FillList(feed);
            }            
        }

        /// <summary>
        /// Replaces the list with a single placeholder row. Its source title says there are no
        /// items, and its title gains notices when the reader is not authenticated or no internet
        /// connection is available.
        /// </summary>
        public void NoItems()
        {
            smoothListView1.SuspendLayout();
            smoothListView1.Clear(GetSlideDirection());
            // Only the exact value "Tiles" selects the grid; any other value gives the list view.
            if (_settings.ViewType == "Tiles")
            {
                smoothListView1.ViewingType = mcListPanel.ViewType.Grid;
            }
            else
            {
                smoothListView1.ViewingType = mcListPanel.ViewType.List;
            }
            smoothListView1.ItemMargin = new Size(0, 0);
            
            FeedEntryControl feedCtrl = new FeedEntryControl();
            FeedEntry entry = new FeedEntry();
            SetItemTheme(feedCtrl);

            // setup entry                        
            entry.EntrySource.Title = _locale.GetValue("info_no_items");
            if (!reader.IsAuthenticated)
            {
                // The notices are appended to the entry's default title, so both can appear
                // together.
                entry.Title += _locale.GetValue("info_not_authenticated");
            }
            if (!mcTools.InternetAvailable)
            {
                entry.Title += _locale.GetValue("info_offline");
            }
            feedCtrl.Entry = entry;

            smoothListView1.Controls.Add(feedCtrl);            
            smoothListView1.ResumeLayout();
        }

        /// <summary>
        /// Rebuilds the list with one tile per feed entry, in feed order. The old rows slide out in
        /// the direction GetSlideDirection picks, and layout is suspended while the rows are added.
        /// </summary>
        public void FillList(GoogleReader.NET.Feed feed)
        {
            GetCurrentPage();
            
            // The tile size below is always computed for two columns, whatever ViewType is set.
            int colums = 2;

            // reset control
            smoothListView1.Clear(GetSlideDirection());

            smoothListView1.SuspendLayout();

            // setup control
            smoothListView1.ItemMargin = new Size(8, 8);

            if (_settings.ViewType == "Tiles")
            {
                smoothListView1.ViewingType = mcListPanel.ViewType.Grid;
            }
            else
            {
                smoothListView1.ViewingType = mcListPanel.ViewType.List;
            }
            
            // fill with items
            FeedEntryControl ctrl = null;

            foreach (GoogleReader.NET.FeedEntry entry in feed.Entries)
            {
                ctrl = new FeedEntryControl();
                // Each row is added to the list before its size, theme and image are set.
                smoothListView1.Controls.Add(ctrl);
                ctrl.Height = 32;

                
                SetItemTheme(ctrl);
                
                // set text
                ctrl.Text = entry.Title;
                ctrl.Entry = entry;

                // Unread entries are shown in bold; UpdateItem switches the style later when the
                // read state changes.
                if (!entry.Read)
                {
                    ctrl.Font = new Font(ctrl.Font.Name, ctrl.Font.Size, FontStyle.Bold);
                }

                // check for big res, and use mpamp with size = 64 or 32
                int y = 0, x = 64;
                // Picks the 64 or 32 pixel row of the sprite sheet from the row height, the same
                // way the constructor does for the buttons.
                if (ctrl.Height < 34)
                {
                    y = 128;
                    x = 32;
                }
                
                // Tiles are square. Two columns share the width minus twice the horizontal margin
                // per column. For a width of 240 and margin 8: (240 - 2*8*2) / 2 = 104, so each
                // tile is 104 by 104.
                ctrl.Height = (smoothListView1.Width - colums * smoothListView1.ItemMargin.Width * 2) / colums;
                ctrl.Width = (smoothListView1.Width - colums * smoothListView1.ItemMargin.Width * 2) / colums;
                                
                // Column 9 of the sheet holds the feed tile icon, pushed above and normal below.
                ctrl.Image = ctrl.ImagePushed = mipmap;
                ctrl.BitmapRectPushed = new Rectangle(9 * x, y, x, x);
                ctrl.BitmapRect = new Rectangle(9 * x, y + x, x, x);

                // Every tile routes its click to entry_Click.
                ctrl.Click += new EventHandler(entry_Click);
            }
                        
            smoothListView1.ResumeLayout();
        }

        /// <summary>
        /// Copies the theme colours onto a list row. The tile image setting is copied too, so rows
        /// built before a settings change keep their old value.
        /// </summary>
        private void SetItemTheme(FeedEntryControl item)
        {
            item.BackColor = _theme.properties.GetColor("backgroundColor");
            item.BackColorPushed = _theme.properties.GetColor("intermediateColor");
            item.ForeColor = _theme.properties.GetColor("foregroundColor");
            item.InfoColor = _theme.properties.GetColor("infoColor");
            item.SeparatorColor = _theme.properties.GetColor("separatorColor");
            item.TileBackColor = _theme.properties.GetColor("tileBackgroundColor");
            item.LoadTileImages = _settings.LoadTileImages;
        }

        /// <summary>
        /// Closes the button panel, then branches on the entry ID. IDs starting with "feed/" are
        /// subscriptions from the Feeds view and load that feed into the list; any other entry
        /// opens in the viewer.
        /// </summary>
        private void entry_Click(object sender, EventArgs e)
        {
            SlideClose();

            if (sender is FeedEntryControl)
            {
                GoogleReader.NET.FeedEntry entry = ((FeedEntryControl)sender).Entry;
                if (entry.ID.StartsWith("feed/"))
                {
                    MarkAllRead.Visible = true;
                    mcTitleBar1.Title = entry.Title;
                    // Passing null unchecks every view button, so GetCurrentPage returns 0 while a
                    // subscription is shown.
                    PushControl(null);
                    // EscapeDataString also escapes the slashes, so the whole ID becomes a single
                    // URL segment; "feed/abc" becomes "feed%2Fabc".
                    string url = "http://www.google.com/reader/atom/" + Uri.EscapeDataString(entry.ID);
                    reader.GetFeed(url, false);
                }
                else
                {
                    fvc.Entry = entry;
                    // The viewer opens links outside the app unless the internal browser setting
                    // is on.
                    fvc.ExternalBrowser = !_settings.InternalBrowser;
                    ShowFVC();
                }
            }            
        }

        /// <summary>
        /// Gives the whole form to the viewer by hiding the title bar, the animation, the list and
        /// the panel.
        /// </summary>
        private void ShowFVC()
        {
            mcTitleBar1.Visible = false;
            mcPendingAnimation1.Visible = false;
            smoothListView1.Visible = false;
            mcPanel1.Visible = false;
            fvc.Visible = true;
            fvc.BringToFront();
        }

        /// <summary>
        /// Undoes ShowFVC. ShowFVC hid the pending animation even while requests were running, so
        /// it comes back only when the queue still reports work.
        /// </summary>
        private void HideFVC()
        {
            mcTitleBar1.Visible = true;
            if (mcQueuedWebRequest.WorkingCount > 0)
            {
                ShowPendingAnimation();
            }
            smoothListView1.Visible = true;
            mcPanel1.Visible = true;
            fvc.Visible = false;
        }

        /// <summary>
        /// Marks the current view. It records the page being left, unchecks the five view buttons,
        /// closes the panel, then checks the given button. A null argument leaves none checked.
        /// </summary>
        private void PushControl(mcSimpleButton ctrl)
        {
            _lastPage = GetCurrentPage();

            // just uncheck all
            Reading.Checked = false;
            Starred.Checked = false;
            Feeds.Checked = false;
            Shared.Checked = false;
            Home.Checked = false;

            // close panel
            SlideClose();

            // check ctrl
            if (ctrl != null)
            {
                ctrl.Checked = true;

                // Every button except Home, Feeds, Reload and MoreMenu stores reader.CurrentFeedID
                // in its Tag. The view handlers call GetFeed first, so the Tag holds CurrentFeedID
                // as it stands after that call.
                if (ctrl.Name != "Home" && ctrl.Name != "Feeds" && ctrl.Name != "Reload" && ctrl.Name != "MoreMenu")
                {
                    ctrl.Tag = reader.CurrentFeedID;
                }
            }
        }

        /// <summary>
        /// Returns the TabIndex of the first checked button in panel order, or 0 when none is
        /// checked. The designer values are Home 0, Reading 1, Starred 2, Reload 3, Shared 4 and
        /// Feeds 5, so "none" and Home both give 0.
        /// </summary>
        private int GetCurrentPage()
        {
            foreach (Control ctrl in mcPanel1.Controls)
            {
                if (ctrl is mcSimpleButton && (ctrl as mcSimpleButton).Checked)
                {
                    return mcPanel1.Controls[mcPanel1.Controls.IndexOf(ctrl)].TabIndex;
                }
            }
            return 0;
        }

        /// <summary>
        /// Safe to call from any thread. Invoke blocks the caller until the UI thread has shown the
        /// animation.
        /// </summary>
        public void ShowPendingAnimation()
        {
            if (InvokeRequired)
            {
                this.Invoke(new ShowPendingAnimationDelegate(ShowPendingAnimationSave));
                return;
            }
            ShowPendingAnimationSave();
        }

        /// <summary>
        /// Refresh and DoEvents repaint at once, so the animation appears even while the UI thread
        /// keeps working.
        /// </summary>
        public void ShowPendingAnimationSave()
        {
            mcPendingAnimation1.Visible = true;
            Refresh();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Counterpart of ShowPendingAnimation, with the same thread handling.
        /// </summary>
        public void HidePendingAnimation()
        {
            if (InvokeRequired)
            {
                this.Invoke(new HidePendingAnimationDelegate(HidePendingAnimationSave));
                return;
            }
            HidePendingAnimationSave();
        }

        public void HidePendingAnimationSave()
        {
            mcPendingAnimation1.Visible = false;
            Refresh();
            System.Windows.Forms.Application.DoEvents();
        }        
        
        /// <summary>
        /// Each view handler follows the same steps: set MarkAllRead visibility, set the title,
        /// request the feed, then mark the button. MarkAllRead is shown for entry lists and hidden
        /// for Feeds and Home.
        /// </summary>
        private void Reading_Click(object sender, EventArgs e)
        {            
            MarkAllRead.Visible = true;

            mcTitleBar1.Title = _locale.GetValue("title_reading");
            reader.GetFeed(GoogleReader.NET.Types.FeedType.ReadingList, false);

            PushControl(Reading);            
        }

        /// <summary>
        /// Starred view; the starred feed type is requested without forcing a reload.
        /// </summary>
        private void Starred_Click(object sender, EventArgs e)
        {           
            MarkAllRead.Visible = true;

            mcTitleBar1.Title = _locale.GetValue("title_starred");
            reader.GetFeed(GoogleReader.NET.Types.FeedType.Starred, false);

            PushControl(Starred);            
        }

        /// <summary>
        /// The subscriptions view needs two requests, issued in this order: unread counts, then the
        /// subscription list.
        /// </summary>
        private void Feeds_Click(object sender, EventArgs e)
        {            
            MarkAllRead.Visible = false;
                        
            mcTitleBar1.Title = _locale.GetValue("title_subscriptions");
            reader.GetFeed(GoogleReader.NET.Types.FeedType.UnreadCount, false);
            reader.GetFeed(GoogleReader.NET.Types.FeedType.Subscriptions, false);

            PushControl(Feeds);            
        }

        /// <summary>
        /// Shared view, backed by the feed type named Created.
        /// </summary>
        private void Shared_Click(object sender, EventArgs e)
        {           
            MarkAllRead.Visible = true;
            
            mcTitleBar1.Title = _locale.GetValue("title_shared");
            reader.GetFeed(GoogleReader.NET.Types.FeedType.Created, false);

            PushControl(Shared);            
        }

        /// <summary>
        /// Reloads whatever feed the reader last requested. It passes true, unlike the view
        /// buttons, and asks the panel to close after a delay of 1000.
        /// </summary>
        private void Reload_Click(object sender, EventArgs e)
        {
            // reload current
            SlideClose(1000);
            reader.GetFeed(reader.CurrentFeedUrl, true);            
        }

        /// <summary>
        /// The mark is left entirely to the reader; the list is not restyled here.
        /// </summary>
        private void MarkAllRead_Click(object sender, EventArgs e)
        {
            reader.MarkAllAsRead();
        }

        /// <summary>
        /// Toggles the bottom panel according to its current open state.
        /// </summary>
        private void MoreMenu_Click(object sender, EventArgs e)
        {            
            if ( mcPanel1.PanelIsOpen)
            {
                SlideClose();
            }
            else
            {
                SlideOpen();
            }
        }

        /// <summary>
        /// List layout stays suspended while the panel slides; mcPanel1_SlideEnd resumes it, so
        /// each slide needs that event to follow.
        /// </summary>
        private void SlideOpen()
        {
            smoothListView1.SuspendLayout();
            mcPanel1.SlideOpen();
        }

        private void SlideClose()
        {
            smoothListView1.SuspendLayout();
            mcPanel1.SlideClose();
        }

        /// <summary>
        /// Same as SlideClose, but the panel waits for the given delay before sliding.
        /// </summary>
        private void SlideClose(int delay)
        {
            smoothListView1.SuspendLayout();
            mcPanel1.SlideClose(delay);
        }

        /// <summary>
        /// Ends the suspension begun by the Slide methods and repaints the list with the panel's
        /// final size.
        /// </summary>
        void mcPanel1_SlideEnd(object sender, EventArgs e)
        {
            smoothListView1.ResumeLayout();
            smoothListView1.Invalidate();
        }

        /// <summary>
        /// Builds the Home menu as six list rows: sign in or sign out depending on
        /// reader.IsAuthenticated, then settings, refresh, exit, hide and about. Each row has its
        /// own click action. It also runs after sign-in, sign-out and saving settings, so the first
        /// row follows the login state.
        /// </summary>
        private void Home_Click(object sender, EventArgs e)
        {            
            MarkAllRead.Visible = false;

            mcTitleBar1.Title = _locale.GetValue("title_home");
            PushControl(Home);


            // show menu
            smoothListView1.Clear(GetSlideDirection());
            smoothListView1.ViewingType = mcListPanel.ViewType.List;

            smoothListView1.SuspendLayout();

            // Menu rows use no margin, unlike the 8-pixel margin of feed tiles.
            smoothListView1.ItemMargin = new Size(0, 0);
            // fill with items
            FeedEntryControl ctrl = null;
            GoogleReader.NET.FeedEntry entry = null;


            // if not authenticated
            if (!reader.IsAuthenticated)
            {
                ctrl = new FeedEntryControl();
                SetItemTheme(ctrl);

                // init entry
                entry = new GoogleReader.NET.FeedEntry();
                entry.Title = _locale.GetValue("title_signin");
                entry.EntrySource.Title = _locale.GetValue("info_signin"); ;
                ctrl.Entry = entry;
                // Rows lower than 34 pixels get the 32-pixel arrow, taller rows the 64-pixel one.
                ctrl.Image = (ctrl.Height < 34) ? arrow32 : arrow64;                
                ctrl.Click += new EventHandler(ActionSignIn);

                smoothListView1.Controls.Add(ctrl);
            }
            else
            {
                ctrl = new FeedEntryControl();
                SetItemTheme(ctrl);

                // init entry
                entry = new GoogleReader.NET.FeedEntry();
                entry.Title = _locale.GetValue("title_signout");
                entry.EntrySource.Title = _locale.GetValue("info_signout");
                ctrl.Entry = entry;
                ctrl.Image = (ctrl.Height < 34) ? arrow32 : arrow64;
                ctrl.Click += new EventHandler(ActionSignOut);

                smoothListView1.Controls.Add(ctrl);
            }
            // add settings
            ctrl = new FeedEntryControl();
            // Each menu row gets the theme colours before it is added.
            SetItemTheme(ctrl);

            // init entry
            entry = new GoogleReader.NET.FeedEntry();
            entry.Title = _locale.GetValue("title_settings");
            entry.EntrySource.Title = _locale.GetValue("info_settings");
            ctrl.Entry = entry;
            ctrl.Image = (ctrl.Height < 34) ? arrow32 : arrow64;
            ctrl.Click += new EventHandler(ActionSettings);

            smoothListView1.Controls.Add(ctrl);

            // add refresh
            ctrl = new FeedEntryControl();
            SetItemTheme(ctrl);

            // init entry
            entry = new GoogleReader.NET.FeedEntry();
            entry.Title = _locale.GetValue("title_refresh");
            entry.EntrySource.Title = _locale.GetValue("info_refresh");
            ctrl.Entry = entry;
            ctrl.Image = (ctrl.Height < 34) ? arrow32 : arrow64;
            ctrl.Click += new EventHandler(ActionRefresh);

            smoothListView1.Controls.Add(ctrl);

            // add exit
            ctrl = new FeedEntryControl();
            SetItemTheme(ctrl);

            // init entry
            entry = new GoogleReader.NET.FeedEntry();
            entry.Title = _locale.GetValue("title_exit");
            entry.EntrySource.Title = _locale.GetValue("info_exit");
            ctrl.Entry = entry;
            ctrl.Image = (ctrl.Height < 34) ? arrow32 : arrow64;
            ctrl.Click += new EventHandler(ActionExit);

            smoothListView1.Controls.Add(ctrl);

            // hide
            ctrl = new FeedEntryControl();
            SetItemTheme(ctrl);

            // init entry
            entry = new GoogleReader.NET.FeedEntry();
            entry.Title = _locale.GetValue("title_hide");
            entry.EntrySource.Title = _locale.GetValue("info_hide");
            ctrl.Entry = entry;
            ctrl.Image = (ctrl.Height < 34) ? arrow32 : arrow64;
            ctrl.Click += new EventHandler(ActionHide);

            smoothListView1.Controls.Add(ctrl);

            // about
            ctrl = new FeedEntryControl();
            SetItemTheme(ctrl);

            // init entry
            entry = new GoogleReader.NET.FeedEntry();
            entry.Title = _locale.GetValue("title_about");
            entry.EntrySource.Title = _locale.GetValue("info_about");
            ctrl.Entry = entry;
            ctrl.Image = (ctrl.Height < 34) ? arrow32 : arrow64;
            ctrl.Click += new EventHandler(ActionAbout);
            
            smoothListView1.Controls.Add(ctrl);
            
            /////////////
            smoothListView1.ResumeLayout();
        }

        private mcListPanel.SlideEffect GetSlideDirection()
        {
            // The list slides out left when moving to a later panel index, right for an earlier
            // one, and as a blind (items to both sides) when the index is unchanged.
            if (mcPanel1.LastControlIndex < mcPanel1.CurrentControlIndex)
            {
                return mcListPanel.SlideEffect.SlideOutLeft;
            }
            else if (mcPanel1.LastControlIndex > mcPanel1.CurrentControlIndex)
            {
                return mcListPanel.SlideEffect.SlideOutRight;
            }

            return mcListPanel.SlideEffect.SlideOutBlind;
        }

        /// <summary>
        /// Shows a fixed HTML about page in the viewer. The page includes the assembly version and
        /// always opens links externally, whatever the internal browser setting is.
        /// </summary>
        private void ActionAbout(object sender, EventArgs e)
        {
            string version = this.GetType().Assembly.GetName().Version.ToString();
            GoogleReader.NET.FeedEntry aboutEntry = new GoogleReader.NET.FeedEntry();
            aboutEntry.Title = "About tiny GReader";
            aboutEntry.Content = @"
tiny GReader 2010 <a href=""http://zaltator.example"" target=""_blank"">zaltator.example</a><br />
Mail <a href=""mailto:info@zaltator.example"" target=""_blank"">info@zaltator.example</a><br>
Version: " + version + @"<br />
<hr>
<h1>Special thanks to</h1><br /><br />
* Alex Sample for russian locale<br />
* sampleuser $$$<br />
* all from XDA Developers supporting this app<br />
<br>
<h1>Notes</h1><br><br>
>> tiny GReader won't store your username/password anywhere else then encrypted on your device.<br/><br>
>> <a href=""http://donate.example/tinyGReader"" target=""_blank"">tiny GReader will stay free for ever but you may donate whatever you like for tiny GReader via PayPal</a><br><br>
<hr>
<font size=""70%"">
This user license agreement (the ""AGREEMENT"") is an agreement between you (individual or single entity) and zaltator.example (the ""VENDOR""), for the software (the ""SOFTWARE"") that is accompanying this AGREEMENT.<br>
<br>
The SOFTWARE is the property of the VENDOR and is protected by copyright laws and international copyright treaties. The SOFTWARE is not sold, it is licensed - in the case of Freeware applications no cost is involved with using the application. If you wish to use, install or distribute the SOFTWARE you must comply with the terms of this license<br>
<br>
<h1>Terms and Conditions</h1><br>
<br>
<b><u>YOU MAY</u></b><br>
<li>Use the SOFTWARE for personal purposes. Corporations must contact the author for permission to use the software.</li>
<li>You may use the software on as many devices as you want.</li>
<li>You are free to distribute exact copies of the SOFTWARE to anyone, so long as all files, including this license, are included.</li>
<br>
<b><u>YOU MAY NOT</u></b><br>
<li>Sell, rent, lease or requesting donations, for any copies of the SOFTWARE you distribute.</li>
<li>You must include a copy of this license with any copy of the SOFTWARE.</li>
<br>
<b><u>WARRANTY DISCLAIMER</u></b><br>
<br>
The SOFTWARE is supplied ""AS IS"". the VENDOR disclaims all warranties, expressed or implied, including, without limitation, the warranties of merchantability and of fitness for any purpose. The user must assume the entire risk of using the SOFTWARE.<br>
<br>
<b><u>DISCLAIMER OF DAMAGES</u></b><br>
<br>
The VENDOR assumes no liability for damages, direct or consequential, which may result from the use of the SOFTWARE, even if the VENDOR has been advised of the possibility of such damages. Any liability of the seller will be limited to refund the purchase price.<br>
<br>
<b><u>Upgrades, Maintenance and Support</u></b><br>
<br>
During the term of this Agreement, the VENDOR is under no obligation to provide upgrades, maintenance, or installation support for the Software. The VENDOR reserves the right to revoke or modify support provided for the Software at any time, for any or no reason.<br>
</font>
";
            // The about entry replaces whatever the viewer held; it is not part of any feed, so
            // next and previous look up its ID in the reader.
            fvc.Entry = aboutEntry;
            fvc.ExternalBrowser = true;
            ShowFVC();
        }

        /// <summary>
        /// Same reload as the Reload button, without closing the panel.
        /// </summary>
        private void ActionRefresh(object sender, EventArgs e)
        {
            // reload current feed
            reader.GetFeed(reader.CurrentFeedUrl, true);
        }

        /// <summary>
        /// Signing out changes reader.IsAuthenticated, so Home is rebuilt to show the sign-in row.
        /// </summary>
        private void ActionSignOut(object sender, EventArgs e)
        {
            reader.SignOut();
            Home_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// The result arrives through reader_Authenticated, which rebuilds Home while Home is
        /// checked.
        /// </summary>
        void ActionSignIn(object sender, EventArgs e)
        {
            reader.Authenticate();
        }

        private void ActionExit(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Minimizes the window through its native handle instead of closing the app.
        /// </summary>
        void ActionHide(object sender, EventArgs e)
        {
            mcTools.ShowWindow(this.Handle, mcTools.ShowWindowCommands.Minimize);
        }

        /// <summary>
        /// Builds the settings page as editable menu rows. It checks Home as the active button.
        /// Each row's Name is the key SaveSettings matches when reading values back, and the last
        /// row, "save", is the only one with a click handler.
        /// </summary>
        private void ActionSettings(object sender, EventArgs e)
        {                       
            mcTitleBar1.Title = _locale.GetValue("title_settings");
            PushControl(Home);

            smoothListView1.Clear(GetSlideDirection());
            smoothListView1.ViewingType = mcListPanel.ViewType.List;

            smoothListView1.SuspendLayout();

            smoothListView1.ItemMargin = new Size(0, 0);
            // fill with items
            mcMenuItemControl ctrl = null;

            // username
            ctrl = new mcMenuItemControl();            
            // Settings rows take only the foreground and background colours; SetItemTheme applies
            // to feed rows only.
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            brariZa.Misc.mcMenuItem item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_username");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.Text;
            item.Name = "username";
            item.Value = _settings.Username;
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // password
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_password");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.Password;
            item.Name = "password";
            item.Value = _settings.Password;
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // reader on startup
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_loginonstartup");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.CheckedUnchecked;
            item.Name = "loginOnStartup";
            item.Checked = _settings.LoginOnStartup;            
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // initial view
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_initialview");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.TextList;
            item.Name = "initialView";
            // _settings.InitialView indexes views directly, so it must be 0 to 4 here.
            item.Value = views[_settings.InitialView];
            item.StringList.AddRange(views);
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // theme
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_theme");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.TextList;
            item.Name = "theme";
            item.Value = _settings.Theme;
            // The theme list comes from Theme.GetThemes; the stored name is shown as the current
            // value.
            item.StringList.AddRange(Theme.GetThemes());
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // feedcount
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_feedcount");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.TextList;
            item.Name = "feedcount";
            // The count is shown as text and parsed back with Convert.ToInt32 in SaveSettings, so
            // every choice is numeric.
            item.Value = _settings.FeedEntryCount.ToString();
            item.StringList.Add("10");
            item.StringList.Add("20");
            item.StringList.Add("30");
            item.StringList.Add("50");
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // show readitems
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_hidereditems");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.CheckedUnchecked;
            // The row named "hideReadItems" is read from and saved to ShowReadItems, with no
            // inversion either way.
            item.Name = "hideReadItems";
            item.Checked = _settings.ShowReadItems;
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // viewtype
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_view");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.TextList;
            item.Name = "view";
            item.Value = _settings.ViewType;
            item.StringList.AddRange(new string[] { "List", "Tiles" });
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // images
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_tileimages");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.CheckedUnchecked;
            item.Name = "tileImages";
            item.Checked = _settings.LoadTileImages;
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // locale
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_locale");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.TextList;
            item.Name = "locale";
            item.Value = _settings.Locale;
            // Calling GetLocales here also rescans the folder and refreshes _locales before
            // SaveSettings looks up the chosen locale.
            item.StringList.AddRange(GetLocales());
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // internal browser
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_internalbrowser");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.CheckedUnchecked;
            item.Name = "internalBrowser";
            item.Checked = _settings.InternalBrowser;
            ctrl.Item = item;

            smoothListView1.Controls.Add(ctrl);

            // add save
            ctrl = new mcMenuItemControl();
            ctrl.ForeColor = _theme.properties.GetColor("foregroundColor");
            ctrl.BackColor = _theme.properties.GetColor("backgroundColor");
            item = new brariZa.Misc.mcMenuItem();
            item.Text = _locale.GetValue("settings_save");
            item.MenuItemType = brariZa.Misc.mcMenuItemType.None;
            item.Name = "save";
            ctrl.Item = item;
            // Saving runs only from this row, so SaveSettings can expect the list to hold settings
            // rows.
            ctrl.Click += new EventHandler(SaveSettings);

            smoothListView1.Controls.Add(ctrl);

            smoothListView1.ResumeLayout();
        }

        /// <summary>
        /// Scans the i18n folder next to the executable for .properties files. It reads each file's
        /// "locale" value, records the name in order, and maps it to its path in _locales. One
        /// loader object is reused for every file.
        /// </summary>
        private string[] GetLocales()
        {
            ArrayList locales = new ArrayList();
            string[] localePathes = Directory.GetFiles(mcTools.ExecutablePath + "/i18n/", "*.properties");
            brariZa.Misc.mcPropertyManagement loader = new brariZa.Misc.mcPropertyManagement();
            string locale;
            foreach (string filename in localePathes)
            {
                loader.Load(filename);
                locale = loader.GetValue("locale");
                locales.Add(locale);
                // When two files declare the same locale name, the later file's path wins in the
                // map, while the name appears twice in the returned list.
                _locales[locale] = filename;
            }
            // The names follow the order the directory listing returned.
            return (string[])locales.ToArray(typeof(string));
        }

        /// <summary>
        /// The old credentials and theme are kept so the code can tell afterward whether
        /// re-authentication or a theme reload is needed. Every row's value is then copied into
        /// _settings by its Name, and the changes are applied, stored and Home is shown.
        /// </summary>
        private void SaveSettings(object sender, EventArgs e)
        {            
            string username = _settings.Username;
            string password = _settings.Password;
            string theme = _settings.Theme;

            // Each list item is cast to mcMenuItemControl; rows whose Name is not handled below,
            // such as "save", are skipped.
            foreach (mcMenuItemControl ctrl in smoothListView1.Items)
            {
                if (ctrl.Item.Name == "password")
                {
                    _settings.Password = ctrl.Item.Value;
                }
                else if (ctrl.Item.Name == "username")
                {
                    _settings.Username = ctrl.Item.Value;
                }
                else if (ctrl.Item.Name == "feedcount")
                {
                    // Parses choices such as "10" or "50"; a non-numeric value would throw
                    // FormatException.
                    _settings.FeedEntryCount = Convert.ToInt32( ctrl.Item.Value);
                }
                else if (ctrl.Item.Name == "theme")
                {
                    _settings.Theme = ctrl.Item.Value;
                }
                else if (ctrl.Item.Name == "view")
                {
                    _settings.ViewType = ctrl.Item.Value;
                }
                else if (ctrl.Item.Name == "tileImages")
                {
                    _settings.LoadTileImages = ctrl.Item.Checked;
                }
                else if (ctrl.Item.Name == "locale")
                {
                    _settings.Locale = ctrl.Item.Value;
                }
                else if (ctrl.Item.Name == "internalBrowser")
                {
                    _settings.InternalBrowser = ctrl.Item.Checked;
                }
                else if (ctrl.Item.Name == "hideReadItems")
                {
                    _settings.ShowReadItems = ctrl.Item.Checked;
                }
                else if (ctrl.Item.Name == "loginOnStartup")
                {
                    _settings.LoginOnStartup = ctrl.Item.Checked;
                }
                else if (ctrl.Item.Name == "initialView")
                {
                    // Turns the chosen label back into its index in views; a label not in the list
                    // gives -1.
                    _settings.InitialView = ctrl.Item.StringList.IndexOf(ctrl.Item.Value);
                }
            }

            // The theme is reapplied only when its name changed, unlike the locale, which is
            // reloaded on every save.
            if (theme != _settings.Theme)
            {
                SetTheme(_settings.Theme);
            }

            // load locales
            _locale.Load(_locales[_settings.Locale].ToString());
            // Reapplies the button texts and the viewer's strings from the reloaded locale file.
            UpdateLocales();

            // update reader
            reader.FeedEntryCount = _settings.FeedEntryCount;
            reader.ShowReadItems = _settings.ShowReadItems;

            // signout/in
            if (password != _settings.Password || username != _settings.Username)
            {
                // A change to either credential signs out and authenticates again with the new
                // pair; the result returns through reader_Authenticated.
                reader.SignOut();
                reader.Username = _settings.Username;
                reader.Password = _settings.Password;
                reader.Authenticate();
            }

            // serialize
            GoogleReader.NET.SerializationHelper.SerializeToXML(_settings, "settings");
            
            // go home
            Home_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only Shared, Feeds and MarkAllRead carry text; the other buttons show icons only. The
        /// viewer loads its own strings from the same locale file.
        /// </summary>
        private void UpdateLocales()
        {
            Shared.Text = _locale.GetValue("button_shareditems");
            Feeds.Text = _locale.GetValue("button_feeds");
            MarkAllRead.Text = _locale.GetValue("title_allread");

            fvc.UpdateLocales(_locale.Filename);
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Frees the designer container's components only during explicit disposal, then lets
            // the base form release the rest.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
