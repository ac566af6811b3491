/*
 * Three flags that control whether an item's border width, fill color and border color may be
 * changed. Each setter raises PropertyChanged only on a real change, which is how an owner such as
 * ShapeItem, subscribed through OnPermissionsChanged, learns of edits.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ShapePermissions : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The backing fields start false, and the constructor overwrites them.
        /// </summary>
        bool _allowChangeBorderWidth;
        bool _allowChangeFillColor;
        bool _allowChangeBorderColor;

        public bool AllowChangeBorderWidth
        {
            get => _allowChangeBorderWidth;
            set
            {
                if (_allowChangeBorderWidth == value) return;
                _allowChangeBorderWidth = value;
                OnPropertyChanged("AllowChangeBorderWidth");
            }
        }

        public bool AllowChangeFillColor
        {
            get => _allowChangeFillColor;
            set
            {
                if (_allowChangeFillColor == value) return;
                _allowChangeFillColor = value;
                OnPropertyChanged("AllowChangeFillColor");
            }
        }

        public bool AllowChangeBorderColor
        {
            get => _allowChangeBorderColor;
            set
            {
                if (_allowChangeBorderColor == value) return;
               _allowChangeBorderColor = value;
                OnPropertyChanged("AllowChangeBorderColor");
            }
        }

        public ShapePermissions() : this(true)
        {
        }

        /// <summary>
        /// With true, each of the three assignments raises PropertyChanged, but the new object has
        /// no handler yet.
        /// </summary>
        public ShapePermissions(bool defaultValue)
        {
            AllowChangeBorderWidth = defaultValue;
            AllowChangeFillColor = defaultValue;
            AllowChangeBorderColor = defaultValue;
        }

        protected bool Equals(ShapePermissions other)
        {
            return AllowChangeBorderWidth.Equals(other.AllowChangeBorderWidth) &&
                   AllowChangeFillColor.Equals(other.AllowChangeFillColor) &&
                   AllowChangeBorderColor.Equals(other.AllowChangeBorderColor);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            // The runtime types must be identical, so a subclass instance never equals a plain
            // ShapePermissions.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ShapePermissions) obj);
        }

        /// <summary>
        /// A shallow copy of the flags; the clone starts with no PropertyChanged
        /// subscribers of its own.
        /// </summary>
        public ShapePermissions Clone()
        {
            var clone = (ShapePermissions) MemberwiseClone();
            // MemberwiseClone also copies the delegate field. Clearing it stops the original's
            // subscribers, such as an owning item's OnPermissionsChanged, from being called for
            // changes made on the clone.
            clone.PropertyChanged = null;
            return clone;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
