/*
 * Holds two change-notifying flags, one for changing the barcode type and one for changing its
 * content. PropertyChanged is raised with the property name only when a value actually changes.
 * Both flags start from one constructor value, equality compares the two flags, and Clone copies
 * them without copying subscribers.
 */
using System;
using System.ComponentModel;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class BarcodePermissions : INotifyPropertyChanged
    {
        private bool _allowChangeBarcodeType;
        private bool _allowChangeBarcodeContent;

        public event PropertyChangedEventHandler PropertyChanged;

        
        public bool AllowChangeBarcodeType
        {
            get
            {
                return _allowChangeBarcodeType;
            }
            set
            {
                // Assigning the current value is a no-op and raises no event.
                if (_allowChangeBarcodeType == value)
                    return;
                _allowChangeBarcodeType = value;
                OnPropertyChanged(nameof(AllowChangeBarcodeType));
            }
        }

        public bool AllowChangeBarcodeContent
        {
            get
            {
                return _allowChangeBarcodeContent;
            }
            set
            {
                if (_allowChangeBarcodeContent == value)
                    return;
                _allowChangeBarcodeContent = value;
                OnPropertyChanged(nameof(AllowChangeBarcodeContent));
            }
        }

        /// <summary>
        /// By default both changes are allowed.
        /// </summary>
        public BarcodePermissions() : this(true)
        {
        }

        public BarcodePermissions(bool defaultValue)
        {
            // No handler can be attached during construction, so these assignments only store
            // values.
            AllowChangeBarcodeType = defaultValue;
            AllowChangeBarcodeContent = defaultValue;
        }

        protected bool Equals(BarcodePermissions other)
        {
            // Compares only the two flags; subscribers play no part.
            return AllowChangeBarcodeType.Equals(other.AllowChangeBarcodeType) && AllowChangeBarcodeContent.Equals(other.AllowChangeBarcodeContent);
        }


        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((BarcodePermissions)obj);
        }

        public BarcodePermissions Clone()
        {
            // MemberwiseClone also copies the PropertyChanged delegate field, so the clone's
            // subscribers are cleared and it starts with none.
            var clone = (BarcodePermissions)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        protected void OnPropertyChanged(string name)
        {
            // Reads the delegate once and skips the call when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
