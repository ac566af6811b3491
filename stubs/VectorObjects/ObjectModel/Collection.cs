// Stand-in for the vector-object library: a list that reports the items added to it.
using System;
using System.Collections.Generic;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class ItemAddedEventArgs<T> : EventArgs
    {
        public ItemAddedEventArgs(T item, int index)
        {
            Item = item;
            Index = index;
        }

        public T Item { get; }

        public int Index { get; }
    }

    public class Collection<T> : System.Collections.ObjectModel.Collection<T>
    {
        public Collection()
        {
        }

        public Collection(IEnumerable<T> items)
        {
            AddRange(items);
        }

        /// <summary>Raised for every item put into the list (Add, Insert, AddRange, replacing by index).</summary>
        public event EventHandler<ItemAddedEventArgs<T>> ItemAdded;

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            ItemAdded?.Invoke(this, new ItemAddedEventArgs<T>(item, index));
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            ItemAdded?.Invoke(this, new ItemAddedEventArgs<T>(item, index));
        }
    }
}
