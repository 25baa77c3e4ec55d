/*
 * Tests of the entry viewer. Each test runs its body on the shared UI thread through Ui.Run,
 * builds the program with the App helpers and checks the viewer through its private fields, read
 * by reflection with Ui.Field. Most tests cache a reading list of three entries and open the first
 * one. Every test closes the form before its body returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using brariZa;
using brariZa.BaseConntrols;
using brariZa.Network;
using GoogleReader.NET;
using GReader;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The entry viewer as Form1 opens it.
    /// </summary>
    public class ViewerTests : ProgramFilesTest
    {
        /// <summary>
        /// The feed is cached before App.Start, so the list that the Reading click shows has three
        /// entries, and tapping the first one leaves the viewer on entry0.
        /// </summary>
        static Form1 OpenFirstEntry()
        {
            App.Cache(App.Feed(App.ReadingListUrl, 3));
            Form1 form = App.Start();
            App.Click(form, "Reading");
            App.Tap(form, "Entry 0");
            return form;
        }

        /// <summary>
        /// Looks up the viewer's button field by name, so a wrong name throws MissingFieldException
        /// from Ui.Field.
        /// </summary>
        static mcSimpleButton Button(Form1 form, string name) { return Ui.Field<mcSimpleButton>(App.Viewer(form), name); }

        static List<Token> Tokens(Form1 form)
        {
            // The tokens are the pieces of parsed HTML held by the viewer's HTMLPanel field
            // "html"; the tests check their font, position, tag and brush.
            return Ui.Field<List<Token>>(Ui.Field<HTMLPanel>(App.Viewer(form), "html"), "m_tokens");
        }

        [Fact]
        public void EntryFromListIsShownAsHtml()
        {
            Ui.Run(delegate
            {
                Form1 form = OpenFirstEntry();
                Assert.True(App.Viewer(form).Visible);
                Assert.False(App.List(form).Visible);
                Assert.Equal("entry0", App.Viewer(form).Entry.ID);
                Assert.Equal("Close", Button(form, "close").Text);
                // Tokens keep their trailing space, so the matches use exact text such as "Text "
                // and "Entry ".
                Token bold = Tokens(form).First(t => t.Text == "entry");
                Assert.True(bold.Font.Bold);
                Assert.False(Tokens(form).First(t => t.Text == "Text ").Font.Bold);
                // <p> breaks the line: the content starts below the title
                Assert.True(Tokens(form).First(t => t.Text == "Text ").ClientRectangle.Top > Tokens(form).First(t => t.Text == "Entry ").ClientRectangle.Top);
                form.Close();
            });
        }

        [Fact]
        public void NextAndPreviousStopAtTheEnds()
        {
            Ui.Run(delegate
            {
                // With three entries, previous on entry0 and next on entry2 leave the viewer where
                // it is.
                Form1 form = OpenFirstEntry();
                Button(form, "previous").PerformClick();
                Assert.Equal("entry0", App.Viewer(form).Entry.ID);
                Button(form, "next").PerformClick();
                Assert.Equal("entry1", App.Viewer(form).Entry.ID);
                Button(form, "next").PerformClick();
                Assert.Equal("entry2", App.Viewer(form).Entry.ID);
                Button(form, "next").PerformClick();
                Assert.Equal("entry2", App.Viewer(form).Entry.ID);
                Button(form, "previous").PerformClick();
                Assert.Equal("entry1", App.Viewer(form).Entry.ID);
                form.Close();
            });
        }

        [Fact]
        public void CloseReturnsToTheList()
        {
            Ui.Run(delegate
            {
                Form1 form = OpenFirstEntry();
                Button(form, "close").PerformClick();
                Assert.False(App.Viewer(form).Visible);
                Assert.True(App.List(form).Visible);
                // Closing the viewer keeps all three cached entries in the list.
                Assert.Equal(3, App.Entries(form).Count);
                form.Close();
            });
        }

        [Fact]
        public void ActionsSendNothingWhenNotSignedIn()
        {
            Ui.Run(delegate
            {
                Form1 form = OpenFirstEntry();
                FeedEntry entry = App.Viewer(form).Entry;
                // Counts Changed events, so the test can show that no button changed the entry or
                // queued a web request while nobody is signed in.
                int changes = 0;
                entry.Changed += delegate { changes++; };
                foreach (string button in new[] { "read", "star", "like", "share" })
                    Button(form, button).PerformClick();
                Assert.Equal(0, mcQueuedWebRequest.QueuedRequests);
                Assert.Equal(0, changes);
                Assert.False(entry.Read || entry.Starred || entry.Like || entry.Shared);
                form.Close();
            });
        }

        [Fact]
        public void AboutShowsLinksAndHeadings()
        {
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                App.Tap(form, "About");
                Assert.True(App.Viewer(form).Visible);
                Assert.True(App.Viewer(form).ExternalBrowser);
                List<Token> tokens = Tokens(form);
                // The link is found by its opening tag, and the token right after it is the link
                // text, which must be marked as in a link and drawn with the colour (0, 0, 238).
                Token link = tokens.First(t => t.Tag != null && t.Tag.StartsWith("<a href="));
                Assert.Equal("http://zaltator.example", link.Attribute);
                Token linked = tokens[tokens.IndexOf(link) + 1];
                Assert.True(linked.IsInLink);
                Assert.Equal(Color.FromArgb(0, 0, 238), ((SolidBrush)linked.TextBrush).Color);
                // The heading only needs a laid-out rectangle, not a particular position.
                Token heading = tokens.First(t => t.Tag == "<h1>");
                Assert.NotEqual(Rectangle.Empty, heading.ClientRectangle);
                form.Close();
            });
        }

        [Fact]
        public void EmailStartsAMailtoLink()
        {
            Ui.Run(delegate
            {
                Form1 form = OpenFirstEntry();
                // Mono here opens no address with Process.Start, so the start fails.
                Exception error = Record.Exception(() => Button(form, "email").PerformClick());
                Assert.IsType<System.ComponentModel.Win32Exception>(error);
                // The stack trace shows that the exception came from FeedEntry.Email, so the click
                // got as far as starting the mailto link.
                Assert.Contains("FeedEntry.Email", error.StackTrace);
                form.Close();
            });
        }
    }
}
