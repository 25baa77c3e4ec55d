/*
 * Checks the brariZa behaviour that GReader depends on: the property file reader, text helpers,
 * resource lookup, mcListPanel layout, scrolling, long press and clear effects, settings item
 * types, HTMLPanel tokens, the zoom percentage and the suspended web queue. Each test starts and
 * ends with App.Clean through ProgramFilesTest. Control tests run inside Ui.Run and pump messages
 * with Ui.Pump or Ui.PumpUntil until the timers have acted. Private fields and handlers are
 * reached by name through Ui.Field and Ui.Call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using brariZa;
using brariZa.Misc;
using brariZa.Network;
using brariZa.SmoothListBox;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of brariZa that the program's jobs rest on.
    /// </summary>
    public class LibraryRulesTests : ProgramFilesTest
    {
        [Fact]
        public void PropertiesLoadReloadAndColours()
        {
            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            // The file holds a comment line, a key written with spaces around "=", a non-ASCII
            // value with a trailing space, a three-part colour and a two-part colour.
            File.WriteAllText(first, "# comment\nname = Ünïcode value \ncolour=255,128,0\nbad=1,2\n");
            File.WriteAllText(second, "other=x\n");
            mcPropertyManagement properties = new mcPropertyManagement();
            properties.Load(first);
            // The key matches although it is written "name " in the file. The space after "=" is
            // dropped, but the trailing space stays in the value.
            Assert.Equal("Ünïcode value ", properties.GetValue("name"));
            Assert.Equal(Color.FromArgb(255, 128, 0), properties.GetColor("colour"));
            // "1,2" has no third component, so GetColor fails with an index error instead of
            // returning a default colour.
            Assert.Throws<IndexOutOfRangeException>(() => properties.GetColor("bad"));
            // A second Load replaces the first file's keys rather than merging them. A key that is
            // gone reads as an empty string, not null.
            properties.Load(second);
            Assert.Equal(second, properties.Filename);
            Assert.Equal("", properties.GetValue("name"));
            Assert.Equal("x", properties.GetValue("other"));
        }

        [Fact]
        public void TextHelpers()
        {
            // Covers a named entity, a decimal character reference (252 is ü) and a named entity
            // outside Latin-1.
            Assert.Equal("a & b ü €", mcTools.HTMLDecode("a &amp; b &#252; &euro;"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", mcTools.HashMD5String("abc"));
            // Chinese characters count as Asian. ÿ, the last Latin-1 letter, does not.
            Assert.True(mcTools.ContainsAssianCharacters("news 新闻"));
            Assert.False(mcTools.ContainsAssianCharacters("news ÿ"));
        }

        [Fact]
        public void ResourcesLoadByFullOrShortName()
        {
            // A short name is found as well as full manifest names. Lookup reaches both GReader's
            // and brariZa's resources, and a missing name gives null without throwing.
            Assert.Equal(new Size(24, 24), mcTools.LoadFromResource("list.check.gif").Size);
            Assert.Equal(new Size(32, 32), mcTools.LoadFromResource("GReader.Resources.arrow32.png").Size);
            Assert.Equal(new Size(128, 28), mcTools.LoadFromResource("brariZa.controls.mcButton.ButtonNormal.jpg").Size);
            Assert.Null(mcTools.LoadFromResource("missing.png"));
        }

        /// <summary>
        /// Adds the items through Controls.Add, then returns only when every item is Visible, so
        /// callers can read the final positions.
        /// </summary>
        static mcListPanel ListWithItems(Form form, int count)
        {
            mcListPanel list = new mcListPanel();
            list.Size = new Size(240, 300);
            form.Controls.Add(list);
            for (int i = 0; i < count; i++)
            {
                mcMenuItemControl item = new mcMenuItemControl("item " + i);
                item.Size = new Size(100, 30);
                list.Controls.Add(item);
            }
            Ui.PumpUntil(() => list.Items.Cast<Control>().All(c => c.Visible));
            return list;
        }

        [Fact]
        public void ListLaysOutAsListAndGrid()
        {
            Ui.Run(delegate
            {
                Form form = new Form();
                form.Show();
                mcListPanel list = ListWithItems(form, 3);
                // In list view the 30-pixel items are stacked with no gap (0, 30, 60) and
                // stretched to the list's 240 width. ItemsHeight is 3 × 30 = 90.
                Assert.Equal(new[] { 0, 30, 60 }, list.Items.Cast<Control>().Select(c => c.Top).ToArray());
                Assert.Equal(240, list.Items[0].Width);
                Assert.Equal(90, list.ItemsHeight);

                // Widths go back to 100 because list view stretched them to 240.
                foreach (Control c in list.Items)
                    c.Width = 100;
                list.ItemMargin = new Size(8, 8);
                list.ViewingType = mcListPanel.ViewType.Grid;
                // Two 100-wide items with 8-pixel margins fit across 240. The third wraps to a new
                // row at left 8.
                Assert.Equal(new[] { 8, 124, 8 }, list.Items.Cast<Control>().Select(c => c.Left).ToArray());
                Assert.Equal(new[] { 8, 8, 62 }, list.Items.Cast<Control>().Select(c => c.Top).ToArray());
                form.Close();
            });
        }

        /// <summary>A finger drag on the list from one height to another, then let go.</summary>
        static void Drag(mcListPanel list, int fromY, int toY)
        {
            // Only one move event is sent, so the list sees a single 100-pixel upward drag from y
            // 250 to y 150.
            Ui.Call(list, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, fromY, 0));
            Ui.Call(list, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 100, toY, 0));
            Ui.Call(list, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 100, toY, 0));
        }

        [Fact]
        public void ListGoesBackToTheTopWhenItsContentFitsOrIsCleared()
        {
            Ui.Run(delegate
            {
                Form form = new Form();
                form.Show();
                // ten items fill the list exactly: dragged and let go, they move back
                mcListPanel list = ListWithItems(form, 10);
                // The items share this parent, and its Top is the scroll offset read by the
                // assertions.
                Control container = list.Items[0].Parent;
                Drag(list, 250, 150);
                // PumpUntil returns false on timeout, so the assertion fails instead of hanging.
                Assert.True(Ui.PumpUntil(() => !list.IsSliding));
                // Ten 30-pixel items are 300 high, the list's own height, so there is nothing to
                // scroll and the offset returns to 0.
                Assert.Equal(0, container.Top);

                // a list scrolled down, cleared and filled again shows its first new item
                for (int i = 0; i < 10; i++)
                    list.AddItem(new mcMenuItemControl("more " + i));
                // Twenty items make 600 pixels, twice the list height, so the same drag leaves the
                // content scrolled with a negative Top.
                Ui.PumpUntil(() => list.ItemsHeight == 600);
                Drag(list, 250, 150);
                Assert.True(Ui.PumpUntil(() => !list.IsSliding));
                Assert.True(container.Top < 0);
                // Even with SlideEffect.None, the clear runs as an effect that must finish before
                // new items are added.
                list.Clear(mcListPanel.SlideEffect.None);
                Assert.True(Ui.PumpUntil(() => !list.IsEffectRunning));
                for (int i = 0; i < 20; i++)
                    list.AddItem(new mcMenuItemControl("new " + i));
                Assert.True(Ui.PumpUntil(() => list.ItemsHeight == 600));
                // The refilled list starts at offset 0, although it had been scrolled before the
                // clear.
                Assert.Equal(0, container.Top);
                form.Close();
            });
        }

        [Fact]
        public void LongPressRaisesLongClickInsteadOfClick()
        {
            Ui.Run(delegate
            {
                mcListPanelControl item = new mcListPanelControl();
                int clicks = 0, longClicks = 0;
                item.Click += delegate { clicks++; };
                item.LongClick += delegate { longClicks++; };
                // a short tap is a click only
                App.Press(item);
                // Pumping 1300 ms, past the one-second hold, proves that a quick tap fires no late
                // LongClick.
                Ui.Pump(1300);
                Assert.Equal(1, clicks);
                Assert.Equal(0, longClicks);
                // a press held past a second is a long click only
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
                Ui.Call(item, "OnMouseDown", e);
                // LongClick fires while the button is still held. The later mouse up and OnClick
                // leave clicks at 1.
                Assert.True(Ui.PumpUntil(() => longClicks == 1, 3000));
                Ui.Call(item, "OnMouseUp", e);
                Ui.Call(item, "OnClick", EventArgs.Empty);
                Assert.Equal(1, clicks);
                item.Dispose();
            });
        }

        [Theory]
        [InlineData(mcListPanel.SlideEffect.SlideOutLeft)]
        [InlineData(mcListPanel.SlideEffect.SlideOutRight)]
        [InlineData(mcListPanel.SlideEffect.SlideOutBlind)]
        [InlineData(mcListPanel.SlideEffect.None)]
        public void EverySlideEffectEndsWithOldItemsDisposedAndQueueResumed(mcListPanel.SlideEffect effect)
        {
            Ui.Run(delegate
            {
                Form form = new Form();
                form.Show();
                mcListPanel list = ListWithItems(form, 3);
                // The old items are kept so their disposal can be checked after they leave Items.
                Control[] old = list.Items.Cast<Control>().ToArray();
                list.Clear(effect);
                // Items is empty at once, while the effect still runs on the old controls.
                Assert.Empty(list.Items);
                Assert.True(list.IsEffectRunning);
                Assert.True(Ui.PumpUntil(() => !list.IsEffectRunning));
                Assert.True(old.All(c => c.IsDisposed));
                // After every effect, the web queue's Suspended flag must be false.
                Assert.False(Ui.Field<bool>(new mcQueuedWebRequest(), "Suspended"));
                form.Close();
            });
        }

        [Fact]
        public void SettingItemTypes()
        {
            Ui.Run(delegate
            {
                Form form = new Form();
                form.Show();
                mcListPanel list = ListWithItems(form, 0);
                // One item of each settable type, plus one left at its default type.
                mcMenuItem text = new mcMenuItem(), password = new mcMenuItem(), choice = new mcMenuItem(), check = new mcMenuItem(), plain = new mcMenuItem();
                text.MenuItemType = mcMenuItemType.Text;
                password.MenuItemType = mcMenuItemType.Password;
                choice.MenuItemType = mcMenuItemType.TextList;
                choice.StringList.AddRange(new[] { "a", "b" });
                // "b" is the last choice, so one press in 542 wraps the value around to "a".
                choice.Value = "b";
                check.MenuItemType = mcMenuItemType.CheckedUnchecked;
                mcMenuItemControl[] controls = new[] { text, password, choice, check, plain }.Select(i => new mcMenuItemControl(i)).ToArray();
                int clicks = 0;
                foreach (mcMenuItemControl c in controls)
                {
                    list.AddItem(c);
                    c.Click += delegate { clicks++; };
                }
                Ui.PumpUntil(() => controls.All(c => c.Visible));

                // Pressing a text item shows its TextBox, and typing writes straight through to
                // the item's Value.
                App.Press(controls[0]);
                TextBox box = Ui.Field<TextBox>(controls[0], "txtBox");
                Assert.True(box.Visible);
                box.Text = "typed";
                Assert.Equal("typed", text.Value);
                // The password item's box masks input with '*', without being pressed.
                Assert.Equal('*', Ui.Field<TextBox>(controls[1], "txtBox").PasswordChar);

                App.Press(controls[2]);
                Assert.Equal("a", choice.Value);
                App.Press(controls[3]);
                Assert.True(check.Checked);
                App.Press(controls[3]);
                Assert.False(check.Checked);
                App.Press(controls[4]);
                Assert.False(plain.Checked);
                // edit items raise no Click, the others do
                Assert.Equal(4, clicks);
                form.Close();
            });
        }

        /// <summary>An HTMLPanel of the width, 200 pixels high, on the shown form.</summary>
        static HTMLPanel HtmlOn(Form form, int width)
        {
            // The form is shown before the panel is added.
            form.Show();
            HTMLPanel html = new HTMLPanel();
            html.Size = new Size(width, 200);
            form.Controls.Add(html);
            return html;
        }

        [Fact]
        public void HtmlKeepsTheLastWordItsLineAndTextAngleBrackets()
        {
            Ui.Run(delegate
            {
                Form form = new Form();
                HTMLPanel html = HtmlOn(form, 60);
                // The list is fetched once and read again after each Text change. The test relies
                // on HTMLPanel refilling this same list object.
                List<Token> tokens = Ui.Field<List<Token>>(html, "m_tokens");
                html.Text = "A wren sang at dawn.";
                Token last = tokens.Last(t => !string.IsNullOrEmpty(t.Text));
                // At 60 pixels the text wraps. The final token keeps its full stop attached.
                Assert.Equal("dawn.", last.Text);
                // the word wrapped alone onto the last line, which the page still holds
                Assert.Equal(0, last.ClientRectangle.Left);
                // m_bitmap_length is the painted height, and it must reach the bottom of the last
                // line.
                Assert.True(last.ClientRectangle.Bottom <= Ui.Field<int>(html, "m_bitmap_length"));

                // The ">>" is kept as text because it is not a tag, and each word keeps its
                // trailing space. The bold tags add no text tokens.
                html.Text = ">> tiny <b>GReader</b>";
                Assert.Equal(new[] { ">> ", "tiny ", "GReader" }, tokens.Where(t => !string.IsNullOrEmpty(t.Text)).Select(t => t.Text).ToArray());
                form.Close();
            });
        }

        [Fact]
        public void HtmlListItemsStartIndentedLines()
        {
            Ui.Run(delegate
            {
                Form form = new Form();
                HTMLPanel html = HtmlOn(form, 200);
                html.Text = "<ul><li>one</li><li>two</li></ul>";
                List<Token> tokens = Ui.Field<List<Token>>(html, "m_tokens");
                Token one = tokens.First(t => t.Text == "one"), two = tokens.First(t => t.Text == "two");
                // Both items start at the same indent, with the second on a lower line.
                Assert.Equal(one.ClientRectangle.Left, two.ClientRectangle.Left);
                Assert.True(two.ClientRectangle.Top > one.ClientRectangle.Top);
                // the second bullet is on the line of its item
                Assert.True(tokens.Last(t => t.Tag == "<li>").ClientRectangle.Top > one.ClientRectangle.Bottom);
                form.Close();
            });
        }

        [Fact]
        public void ZoomPercentageIsOfTheRectangleDiagonal()
        {
            SubclassWindowProc zoom = new SubclassWindowProc();
            // fingers 50 pixels apart when zooming starts and 100 apart now: 50 of a 500 pixel diagonal
            Ui.Call(zoom, "OnWM_START_ZOOMING", new Point(0, 0), new Point(30, 40));
            // The finger gap grows from 50 (30, 40) to 100 (60, 80). The 300 × 400 rectangle has a
            // 500 diagonal, so 50 / 500 = 10 percent, checked to 6 decimal places.
            Assert.Equal(10, zoom.GetZoomDeltaPercentual(new Point(0, 0), new Point(60, 80), new Rectangle(0, 0, 300, 400)), 6);
        }

        [Fact]
        public void WebQueueWaitsWhileSuspended()
        {
            Ui.Run(delegate
            {
                int answers = 0;
                // Suspend is static, so it holds back every request queued after it.
                mcQueuedWebRequest.Suspend();
                // The callback counts an answer, whatever its result.
                mcQueuedWebRequest.Get("http://127.0.0.1:9/feed", delegate (mcQueuedWebRequest.ResponseObject r) { answers++; });
                Ui.Pump(300);
                // After 300 ms the request is still queued and unanswered.
                Assert.Equal(1, mcQueuedWebRequest.QueuedRequests);
                Assert.Equal(0, answers);

                mcQueuedWebRequest.Resume();
                Assert.True(Ui.PumpUntil(() => answers == 1));
                // Once answered, the request leaves the queue.
                Assert.Equal(0, mcQueuedWebRequest.QueuedRequests);
            });
        }
    }
}
