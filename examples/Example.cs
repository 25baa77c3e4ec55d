// A short example of a caller of brariZa: a touch list of GeneralMenuItems, and an mcPanel
// holding mcControls whose buttons open an InputBox and an mcMenu. See the README to run it.
using System;
using System.Drawing;
using System.Windows.Forms;
using brariZa;
using brariZa.Misc;
using brariZa.SmoothListBox;

class Example : Form
{
    /// <summary>
    /// A field rather than a local, so both button handlers can change its text.
    /// </summary>
    mcLable answer = new mcLable();

    Example()
    {
        Text = "brariZa example";
        // The list is added before the bottom panel, so the panel takes its 70 rows first and the
        // Fill list gets the remaining 224.
        ClientSize = new Size(240, 294);

        mcListPanel list = new mcListPanel();
        list.Dock = DockStyle.Fill;
        foreach (string fruit in new[] { "Apple", "Banana", "Cherry", "Date", "Elderberry", "Fig", "Grape", "Kiwi", "Lemon", "Mango" })
            list.AddItem(new GeneralMenuItem(fruit, null));

        mcPanel panel = new mcPanel();
        panel.Transparent = false;
        panel.BackColor = Color.MidnightBlue;
        panel.Dock = DockStyle.Bottom;
        panel.Height = 70;
        // The coordinates are relative to the 240 × 70 panel. The label spans 4 to 236, and the
        // two 112-wide buttons sit at 4 to 116 and 124 to 236, with an 8-pixel gap.
        answer.Bounds = new Rectangle(4, 4, 232, 26);
        answer.ForeColor = Color.White;
        answer.Text = "Tap a button";
        mcButton ask = new mcButton();
        ask.Bounds = new Rectangle(4, 36, 112, 28);
        ask.Text = "Ask";
        ask.Click += delegate
        {
            // A new box is made on each click. Only OK changes the label, so a cancel leaves the
            // old text.
            InputBox box = new InputBox();
            if (box.ShowDialog("What is your name?") == DialogResult.OK)
                answer.Text = "Hello " + box.Value;
        };
        mcButton menu = new mcButton();
        menu.Bounds = new Rectangle(124, 36, 112, 28);
        menu.Text = "Menu";
        menu.Click += delegate
        {
            // The menu is rebuilt on every click. SelectedItem is read only after OK.
            mcMenu popup = new mcMenu();
            foreach (string colour in new[] { "Red", "Green", "Blue" })
            {
                mcMenuItem item = new mcMenuItem();
                item.Text = colour;
                popup.Items.Add(item);
            }
            if (popup.ShowDialog() == DialogResult.OK)
                answer.Text = "Chosen: " + popup.SelectedItem.Text;
        };
        // The three controls go into the panel, not the form, which is why their bounds are panel
        // coordinates.
        panel.Controls.AddRange(new Control[] { answer, ask, menu });

        Controls.Add(list);
        Controls.Add(panel);
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment for its dialogs and COM-based features.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.Run(new Example());
    }
}
