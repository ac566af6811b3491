/*
 * Two boolean flags for how an item is presented, each raising PropertyChanged only when its value
 * actually changes. Clone gives a copy with the same values that is detached from the original's
 * listeners.
 */
using System.ComponentModel;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class FrontendPermissions : INotifyPropertyChanged
    {
        public bool DisplayInObjectInspector
        {
            get { return _displayInObjectInspector; }
            set
            {
                if (_displayInObjectInspector == value) return;
                _displayInObjectInspector = value;
                OnPropertyChanged("DisplayInObjectInspector");
            }
        }

        public bool ShowOutOfRegionWarning
        {
            get { return _showOutOfRegionWarning; }
            set
            {
                if (_showOutOfRegionWarning == value) return;
                _showOutOfRegionWarning = value;
                OnPropertyChanged("ShowOutOfRegionWarning");
            }
        }

        bool _displayInObjectInspector = true;
        bool _showOutOfRegionWarning = true;

        /// <summary>
        /// Both backing fields start true, so passing true raises no events. Passing false raises
        /// two, but no handler can be attached while the constructor runs.
        /// </summary>
        public FrontendPermissions(bool defaultValue = true)
        {
            DisplayInObjectInspector = defaultValue;
            ShowOutOfRegionWarning = defaultValue;
        }

        protected bool Equals(FrontendPermissions other)
        {
            return DisplayInObjectInspector.Equals(other.DisplayInObjectInspector) && ShowOutOfRegionWarning.Equals(other.ShowOutOfRegionWarning);
        }

        /// <summary>
        /// Uses is, so an instance of a subclass can equal a FrontendPermissions that has the same
        /// two flags.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is FrontendPermissions && Equals((FrontendPermissions) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = DisplayInObjectInspector.GetHashCode();
                hashCode = (hashCode*397) ^ DisplayInObjectInspector.GetHashCode();
                hashCode = (hashCode*397) ^ ShowOutOfRegionWarning.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// A shallow copy; the clone starts with no PropertyChanged subscribers of its own.
        /// </summary>
        public FrontendPermissions Clone()
        {
            var clone = (FrontendPermissions) MemberwiseClone();
            // MemberwiseClone also copies the event's delegate field. Without clearing it, a
            // change made on the clone would notify the original's handlers.
            clone.PropertyChanged = null;
            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
