/*
 * Holds one flag saying whether the column count of a path-bounded text may be changed, and raises
 * PropertyChanged only when its value actually changes. The default constructor sets it to true,
 * and Clone returns a copy with no subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class PathBoundedTextPermissions : INotifyPropertyChanged
    {
        #region Properties

        private bool _allowChangeColumnCount;
        /// <summary>
        /// Assigning the current value returns before notifying, so repeated identical sets raise
        /// no event.
        /// </summary>
        public bool AllowChangeColumnCount
        {
            get { return _allowChangeColumnCount; }
            set
            {
                if (_allowChangeColumnCount == value)
                {
                    return;
                }

                _allowChangeColumnCount = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Constructors

        public PathBoundedTextPermissions() : this(defaultValue: true)
        {
        }

        /// <summary>
        /// Goes through the setter, but no subscribers are attached yet, so nothing is notified.
        /// </summary>
        public PathBoundedTextPermissions(bool defaultValue)
        {
            AllowChangeColumnCount = defaultValue;
        }

        #endregion Constructors

        #region Equality Members

        /// <summary>
        /// Unlike Equals(object), this overload reads other without a null check, so callers must
        /// pass a non-null instance.
        /// </summary>
        protected bool Equals(PathBoundedTextPermissions other)
        {
            return this.AllowChangeColumnCount.Equals(other.AllowChangeColumnCount);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((PathBoundedTextPermissions)obj);
        }

        #endregion Equality Members

        /// <summary>
        /// MemberwiseClone also copies the event's backing delegate, so the clone's subscribers
        /// are cleared and it starts with none.
        /// </summary>
        public PathBoundedTextPermissions Clone()
        {
            var clone = (PathBoundedTextPermissions)this.MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        #region Change notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the setter's property name as the event argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion Change notification
    }
}
