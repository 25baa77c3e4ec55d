/*
 * Runs GReader's main form as the program builds it, using App.Start, taps on menu entries and
 * clicks on named buttons, and then checks titles, listed entries, panel sizes and files under
 * Ui.ProgramPath. Feeds are placed in the cache with App.Cache before the form starts, so the
 * lists fill without a network. Without a cached feed, each list shows a single "No items"
 * placeholder. Tests that add a theme or a locale delete them again in finally blocks, so later
 * tests start from the English locale and the default theme.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using brariZa;
using brariZa.Misc;
using brariZa.Network;
using brariZa.SmoothListBox;
using GoogleReader.NET;
using GReader;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GReader's jobs, run through Form1 as the program builds it.
    /// </summary>
    public class ProgramTests : ProgramFilesTest
    {
        [Fact]
        public void StartShowsHomeFromLocaleAndTheme()
        {
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                // With nobody signed in, Home offers "Sign in" first. The gray panel colour comes
                // from the default theme.
                Assert.Equal("Home", App.Title(form).Title);
                Assert.Equal(new[] { "Sign in", "Settings", "Refresh", "Exit", "Hide", "About" },
                    App.Entries(form).Select(c => c.Entry.Title).ToArray());
                Assert.Equal("Shared items", App.Button(form, "Shared").Text);
                Assert.Equal(Color.FromArgb(240, 240, 240), App.Panel(form).BackColor);
                form.Close();
            });
        }

        /// <summary>
        /// Finds a settings row by its item Name, not by its shown text, so a changed locale does
        /// not break the lookup. First throws if no row has that name.
        /// </summary>
        static mcMenuItemControl Setting(Form1 form, string name)
        {
            return App.List(form).Items.OfType<mcMenuItemControl>().First(c => c.Item.Name == name);
        }

        static void Tap(Control control)
        {
            App.Press(control);
        }

        [Fact]
        public void SettingsAreEditedSavedAndReadAgain()
        {
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                App.Tap(form, "Settings");
                Assert.Equal("Settings", App.Title(form).Title);
                // The settings page lists twelve rows, and feedcount starts at "10".
                Assert.Equal(12, App.List(form).Items.Count);
                Assert.Equal("10", Setting(form, "feedcount").Item.Value);

                Tap(Setting(form, "username"));
                Ui.Field<TextBox>(Setting(form, "username"), "txtBox").Text = "reader";
                Ui.Field<TextBox>(Setting(form, "password"), "txtBox").Text = "secret";
                // Each tap on a row moves it to its next value: feedcount goes from 10 to 20, view
                // becomes List, and tileImages becomes checked.
                Tap(Setting(form, "feedcount"));
                Tap(Setting(form, "view"));
                Tap(Setting(form, "tileImages"));
                Tap(Setting(form, "loginOnStartup"));
                Assert.Equal("20", Setting(form, "feedcount").Item.Value);
                Assert.Equal("List", Setting(form, "view").Item.Value);
                Assert.True(Setting(form, "tileImages").Item.Checked);

                Tap(Setting(form, "save"));
                // Saving runs a list effect before Home is shown again, so the test waits for it
                // to finish.
                Ui.PumpUntil(() => !App.List(form).IsEffectRunning);
                Assert.Equal("Home", App.Title(form).Title);
                // The saved feed count reaches the reader object as the number 20.
                Assert.Equal(20, App.Reader(form).FeedEntryCount);
                form.Close();

                string stored = File.ReadAllText(Path.Combine(Ui.ProgramPath, "settings"));
                Assert.Contains("<username>reader</username>", stored);
                // The username is stored as plain XML, but the password's text does not appear in
                // the file. It is still read back on the next start.
                Assert.DoesNotContain("secret", stored);

                form = App.Start();
                App.Tap(form, "Settings");
                Assert.Equal("reader", Setting(form, "username").Item.Value);
                Assert.Equal("secret", Setting(form, "password").Item.Value);
                Assert.Equal("20", Setting(form, "feedcount").Item.Value);
                Assert.False(Setting(form, "loginOnStartup").Item.Checked);
                form.Close();
            });
        }

        [Fact]
        public void AddedThemeAndLocaleCanBeChosen()
        {
            string themeDir = Path.Combine(Path.GetTempPath(), "greader-dark");
            string themeZip = Path.Combine(Ui.ProgramPath, "theme", "Dark.zip");
            string localeFile = Path.Combine(Ui.ProgramPath, "i18n", "Test.properties");
            Directory.CreateDirectory(themeDir);
            // Builds a minimal theme: a colour line for each key and a blank 896x192 mipmap.png,
            // zipped as Dark.zip into the theme folder.
            File.WriteAllText(Path.Combine(themeDir, "theme.properties"), "backgroundColor=0,0,0\nforegroundColor=255,255,255\n" +
                "panelBackground=10,10,10\nhtmlLinkColor=0,255,255\nintermediateColor=50,50,50\ninfoColor=0,255,0\nseparatorColor=90,90,90\ntileBackgroundColor=30,30,30\n");
            new Bitmap(896, 192).Save(Path.Combine(themeDir, "mipmap.png"));
            new FastZip().CreateZip(themeZip, themeDir, false, null);
            // The Test locale is a copy of English with only its name and the Home title changed,
            // to "Start".
            File.WriteAllText(localeFile, File.ReadAllText(Path.Combine(Ui.ProgramPath, "i18n", "English.properties"))
                .Replace("locale=English", "locale=Test").Replace("title_home=Home", "title_home=Start"));
            try
            {
                Ui.Run(delegate
                {
                    Form1 form = App.Start();
                    App.Tap(form, "Settings");
                    Assert.Contains("Dark", Setting(form, "theme").Item.StringList);
                    Assert.Contains("Test", Setting(form, "locale").Item.StringList);
                    // Each tap moves the choice to the next entry of its StringList, so the loop
                    // taps until Dark is chosen.
                    while (Setting(form, "theme").Item.Value != "Dark")
                        Tap(Setting(form, "theme"));
                    while (Setting(form, "locale").Item.Value != "Test")
                        Tap(Setting(form, "locale"));
                    Tap(Setting(form, "save"));
                    Ui.PumpUntil(() => !App.List(form).IsEffectRunning);
                    // backgroundColor=0,0,0 from the new theme becomes the form's BackColor after
                    // saving.
                    Assert.Equal(Color.FromArgb(0, 0, 0), form.BackColor);
                    Assert.Equal("Start", App.Title(form).Title);
                    form.Close();
                });
            }
            finally
            {
                File.Delete(themeZip);
                File.Delete(localeFile);
            }
        }

        [Fact]
        public void ListsWithoutAnswerShowNoItems()
        {
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                foreach (string button in new[] { "Reading", "Starred", "Shared", "Feeds", "Reload" })
                {
                    App.Click(form, button);
                    App.Settle(form);
                    FeedEntryControl item = App.Entries(form).Single();
                    Assert.Equal("No items", item.Entry.EntrySource.Title);
                    // "Offline." is added only when mcTools.InternetAvailable is false. Online,
                    // the title is "Not signed in. " with a trailing space.
                    Assert.Equal("Not signed in. " + (mcTools.InternetAvailable ? "" : "Offline."), item.Entry.Title);
                }
                // The last list is the one Feeds opened and Reload loaded again, and it is titled
                // Subscriptions.
                Assert.Equal("Subscriptions", App.Title(form).Title);
                form.Close();
            });
        }

        /// <summary>Paints the list item; a drawing that fails is logged and not kept.</summary>
        static void Painted(FeedEntryControl item)
        {
            using (Bitmap canvas = new Bitmap(item.Width, item.Height))
            using (Graphics g = Graphics.FromImage(canvas))
                Ui.Call(item, "OnPaint", new PaintEventArgs(g, item.ClientRectangle));
            // One painted item leaves exactly one off-screen image in its _offScr table.
            Assert.Equal(1, Ui.Field<System.Collections.Hashtable>(item, "_offScr").Count);
        }

        [Fact]
        public void CachedFeedIsListedAndTiled()
        {
            Feed feed = App.Feed(App.ReadingListUrl, 3);
            // Entry 2 gets a Chinese title, so a title needing another font is both listed and
            // painted.
            feed.Entries[2].Title = "新闻 2";
            App.Cache(feed);
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                App.Click(form, "Reading");
                Assert.Equal(new[] { "Entry 0", "Entry 1", "新闻 2" }, App.Entries(form).Select(c => c.Entry.Title).ToArray());
                // Entries 0 and 2 are drawn in bold and entry 1 is not.
                Assert.Equal(new[] { true, false, true }, App.Entries(form).Select(c => c.Font.Bold).ToArray());
                Assert.Equal(mcListPanel.ViewType.Grid, App.List(form).ViewingType);
                Ui.PumpUntil(() => App.Entries(form)[2].Visible);
                // The default grid view puts the first two entries side by side, on the same row.
                Assert.Equal(App.Entries(form)[0].Top, App.Entries(form)[1].Top);
                Painted(App.Entries(form)[0]);

                // Switches the private settings object to list view. The next click on Reading
                // then lays the entries out one below another.
                Ui.Field<GReader.Settings>(form, "_settings").ViewType = "List";
                App.Click(form, "Reading");
                Assert.Equal(mcListPanel.ViewType.List, App.List(form).ViewingType);
                Ui.PumpUntil(() => App.Entries(form)[2].Visible);
                Assert.True(App.Entries(form)[1].Top > App.Entries(form)[0].Top);
                Painted(App.Entries(form)[0]);
                // a title in Chinese is painted with its own font
                Painted(App.Entries(form)[2]);

                App.Click(form, "MarkAllRead");
                // After MarkAllRead only entry1 is read, the same flags as loaded and the one
                // entry drawn without bold.
                Assert.True(App.Entries(form).All(c => c.Entry.Read == (c.Entry.ID == "entry1")));
                form.Close();
            });
        }

        [Fact]
        public void EntryControlOfAMenuItemLetsGoOfItsPushedLook()
        {
            Ui.Run(delegate
            {
                FeedEntryControl control = new FeedEntryControl(new mcMenuItem());
                App.Press(control);
                Assert.True(Ui.Field<bool>(control, "_pushed"));
                // The pushed look clears by itself within two seconds.
                Assert.True(Ui.PumpUntil(() => !Ui.Field<bool>(control, "_pushed"), 2000));
                control.Dispose();
            });
        }

        [Fact]
        public void CachedSubscriptionsShowTheirUnreadCounts()
        {
            Feed subscriptions = new Feed(@"<object><list name='subscriptions'>
                <object><string name='id'>feed/http://example.org/a</string><string name='title'>A</string></object></list></object>");
            Feed a = App.Feed("http://example.org/a", 3);
            // The feed's ID is the tag form of the subscription's id, which lets its entries be
            // matched to subscription A.
            a.ID = "tag:google.com,2005:reader/feed/http://example.org/a";
            App.Cache(subscriptions, a);
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                App.Click(form, "Feeds");
                FeedEntry entry = App.Entries(form).Single().Entry;
                Assert.Equal("A", entry.Title);
                // The cached feed has three entries with one of them read, which leaves two
                // unread.
                Assert.Equal(2, entry.UnreadCount);
                form.Close();
            });
        }

        [Fact]
        public void SignInQueuesLoginAndSignOutOffersItAgain()
        {
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                App.Settle(form);
                int started = 0;
                // Counts how often the web queue starts, to show that signing in sends its request
                // through that queue.
                mcQueuedWebRequest.StartedQueue += delegate { started++; };
                App.Tap(form, "Sign in");
                Assert.Equal(1, mcQueuedWebRequest.QueuedRequests);
                App.Settle(form);
                Assert.Equal(1, started);
                // No server answers the login, so the reader stays signed out.
                Assert.False(App.Reader(form).IsAuthenticated);

                // Marking the reader as signed in makes Home offer "Sign out", and tapping it
                // returns the first entry to "Sign in".
                App.Reader(form).IsAuthenticated = true;
                App.Click(form, "Home");
                App.Tap(form, "Sign out");
                Assert.False(App.Reader(form).IsAuthenticated);
                Assert.Equal("Sign in", App.Entries(form)[0].Entry.Title);
                form.Close();
            });
        }

        [Fact]
        public void BottomPanelOpensClosesAndDrags()
        {
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                brariZa.mcPanel panel = App.Panel(form);
                // Closed, the panel is 38 pixels high. The MoreMenu button opens it to 120 and
                // closes it again.
                Ui.PumpUntil(() => !panel.PanelIsOpen && panel.Height == 38);
                // open: down to the wide buttons (Shared, Feeds; Mark all read is hidden at Home)
                App.Button(form, "MoreMenu").PerformClick();
                Assert.True(Ui.PumpUntil(() => panel.Height == 120));
                App.Button(form, "MoreMenu").PerformClick();
                Assert.True(Ui.PumpUntil(() => panel.Height == 38));

                // dragging the Home button up by 100 pixels, then letting go, opens the panel
                Control home = App.Button(form, "Home");
                Ui.Call(home, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                // Moving from y 10 to y -90 drags the Home button 100 pixels up, and the panel
                // grows while the drag goes on.
                Ui.Call(home, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 10, -90, 0));
                Assert.True(panel.Height > 38);
                Ui.Call(home, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, -90, 0));
                // Letting go after the drag completes the opening to the full 120 pixels.
                Assert.True(Ui.PumpUntil(() => panel.Height == 120));
                form.Close();
            });
        }

        [Fact]
        public void HideMinimisesThroughTheWindowSystem()
        {
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                App.Tap(form, "Hide");
                // the window manager iconifies the window a moment later
                Assert.True(Ui.PumpUntil(() => form.WindowState == FormWindowState.Minimized));
                form.Close();
            });
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            Form1 form = null;
            Ui.Run(delegate
            {
                form = App.Start();
                App.Tap(form, "Exit");
            });
            Assert.True(Ui.LoopEnded());
            // Tapping Exit disposes the form as well as ending the loop.
            Assert.True(form.IsDisposed);
        }
    }
}
