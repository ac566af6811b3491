/*
 * Holds three image-related yes/no permissions and raises PropertyChanged when one of them
 * actually changes. An owner can subscribe to react to edits. It provides value equality and a
 * copy that starts with no subscribers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ImagePermissions : INotifyPropertyChanged
    {
        private bool _allowChangeImage;
        private bool _allowEditImage;
        private bool _allowKeepOverlayColor;

        public bool AllowChangeImage
        {
            get { return _allowChangeImage; }
            set
            {
                // Returning early on an unchanged value keeps subscribers from running on no-op
                // writes.
                if (_allowChangeImage == value)
                    return;
                _allowChangeImage = value;
                OnPropertyChanged();
            }
        }

        public bool AllowEditImage
        {
            get { return _allowEditImage; }
            set
            {
                if (_allowEditImage == value)
                    return;
                _allowEditImage = value;
                OnPropertyChanged();
            }
        }

        public bool AllowKeepOverlayColor
        {
            get { return _allowKeepOverlayColor; }
            set
            {
                if (_allowKeepOverlayColor == value)
                    return;
                _allowKeepOverlayColor = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// By default every image permission is granted.
        /// </summary>
        public ImagePermissions() : this(true) { }

        /// <summary>
        /// The values go through the property setters. No handler can be attached yet, so no events
        /// reach anyone.
        /// </summary>
        public ImagePermissions(bool defaultValue)
        {
            AllowChangeImage = defaultValue;
            AllowEditImage = defaultValue;
            AllowKeepOverlayColor = defaultValue;
        }

        protected bool Equals(ImagePermissions other)
        {
            // Value equality only: two separate instances with the same three flags are equal.
            return AllowChangeImage.Equals(other.AllowChangeImage) && 
                AllowEditImage.Equals(other.AllowEditImage) && 
                AllowKeepOverlayColor.Equals(other.AllowKeepOverlayColor);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ImagePermissions) obj);
        }

        /// <summary>
        /// The clone starts with no PropertyChanged handlers, so handlers attached to this
        /// instance do not receive the clone's changes.
        /// </summary>
        public ImagePermissions Clone()
        {
            // MemberwiseClone copies the event's delegate field along with the flags, which is why
            // the next line clears it.
            var clone = (ImagePermissions) MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // The property name comes from CallerMemberName, so each setter reports its own name
            // without passing it.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
