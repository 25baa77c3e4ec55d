/*
 * Checks the reader layer under GReader's lists: parsing Atom, RSS and subscription or
 * unread-count XML into Feed and FeedEntry objects, finding feeds in the cache, and moving between
 * entries. It also checks how failed or refused web answers are handled, and starting with an
 * unreadable settings file. Web requests are held back with mcQueuedWebRequest.Suspend and
 * answered by hand. Waiting takes the first queued request's callback by reflection, and Answer
 * builds the response object passed to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using brariZa.Network;
using GoogleReader.NET;
using GReader;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules the lists rest on: parsing the reader's XML, the feed cache, and what is stored.
    /// </summary>
    public class ReaderTests : ProgramFilesTest
    {
        /// <summary>
        /// Entry e1 carries every optional part: author, link, summary, state, label and plain
        /// categories, and a source. Entry e2 has only an id and a title. Entry e3 is read but also
        /// kept unread.
        /// </summary>
        const string Atom = @"<feed xmlns='http://www.w3.org/2005/Atom' xmlns:gr='http://www.google.com/schemas/reader/atom/'>
  <id>tag:google.com,2005:reader/user/1/state/com.google/reading-list</id>
  <title>Reading &amp;amp; list</title>
  <link rel='self' href='https://www.google.com/reader/atom/user/-/state/com.google/reading-list'/>
  <author><name>me</name></author>
  <entry>
    <id>e1</id><title>First</title><published>2010-05-01T10:00:00Z</published>
    <author><name>(author unknown)</name></author>
    <link rel='alternate' href='http://example.org/1'/>
    <summary>&lt;b&gt;short&lt;/b&gt;</summary>
    <category term='user/1/state/com.google/read' label='read'/>
    <category term='user/1/state/com.google/starred' label='starred'/>
    <category term='user/1/label/news' label='news'/>
    <category term='plain'/>
    <source gr:stream-id='feed/http://example.org/rss'><id>src1</id><title>Example</title></source>
  </entry>
  <entry><id>e2</id><title>No date</title></entry>
  <entry><id>e3</id><title>After</title><published>2010-05-02T10:00:00Z</published>
    <category term='user/1/state/com.google/read' label='read'/>
    <category term='user/1/state/com.google/kept-unread' label='kept-unread'/></entry>
</feed>";

        [Fact]
        public void AtomEntriesAreReadAlsoWithoutDateOrSource()
        {
            Feed feed = new Feed(Atom);
            Assert.Equal(Types.FormatType.GoggleAtom, feed.FormatType);
            // The title is decoded twice: the XML parser turns "&amp;amp;" into "&amp;", and the
            // feed then turns that into "&".
            Assert.Equal("Reading & list", feed.Title);
            Assert.Equal(App.ReadingListUrl, feed.Url);
            Assert.Equal(new[] { "e1", "e2", "e3" }, feed.Entries.Select(e => e.ID).ToArray());
            // A missing publish date becomes DateTime.MaxValue, and a missing source gets an empty
            // Url.
            Assert.Equal(DateTime.MaxValue, feed.Entries[1].Published);
            Assert.Equal("", feed.Entries[1].EntrySource.Url);
            // kept unread, though it was read once
            Assert.False(feed.Entries[2].Read);
            FeedEntry entry = feed.Entries[0];
            // The placeholder "(author unknown)" is shown as "Unknown Author".
            Assert.Equal("Unknown Author", entry.Author);
            Assert.Equal("<b>short</b>", entry.Summary);
            Assert.Equal("http://example.org/1", entry.Url);
            // The read and starred state categories become flags, not tags, and Like stays false
            // when no such category is given.
            Assert.True(entry.Read && entry.Starred && !entry.Like);
            // Only the label category goes to Tags, and only the term without a user path goes to
            // Categories.
            Assert.Equal(new[] { "news" }, entry.Tags.ToArray());
            Assert.Equal(new[] { "plain" }, entry.Categories.ToArray());
            // The source Url is the gr:stream-id with its "feed/" prefix removed.
            Assert.Equal("http://example.org/rss", entry.EntrySource.Url);
        }

        [Fact]
        public void RssItemsTakeTheChannelAsSource()
        {
            Feed feed = new Feed(@"<rss><channel><title>News &amp;amp; more</title><link>http://example.org/</link>
              <item><title>One</title><link>http://example.org/1</link><guid>g1</guid><description>&lt;p&gt;Text&lt;/p&gt;</description></item>
              <item><title>Two</title><guid>g2</guid></item></channel></rss>");
            // An RSS feed takes its ID from the channel link and its entry IDs from each guid.
            Assert.Equal("http://example.org/", feed.ID);
            Assert.Equal(new[] { "g1", "g2" }, feed.Entries.Select(e => e.ID).ToArray());
            Assert.Equal("<p>Text</p>", feed.Entries[0].Content);
            // Every item's source is the channel, whose title is decoded twice just like the Atom
            // title.
            Assert.Equal("News & more", feed.Entries[1].EntrySource.Title);
        }

        const string Subscriptions = @"<object><list name='subscriptions'>
            <object><string name='id'>feed/http://example.org/a</string><string name='title'>A</string><string name='htmlUrl'>http://example.org/</string></object>
            <object><string name='id'>feed/http://example.org/b</string><string name='title'>B</string></object></list></object>";

        [Fact]
        public void UnreadCountsFillTheCachedSubscriptions()
        {
            Feed subscriptions = new Feed(Subscriptions);
            Assert.Equal(Types.FormatType.GoogleFeedlist, subscriptions.FormatType);
            // A subscription list gets the fixed ID "subscriptions/com.google", which is the feed
            // the cache is filled with.
            Assert.Equal("subscriptions/com.google", subscriptions.ID);
            App.Cache(subscriptions);
            GoogleReader.NET.GoogleReader reader = new GoogleReader.NET.GoogleReader();
            Ui.Call(reader, "FillSubscriptionsWithUnreadItems", @"<object><list name='unreadcounts'>
                <object><string name='id'>feed/http://example.org/b</string><number name='count'>7</number></object>
                <object><string name='id'>feed/http://example.org/unknown</string><number name='count'>3</number></object></list></object>");
            // Feed a has no count in the answer, so it keeps -1. Feed b gets 7, and the unknown
            // feed is skipped.
            Assert.Equal(-1, GoogleReader.NET.GoogleReader.GetFeedEntry("feed/http://example.org/a").UnreadCount);
            Assert.Equal(7, GoogleReader.NET.GoogleReader.GetFeedEntry("feed/http://example.org/b").UnreadCount);
            // An empty unreadcounts list gives a feed with no entries.
            Assert.Empty(new Feed("<object><list name='unreadcounts'/></object>").Entries);
        }

        [Fact]
        public void CachedFeedIsFoundByUrlWithoutItsQuery()
        {
            App.Cache(App.Feed(App.ReadingListUrl, 3));
            GoogleReader.NET.GoogleReader reader = new GoogleReader.NET.GoogleReader();
            List<Feed> ready = new List<Feed>();
            FeedReadEventHandler handler = delegate (object sender, Feed feed) { ready.Add(feed); };
            GoogleReader.NET.GoogleReader.FeedReady += handler;
            try
            {
                // The query "?ck=1&n=10" is ignored when the cache is searched. The cached feed is
                // announced through FeedReady at once, becomes CurrentFeed, and nothing is queued.
                reader.GetFeed(App.ReadingListUrl + "?ck=1&n=10", false);
                Assert.Equal("Entry 0", ready.Single().Entries[0].Title);
                Assert.Same(ready[0], reader.CurrentFeed);
                Assert.Equal(0, mcQueuedWebRequest.QueuedRequests);

                // the next entry after the last, and the one before the first, are none
                Assert.Equal("entry1", reader.GetNextFeedEntry("entry0").ID);
                Assert.Null(reader.GetNextFeedEntry("entry2"));
                Assert.Null(reader.GetPreviousFeedEntry("entry0"));
                Assert.Null(reader.GetNextFeedEntry("unknown"));

                // a forced reload and a prefix of 13 characters or less go to the web queue
                Ui.Run(delegate
                {
                    reader.GetFeed(App.ReadingListUrl, true);
                    reader.GetFeed("https://www.g", false);
                    Assert.Equal(2, mcQueuedWebRequest.QueuedRequests);
                    Ui.PumpUntil(() => mcQueuedWebRequest.QueuedRequests == 0);
                });
            }
            finally
            {
                // FeedReady is static, so the handler is removed or it would keep collecting feeds
                // from later tests.
                GoogleReader.NET.GoogleReader.FeedReady -= handler;
            }
        }

        /// <summary>The callback of the request that waits first in the web queue.</summary>
        static mcQueuedWebRequest.ResponseCallbackType Waiting()
        {
            // Reads the private static queue and takes its first element. This throws if nothing
            // is waiting.
            object queued = ((System.Collections.IList)typeof(mcQueuedWebRequest).GetField("rgoQueuedRequests", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))[0];
            return (mcQueuedWebRequest.ResponseCallbackType)queued.GetType().GetProperty("Callback").GetValue(queued, null);
        }

        /// <summary>
        /// Builds the response that a queued callback gets. The tests pass -1 with an ordinary body
        /// and 401 as an error status.
        /// </summary>
        static mcQueuedWebRequest.ResponseObject Answer(string body, int error)
        {
            mcQueuedWebRequest.ResponseObject response = new mcQueuedWebRequest.ResponseObject();
            response.Response = body;
            response.Error = error;
            return response;
        }

        [Fact]
        public void RefusedLoginFailedTokenAndUncachedTagEditChangeNothing()
        {
            App.Cache(App.Feed(App.ReadingListUrl, 1));
            Ui.Run(delegate
            {
                GoogleReader.NET.GoogleReader reader = new GoogleReader.NET.GoogleReader("ann", "wrong");
                // Suspending the queue keeps each request waiting, so the test answers them one by
                // one through Waiting.
                mcQueuedWebRequest.Suspend();
                // the server refuses the login: no session cookie, no token request
                reader.Authenticate();
                Waiting()(Answer("Error=BadAuthentication\n", -1));
                Assert.Null(GoogleReader.NET.GoogleReader.AuthenticationCookie);
                Assert.Equal(1, mcQueuedWebRequest.QueuedRequests);

                // a token answer with an error code signs nobody in
                GoogleReader.NET.GoogleReader.GetToken(true);
                Waiting()(Answer("token", 401));
                Assert.False(reader.IsAuthenticated);

                // an accepted tag edit of an entry no longer cached is answered without a fault
                reader.IsAuthenticated = true;
                GoogleReader.NET.GoogleReader.AddTag("gone", "read");
                Waiting()(Answer("OK", -1));
                // The tag edit names an entry that is not in the cache, so the cached entry0 stays
                // unread.
                Assert.False(GoogleReader.NET.GoogleReader.GetFeedEntry("entry0").Read);
            });
        }

        [Fact]
        public void UnreadableSettingsStartWithTheDefaults()
        {
            // The settings file is cut off in the middle of an element, so it cannot be read as
            // XML.
            File.WriteAllText(Path.Combine(Ui.ProgramPath, "settings"), "<Manifest><username>");
            // An unreadable cache file gives null, and the form then starts at Home as it does
            // with no settings file.
            Assert.Null(SerializationHelper.DeserializeCache<Settings>("settings"));
            Ui.Run(delegate
            {
                Form1 form = App.Start();
                Assert.Equal("Home", App.Title(form).Title);
                form.Close();
            });
        }
    }
}
