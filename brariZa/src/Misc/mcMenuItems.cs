/*
 * Keeps an ordered list of mcMenuItem objects behind the non-generic ICollection interface,
 * raising events with the item as sender on add and remove.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace brariZa.Misc
{
    public class mcMenuItems : System.Collections.ICollection
    {
        protected List<mcMenuItem> items = new List<mcMenuItem>();

        public event EventHandler ItemAdded;
        public event EventHandler ItemRemoved;

        /// <summary>
        /// ItemAdded fires after the item is stored, so handlers already find it in the collection.
        /// </summary>
        public void Add(mcMenuItem item) { items.Add(item); if (ItemAdded != null) ItemAdded(item, EventArgs.Empty); }
        public void Clear() { items.Clear(); }
        public bool Contains(mcMenuItem item) { return items.Contains(item); }
        public void CopyTo(Array array, int arrayIndex) { throw new Exception("Not now"); }
        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Replacing an item through the setter raises neither event.
        /// </summary>
        public mcMenuItem this[int index] { get { return items[index]; } set { items[index] = value; } }
        /// <summary>
        /// ItemRemoved fires even when the item was absent; only the returned flag shows whether
        /// anything was removed.
        /// </summary>
        public bool Remove(mcMenuItem item) { bool b = items.Remove(item); if (ItemRemoved != null) ItemRemoved(item, EventArgs.Empty); return b; }

        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
    }
}
