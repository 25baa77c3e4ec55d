/*
 * Tests brariZa's controls, dialogs, storage, timer and HTTP helpers on their own, without
 * GReader's main form. ShowDialog starts a WinForms timer before opening a modal dialog, so each
 * test's steps run inside that dialog's message loop, and any failure is carried back out once the
 * dialog has closed. TapOn, Painted and RedImage build the clicks, paint snapshots and images that
 * the control tests check pixel by pixel. The storage and network tests write files under
 * Ui.ProgramPath or start a loopback HttpListener, and they remove what they create.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using brariZa;
using brariZa.BaseConntrols;
using brariZa.Misc;
using brariZa.SmoothListBox;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What brariZa offers its callers besides what GReader uses.
    /// </summary>
    public class LibraryTests : ProgramFilesTest
    {
        /// <summary>
        /// Shows the dialog and runs the action from its message loop once the condition holds.
        /// A failing action, or a condition that never holds, closes the dialog and fails the test.
        /// </summary>
        static DialogResult ShowDialog(Form dialog, Func<DialogResult> show, Func<bool> condition, Action action)
        {
            // Holds the exception from the tick handler so that it is thrown to the test after
            // show() has returned, and not from inside the dialog's message loop.
            Exception error = null;
            // Deadline of ten seconds. Once it passes, the tick goes ahead anyway, so the re-check
            // of the condition below fails and closes the dialog instead of leaving it open.
            DateTime end = DateTime.Now.AddSeconds(10);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            // Checks the condition every 50 ms, which is about 200 checks before the deadline.
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // Keeps waiting only while the dialog is not ready and time remains.
                if (!condition() && DateTime.Now < end)
                    return;
                // Stops the timer before the action runs. The action presses controls and may
                // process messages, and a running timer could then fire again and run the action a
                // second time.
                timer.Stop();
                try
                {
                    // Reached either because the condition held or because the deadline passed.
                    // Checking again turns a timeout into a test failure.
                    Assert.True(condition(), "the dialog did not get ready");
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                    // Closing the dialog ends its modal loop, so show() returns and the error can
                    // be thrown. Without this the test would block forever.
                    dialog.Close();
                }
            };
            // Started before show() because show() blocks until the dialog closes.
            timer.Start();
            DialogResult result = show();
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>A tap at the middle of an mcControl, through its container.</summary>
        static void TapOn(mcControl control)
        {
            // Coordinates are in the parent's space. For example, a control with Left 10 and Width
            // 20 is tapped at x = 10 + 20/2 = 20.
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, control.Left + control.Width / 2, control.Top + control.Height / 2, 0);
            // Down and up use the same point. A release away from the press raises no click, as
            // the container test shows.
            Ui.Call(control.Parent, "OnMouseDown", e);
            Ui.Call(control.Parent, "OnMouseUp", e);
        }

        /// <summary>
        /// Runs the control's OnPaint on a new bitmap of the control's size and returns that bitmap
        /// for pixel checks. The caller owns the bitmap.
        /// </summary>
        static Bitmap Painted(Control control)
        {
            Bitmap canvas = new Bitmap(control.Width, control.Height);
            using (Graphics g = Graphics.FromImage(canvas))
                Ui.Call(control, "OnPaint", new PaintEventArgs(g, control.ClientRectangle));
            return canvas;
        }

        /// <summary>
        /// Makes a solid red square of the given size and loads it through
        /// mcAlphaImage.CreateFromStream, so the image reaches the controls by the library's own
        /// loader.
        /// </summary>
        static mcAlphaImage RedImage(int size)
        {
            Bitmap red = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(red))
                g.Clear(Color.Red);
            MemoryStream stream = new MemoryStream();
            red.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            // Save leaves the stream at its end, so the position is rewound or the loader would
            // read nothing.
            stream.Position = 0;
            return mcAlphaImage.CreateFromStream(stream);
        }

        [Fact]
        public void InputBoxGivesTheTypedText()
        {
            Ui.Run(delegate
            {
                InputBox box = new InputBox();
                // The box.Visible condition holds the action back until the dialog is on screen.
                // The action then types a value and taps the dialog's OK button, whose field is
                // named btnOK2.
                Assert.Equal(DialogResult.OK, ShowDialog(box, () => box.ShowDialog("Your name?"), () => box.Visible, delegate
                {
                    box.Value = "typed";
                    TapOn(Ui.Field<mcButton>(box, "btnOK2"));
                }));
                // Message and Value are still readable after the dialog has closed.
                Assert.Equal("Your name?", box.Message);
                Assert.Equal("typed", box.Value);
            });
        }

        [Fact]
        public void MenuOpensSubItemsAndGivesTheChoice()
        {
            Ui.Run(delegate
            {
                mcMenu menu = new mcMenu();
                // Builds a three-level menu: Colours holds Red, Blue and More, More holds twelve
                // shades, and Quit sits beside Colours at the top.
                mcMenuItem colours = new mcMenuItem(), red = new mcMenuItem(), blue = new mcMenuItem(), more = new mcMenuItem(), quit = new mcMenuItem();
                colours.Text = "Colours";
                red.Text = "Red";
                blue.Text = "Blue";
                more.Text = "More";
                quit.Text = "Quit";
                colours.SubItems.Add(red);
                colours.SubItems.Add(blue);
                colours.SubItems.Add(more);
                // Twelve shades make the third level taller than the form, which is checked below.
                for (int i = 0; i < 12; i++)
                {
                    mcMenuItem shade = new mcMenuItem();
                    shade.Text = "Shade " + i;
                    more.SubItems.Add(shade);
                }
                menu.Items.Add(colours);
                menu.Items.Add(quit);
                mcListPanel list = Ui.Field<mcListPanel>(menu, "menuList");
                // Reads the texts of the entries that menuList lists right now, so each level can
                // be compared after a press.
                Func<string[]> shown = () => list.Items.Cast<mcMenuItemControl>().Select(c => c.Item.Text).ToArray();
                Assert.Equal(DialogResult.OK, ShowDialog(menu, menu.ShowDialog, () => menu.Visible, delegate
                {
                    // the activation a window manager gives; Xvfb alone has none
                    Ui.Call(menu, "OnActivated", EventArgs.Empty);
                    Assert.Equal(2, list.Items.Count);
                    App.Press(list.Items[0]);
                    Assert.Equal(new[] { "Red", "Blue", "More" }, shown());
                    // Three entries give an ItemsHeight of 90.
                    Assert.Equal(90, list.ItemsHeight);
                    // a level too long for the form fills it below the toolbar again
                    App.Press(list.Items[2]);
                    Assert.Equal(12, list.Items.Count);
                    // The long level ends 20 pixels above the bottom of the client area.
                    Assert.Equal(menu.ClientSize.Height - 20, list.Bottom);
                    // Back climbs one level each time
                    TapOn(Ui.Field<mcButton>(menu, "backButton"));
                    Assert.Equal(new[] { "Red", "Blue", "More" }, shown());
                    TapOn(Ui.Field<mcButton>(menu, "backButton"));
                    Assert.Equal(new[] { "Colours", "Quit" }, shown());
                    // The first press opens Colours again. The second press picks Red, a leaf with
                    // no sub-items, which ends the dialog with OK and sets SelectedItem.
                    App.Press(list.Items[0]);
                    App.Press(list.Items[0]);
                }));
                Assert.Same(red, menu.SelectedItem);
                // Adding Red to Colours.SubItems made Colours its Parent.
                Assert.Same(colours, red.Parent);
            });
        }

        [Fact]
        public void OptionAndMenuItemsFollowTheListSelection()
        {
            Ui.Run(delegate
            {
                Form form = new Form();
                form.Show();
                mcOptionsListView view = new mcOptionsListView();
                view.Size = new Size(240, 300);
                form.Controls.Add(view);
                // The group row, "General", heads the list. Sound belongs to that group, and Level
                // has no group.
                mcOptionsListView.OptionItem group = new mcOptionsListView.OptionItem(), sound = new mcOptionsListView.OptionItem(), level = new mcOptionsListView.OptionItem();
                group.IsGroup = true;
                group.Group = "General";
                sound.Group = "General";
                sound.Text = "Sound";
                sound.OptionType = mcOptionsListView.OptionTypes.Boolean;
                sound.Value = false;
                level.Text = "Level";
                level.OptionType = mcOptionsListView.OptionTypes.MultiString;
                level.Value = new[] { "easy", "hard" };
                mcOptionsListItem[] items = new[] { group, sound, level }.Select(o => new mcOptionsListItem(o)).ToArray();
                GeneralMenuItem menuItem = new GeneralMenuItem("Menu", null);
                foreach (Control c in items)
                    view.AddItem(c);
                view.AddItem(menuItem);
                // The menu item is added last, so once it is visible the list has laid out all of
                // its items.
                Ui.PumpUntil(() => menuItem.Visible);
                // OptionsKey joins the option's Group and Text with a dot.
                Assert.Equal("General.Sound", items[1].OptionsKey);

                App.Press(items[1]);
                // One press flips the Boolean option from false to true.
                Assert.Equal(true, sound.Value);
                App.Press(items[2]);
                App.Press(items[2]);
                // Two presses on the two-value option end on index 0, and the earlier Boolean
                // value is left unchanged.
                Assert.Equal(0, level.SelectedValue);
                Assert.Equal(true, sound.Value);
                App.Press(menuItem);
                // The menu item's pushed look follows the list selection: pressing another item
                // clears it.
                Assert.True(menuItem.Pushed);
                App.Press(items[1]);
                Assert.False(menuItem.Pushed);
                form.Close();
            });
        }

        [Fact]
        public void ContainersDrawTheirMcControls()
        {
            Ui.Run(delegate
            {
                Form form = new Form();
                form.Show();
                mcPanel panel = new mcPanel();
                // An opaque white background lets the test below tell the label's dark text apart
                // from the panel.
                panel.Transparent = false;
                panel.BackColor = Color.White;
                panel.Size = new Size(200, 100);
                mcPictureBox picture = new mcPictureBox();
                picture.Bounds = new Rectangle(10, 10, 20, 20);
                picture.Image = RedImage(20);
                mcLable label = new mcLable();
                label.Bounds = new Rectangle(40, 0, 150, 30);
                label.Text = "Hello";
                label.ForeColor = Color.Black;
                mcRoundPanel round = new mcRoundPanel();
                round.Bounds = new Rectangle(0, 50, 200, 50);
                mcButton button = new mcButton();
                button.Location = new Point(40, 60);
                button.Text = "OK";
                int clicks = 0;
                button.Click += delegate { clicks++; };
                panel.Controls.AddRange(new Control[] { picture, label, round, button });
                form.Controls.Add(panel);

                Bitmap painted = Painted(panel);
                // Pixel (20,20) lies inside the picture's rectangle (10,10,20,20), so it must be
                // pure red.
                Assert.Equal(Color.Red.ToArgb(), painted.GetPixel(20, 20).ToArgb());
                // Scans the label's rectangle, x 40 to 189 and y 0 to 29, for at least one pixel
                // whose red channel is below 128, which shows that the black text was drawn.
                Assert.Contains(Enumerable.Range(40, 150).SelectMany(x => Enumerable.Range(0, 30).Select(y => painted.GetPixel(x, y).R)), r => r < 128);
                TapOn(button);
                Assert.Equal(1, clicks);
                // a press let go beside the button raises no click, and the button looks unpushed again
                Ui.Call(panel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, button.Left + 5, button.Top + 5, 0));
                // The release point (5,5) lies outside the button, which starts at (40,60).
                Ui.Call(panel, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal(1, clicks);
                // Neither the private pushed flag nor implicit_press may remain set.
                Assert.False(Ui.Field<bool>(button, "pushed") || Ui.Field<bool>(button, "implicit_press"));
                // the panel slides open to the bottom of its visible mcControls
                panel.SlideOpen();
                Assert.True(Ui.PumpUntil(() => panel.Height == 106));

                mcForm mcform = new mcForm();
                mcPictureBox onForm = new mcPictureBox();
                onForm.Bounds = new Rectangle(5, 5, 10, 10);
                onForm.Image = RedImage(10);
                mcform.Controls.Add(onForm);
                mcform.Show();
                // Pixel (8,8) lies inside the picture at (5,5,10,10), so an mcForm also paints its
                // mcControls.
                Assert.Equal(Color.Red.ToArgb(), Painted(mcform).GetPixel(8, 8).ToArgb());
                mcform.Close();
                form.Close();
            });
        }

        [Fact]
        public void ToolbarAnimationsAndImages()
        {
            Ui.Run(delegate
            {
                mcToolbar toolbar = new mcToolbar();
                // docking at the top takes the background from the embedded images
                toolbar.Dock = DockStyle.Top;
                Assert.NotEqual(0, toolbar.Image.Width);

                mcAnimatedPictureBox animation = new mcAnimatedPictureBox();
                animation.Size = new Size(10, 10);
                animation.Images.Add(new Bitmap(10, 10));
                animation.Images.Add(new Bitmap(10, 10));
                Painted(animation);
                // Each paint moves to the next frame, and with two frames the index wraps from 1
                // back to 0.
                Assert.Equal(1, Ui.Field<int>(animation, "curImg"));
                Painted(animation);
                Assert.Equal(0, Ui.Field<int>(animation, "curImg"));
                // disposing a running animation stops it
                animation.Start();
                animation.Dispose();
                Assert.False(Ui.Field<System.Windows.Forms.Timer>(animation, "intervalTimer").Enabled);

                Form form = new Form();
                mcPendingAnimation pending = new mcPendingAnimation();
                form.Controls.Add(pending);
                form.Show();
                int start = Ui.Field<int>(pending, "counter");
                // The counter of a shown mcPendingAnimation must rise by at least two steps, which
                // proves it runs by itself.
                Assert.True(Ui.PumpUntil(() => Ui.Field<int>(pending, "counter") > start + 1));
                form.Close();

                // The two ".." steps cancel "i18n" and "theme", so the file lands at
                // ProgramPath/arrow.png.
                string file = Path.Combine(Ui.ProgramPath, "i18n", "..", "theme", "..", "arrow.png");
                mcTools.LoadFromResource("GReader.Resources.arrow64.png").Save(file);
                // The file holds GReader's 64-pixel arrow, which the file loader reads back at its
                // full width.
                Assert.Equal(64, mcAlphaImage.CreateFromFile(file).Width);
                Assert.Equal(32, mcAlphaImage.CreateFromResource("Tests.arrow32.png").Height);
                // A resource that does not exist gives an image of width 0, not an exception.
                Assert.Equal(0, mcAlphaImage.CreateFromResource("Tests.missing.png").Width);
                File.Delete(file);
            });
        }

        [Fact]
        public void ScoresAreSortedAndStored()
        {
            ScoreList scores = new ScoreList();
            scores.AddItem(new ScoreList.PlayerScore("ann", "easy", 10));
            scores.AddItem(new ScoreList.PlayerScore("bob", "easy", 30));
            scores.AddItem(new ScoreList.PlayerScore("cid", "hard", 20));
            // AddItem keeps the list in falling order of points: 10, 30 and 20 are inserted and
            // give 30, 20, 10.
            Assert.Equal(new[] { 30, 20, 10 }, scores.Items.Select(s => s.points).ToArray());
            XmlSerializer serializer = new XmlSerializer(typeof(ScoreList));
            StringWriter xml = new StringWriter();
            serializer.Serialize(xml, scores);
            ScoreList read = (ScoreList)serializer.Deserialize(new StringReader(xml.ToString()));
            // The XML round trip keeps that order, so the names come back as bob (30), cid (20),
            // ann (10).
            Assert.Equal(new[] { "bob", "cid", "ann" }, read.Items.Select(s => s.name).ToArray());
        }

        [Fact]
        public void SettingsAndXmlValuesAreSavedAndLoaded()
        {
            string settingsFile = Path.Combine(Ui.ProgramPath, "mcSettings.xml");
            // Deleting the file first means its existence afterwards proves that Save wrote it.
            File.Delete(settingsFile);
            Settings.SetValue("user", "ann");
            Settings.Save();
            Assert.True(File.Exists(settingsFile));
            Settings.SetValue("user", "bob");
            // Load replaces the unsaved "bob" in memory with the saved "ann".
            Settings.Load();
            Assert.Equal("ann", Settings.GetValue("user", "none"));
            // A key that was never set returns the given default.
            Assert.Equal("none", Settings.GetValue("other", "none"));

            XMLWrapper wrapper = new XMLWrapper("test.xml");
            wrapper.SetValue("/configuration/settings/user/name", "ann");
            wrapper.SetValue("/settings/user/mail", "ann@example.org");
            wrapper.Save();
            XMLWrapper read = new XMLWrapper("test.xml");
            // a wrapper of another file holds its own document
            new XMLWrapper("other.xml").SetValue("/settings/user/name", "bob");
            Assert.Equal("ann", read.GetValue("/settings/user/name", "x"));
            Assert.Equal("ann@example.org", read.GetValue("/settings/user/mail", "x"));
            Assert.Equal("x", read.GetValue("/settings/user/phone", "x"));
            // The hidden path separator makes each new path build its parents again.
            Assert.Equal(2, Ui.Field<System.Xml.XmlDocument>(read, "doc").SelectNodes("/settings/user").Count);
            // Removes the files this test left under ProgramPath, so later tests start without
            // stored values.
            File.Delete(Path.Combine(Ui.ProgramPath, "mcSettings.xmltest.xml"));
            File.Delete(settingsFile);
        }

        [Fact]
        public void TrialTimeRunsOutUnregistered()
        {
            Ui.Run(delegate
            {
                bool elapsed = false;
                // The handler is attached before Seconds is shortened, so an elapse that comes
                // right away is not missed.
                Registration.TrialTimeElapsed += delegate { elapsed = true; };
                // A one-second trial lets the event fire well within the 8000 wait given below.
                Registration.Seconds = 1;
                Assert.False(Registration.IsRegistered);
                Assert.True(Ui.PumpUntil(() => elapsed, 8000));
                // Running out of trial time leaves the program unregistered.
                Assert.False(Registration.IsRegistered);
            });
        }

        [Fact]
        public void HttpGetAndPostToALocalServer()
        {
            // Binding port 0 lets the system pick a free port. Its number is read and the port
            // freed again, so HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = string.Format("http://127.0.0.1:{0}/feed", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();
            HttpListener server = new HttpListener();
            // Strips "feed", so the listener's prefix is the server root, which ends with the
            // slash HttpListener requires.
            server.Prefixes.Add(url.Replace("feed", ""));
            server.Start();
            Thread serving = new Thread(delegate ()
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        // Echoes the method, the path and the body. A GET with an empty body gives
                        // "GET /feed " with a trailing space.
                        byte[] answer = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
                        context.Response.ContentLength64 = answer.Length;
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        // Closing the response ends this exchange so the loop can accept the next
                        // request.
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the server stopped
                }
            });
            // A background thread cannot keep the test process alive if GetContext never returns.
            serving.IsBackground = true;
            serving.Start();
            try
            {
                foreach (AsyncHttpResponse.Method method in new[] { AsyncHttpResponse.Method.Get, AsyncHttpResponse.Method.Post })
                {
                    AsyncHttpResponse request = new AsyncHttpResponse();
                    ManualResetEvent done = new ManualResetEvent(false);
                    string got = null;
                    request.Response += delegate (object sender, AsyncHttpResponseObject o) { got = o.Response; done.Set(); };
                    // The body "a=1" shows up in the echo only for POST; the expected GET answer
                    // has an empty body.
                    request.CallAsyncronous(url, new[] { "" }, "a=1", method);
                    // Fails the test when no Response event arrives within ten seconds.
                    Assert.True(done.WaitOne(10000));
                    Assert.Equal(method == AsyncHttpResponse.Method.Get ? "GET /feed " : "POST /feed a=1", got);
                }

                // each answer gives its connection back, so more calls than connections all get one
                string[] answers = new string[3];
                // The three calls run on their own thread so that Join can limit the wait to ten
                // seconds. A call that throws WebException leaves its slot null, and the check
                // below then fails.
                Thread calling = new Thread(delegate ()
                {
                    try
                    {
                        for (int i = 0; i < answers.Length; i++)
                            answers[i] = new AsyncHttpResponse().GetResponse(url, "", AsyncHttpResponse.Method.Get).Response;
                    }
                    catch (WebException)
                    {
                        // a call that waited in vain for a connection
                    }
                });
                calling.IsBackground = true;
                calling.Start();
                Assert.True(calling.Join(10000));
                Assert.Equal(new[] { "GET /feed ", "GET /feed ", "GET /feed " }, answers);
            }
            finally
            {
                // Stop makes the pending GetContext throw, which ends the serving loop. Join then
                // waits up to five seconds for that thread.
                server.Stop();
                serving.Join(5000);
            }
        }

        [Fact]
        public void SoundFromResourceIsExtractedAndPlayed()
        {
            // The resource is written under its own name in ProgramPath. Deleting the file first
            // makes the existence check prove the extraction.
            string file = Path.Combine(Ui.ProgramPath, "Tests.beep.wav");
            File.Delete(file);
            WMPce player = new WMPce();
            player.PlaySoundFromResource("Tests.beep.wav");
            Assert.True(File.Exists(file));
            // The player object is read before the failing call, so its state can still be checked
            // after it has been freed.
            WMPLib.WindowsMediaPlayer media = Ui.Field<WMPLib.WindowsMediaPlayer>(player, "player");

            // a sound that can't be found ends in the error status, and the player is freed
            player.PlaySoundFromResource("Tests.missing.wav");
            Assert.Equal(WMPLib.WMPPlayState.wmppsUndefined, media.playState);
            File.Delete(file);
        }
    }
}
