using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using brariZa;
using brariZa.BaseConntrols;
using brariZa.Network;
using GoogleReader.NET;
using GReader;

namespace Tests
{
    /// <summary>
    /// Starts GReader's window as Program.Main builds it, on the test UI thread, with the program
    /// files (settings, cache.xml) of the test. Form1 expects to be the only window of its
    /// process, so the static handlers left by an earlier window are dropped first.
    /// </summary>
    static class App
    {
        public const string ReadingListUrl = "https://www.google.com/reader/atom/user/-/state/com.google/reading-list";

        public static Form1 Start()
        {
            Form1 form = new Form1();
            form.Show();
            Ui.PumpUntil(() => List(form).Items.Count > 0 && !List(form).IsEffectRunning);
            return form;
        }

        /// <summary>
        /// Deletes what an earlier run stored beside the program, and drops the static handlers
        /// of earlier windows.
        /// </summary>
        public static void Clean()
        {
            // on the UI thread, where the web queue's timer changes the same lists
            Ui.Run(delegate
            {
                foreach (string name in new[] { "_authenticated", "_feedReady", "_finishedDownloading", "_startedDownloading", "_isAuthenticated" })
                    typeof(GoogleReader.NET.GoogleReader).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, name == "_isAuthenticated" ? (object)false : null);
                foreach (string name in new[] { "FinishedQueueEvent", "StartedQueueEvent" })
                    typeof(mcQueuedWebRequest).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                foreach (string name in new[] { "rgoQueuedRequests", "Requests" })
                    ((System.Collections.IList)typeof(mcQueuedWebRequest).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
                mcQueuedWebRequest.Resume();

                // Every reader saves the shared feed cache when it is finalized: the cache is emptied
                // and the earlier readers finalized before the files go.
                typeof(GoogleReader.NET.GoogleReader).GetField("_feedCache", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                foreach (string name in new[] { "settings", "cache.xml" })
                    File.Delete(Path.Combine(Ui.ProgramPath, name));
            });
        }

        /// <summary>Stores a cache.xml holding the feeds, as the reader saves it.</summary>
        public static void Cache(params Feed[] feeds)
        {
            SerializationHelper.SerializeToXML(new List<Feed>(feeds), "cache.xml");
        }

        public static Feed Feed(string url, int entries)
        {
            Feed feed = new Feed();
            feed.ID = "tag:google.com,2005:reader/user/1/state/com.google/reading-list";
            feed.Url = url;
            feed.Title = "Reading list";
            for (int i = 0; i < entries; i++)
            {
                FeedEntry entry = new FeedEntry("entry" + i);
                entry.Title = "Entry " + i;
                entry.Content = "<p>Text of <b>entry</b> " + i + "</p>";
                entry.EntrySource.Title = "Source";
                entry.Read = i % 2 == 1;
                feed.Entries.Add(entry);
            }
            return feed;
        }

        public static mcListPanel List(Form1 form) { return Ui.Field<mcListPanel>(form, "smoothListView1"); }
        public static mcTitleBar Title(Form1 form) { return Ui.Field<mcTitleBar>(form, "mcTitleBar1"); }
        public static mcPanel Panel(Form1 form) { return Ui.Field<mcPanel>(form, "mcPanel1"); }
        public static mcSimpleButton Button(Form1 form, string name) { return Ui.Field<mcSimpleButton>(form, name); }
        public static FeedViewerControl Viewer(Form1 form) { return Ui.Field<FeedViewerControl>(form, "fvc"); }
        public static GoogleReader.NET.GoogleReader Reader(Form1 form) { return Ui.Field<GoogleReader.NET.GoogleReader>(form, "reader"); }

        public static List<FeedEntryControl> Entries(Form1 form)
        {
            return List(form).Items.OfType<FeedEntryControl>().ToList();
        }

        /// <summary>The list item whose title is the text, as the user taps it.</summary>
        public static void Tap(Form1 form, string title)
        {
            Press(Entries(form).First(c => c.Entry.Title == title));
            Ui.PumpUntil(() => !List(form).IsEffectRunning);
        }

        /// <summary>A tap on the control: mouse down, up and click.</summary>
        public static void Press(Control control)
        {
            MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
            Ui.Call(control, "OnMouseDown", e);
            Ui.Call(control, "OnMouseUp", e);
            Ui.Call(control, "OnClick", EventArgs.Empty);
        }

        /// <summary>Clicks a bottom panel button and waits for the list and panel to settle.</summary>
        public static void Click(Form1 form, string button)
        {
            Button(form, button).PerformClick();
            Ui.PumpUntil(() => !List(form).IsEffectRunning && List(form).Items.Count > 0);
        }

        /// <summary>Waits until the web queue has handled every request.</summary>
        public static void Settle(Form1 form)
        {
            Ui.PumpUntil(() => mcQueuedWebRequest.QueuedRequests == 0 && !List(form).IsEffectRunning);
            Ui.Pump(200);
        }
    }

    /// <summary>
    /// A test that starts from, and leaves, a program folder without stored settings or cache.
    /// </summary>
    public abstract class ProgramFilesTest : IDisposable
    {
        protected ProgramFilesTest() { App.Clean(); }

        public void Dispose() { App.Clean(); }
    }
}
