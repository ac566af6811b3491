/*
 * Holds general item permissions plus a nested toolbar-permissions object, and raises
 * PropertyChanged when any of them changes. Changes from the nested object are re-raised under the
 * nested property's name. An owner that subscribes here therefore also hears about toolbar edits.
 * It provides value equality and a deep copy.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ItemPermissions : INotifyPropertyChanged
    {
        private bool _allowZOrderChange;
        private bool _allowOpacityChange;
        private bool _allowRemoveOnLayoutChange;
        private ItemToolbarPermissions _itemToolbarPermissions;

        public bool AllowZOrderChange
        {
            get { return _allowZOrderChange; }
            set
            {
                // Unchanged values raise no event; the two setters below behave the same way.
                if (_allowZOrderChange == value)
                    return;
                _allowZOrderChange = value;
                OnPropertyChanged();
            }
        }

        public bool AllowOpacityChange
        {
            get { return _allowOpacityChange; }
            set
            {
                if (_allowOpacityChange == value)
                    return;
                _allowOpacityChange = value;
                OnPropertyChanged();
            }
        }

        public bool AllowRemoveOnLayoutChange
        {
            get { return _allowRemoveOnLayoutChange; }
            set
            {
                if (_allowRemoveOnLayoutChange == value)
                    return;
                _allowRemoveOnLayoutChange = value;
                OnPropertyChanged();
            }
        }

        public ItemToolbarPermissions ItemToolbarPermissions
        {
            get { return _itemToolbarPermissions; }
            set
            {
                // Null throws, though the message names ResizeGrips.
                if (value == null)
                {
                    throw new ArgumentNullException("ResizeGrips cannot be null");
                }
                // Comparison is by value. A different instance with equal values is ignored, and
                // the old instance and its subscription stay in place.
                if (Equals(_itemToolbarPermissions, value))
                    return;
                // On the first assignment, from the constructor, the field is still null, so there
                // is nothing to detach.
                if (_itemToolbarPermissions != null)
                    ItemToolbarPermissions.PropertyChanged -= ItemToolbarPermissions_PropertyChanged;
                _itemToolbarPermissions = value;
                ItemToolbarPermissions.PropertyChanged += ItemToolbarPermissions_PropertyChanged;
                OnPropertyChanged();
            }
        }

        public ItemPermissions() : this(true) { }

        /// <summary>
        /// Events raised by these assignments have no subscribers yet, since the object is still
        /// being built.
        /// </summary>
        public ItemPermissions(bool defaultValue)
        {
            AllowZOrderChange = defaultValue;
            AllowOpacityChange = defaultValue;
            AllowRemoveOnLayoutChange = defaultValue;
            ItemToolbarPermissions = new ItemToolbarPermissions(defaultValue);
        }

        protected bool Equals(ItemPermissions other)
        {
            return AllowZOrderChange.Equals(other.AllowZOrderChange) &&
                   AllowOpacityChange.Equals(other.AllowOpacityChange) &&
                   AllowRemoveOnLayoutChange.Equals(other.AllowRemoveOnLayoutChange) &&
                   ItemToolbarPermissions.Equals(other.ItemToolbarPermissions);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ItemPermissions) obj);
        }

        public ItemPermissions Clone()
        {
            // The parameterless constructor first builds its own default toolbar object, which is
            // then replaced by a clone of this one. Event subscribers are not carried over.
            return new ItemPermissions
            {
                AllowOpacityChange = AllowOpacityChange,
                AllowRemoveOnLayoutChange = AllowRemoveOnLayoutChange,
                AllowZOrderChange = AllowZOrderChange,
                ItemToolbarPermissions = ItemToolbarPermissions.Clone()
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The nested property's name is forwarded unchanged, so a listener cannot tell a toolbar
        /// change from a change on this object by name alone.
        /// </summary>
        private void ItemToolbarPermissions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }
    }
}
