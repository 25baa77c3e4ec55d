using System;
using System.Collections.Generic;

namespace brariZa.Misc
{
    /// <summary>
    /// What an item does when clicked (see mcMenuItemControl). Only None leaves Checked alone.
    /// </summary>
    public enum mcMenuItemType
    {
        None = 0,
        Text,
        Password,
        TextList,
        CheckedUnchecked,
        OnOff
    }

    /// <summary>
    /// One entry of a menu or settings list; SubItems make it open a sub menu.
    /// </summary>
    public class mcMenuItem
    {
        private string text = string.Empty;
        private string value = string.Empty;
        private string name = string.Empty;
        private bool isChecked;
        private mcMenuItemType menuItemType = mcMenuItemType.None;
        private List<string> stringList = new List<string>();
        private mcMenuItems subItems = new mcMenuItems();
        private mcMenuItem parent;

        public mcMenuItem()
        {
            // An item added to the sub items gets this item as its parent.
            subItems.ItemAdded += delegate(object sender, EventArgs e) { ((mcMenuItem)sender).Parent = this; };
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool Checked
        {
            get { return isChecked; }
            set { isChecked = value; }
        }

        public mcMenuItemType MenuItemType
        {
            get { return menuItemType; }
            set { menuItemType = value; }
        }

        /// <summary>
        /// The values a TextList item cycles through.
        /// </summary>
        public List<string> StringList
        {
            get { return stringList; }
        }

        public mcMenuItems SubItems
        {
            get { return subItems; }
        }

        /// <summary>
        /// The item whose SubItems hold this one; null at the top level.
        /// </summary>
        public mcMenuItem Parent
        {
            get { return parent; }
            set { parent = value; }
        }
    }
}
