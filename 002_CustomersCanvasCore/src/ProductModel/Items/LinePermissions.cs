/*
 * Holds two flags saying whether a line's width and colour may be changed, and raises
 * PropertyChanged whenever one of them actually changes value. Both flags start from one
 * constructor argument, which is true by default. Equality compares the two flags and requires the
 * exact same runtime type.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class LinePermissions : INotifyPropertyChanged
    {
        #region Properties

        private bool _allowChangeLineWidth;
        private bool _allowChangeLineColor;

        /// <summary>
        /// Setting the value it already holds returns early, so a no-op assignment raises no
        /// PropertyChanged event. AllowChangeLineColor below uses the same guard.
        /// </summary>
        public bool AllowChangeLineWidth
        {
            get { return _allowChangeLineWidth; }
            set
            {
                if (_allowChangeLineWidth == value)
                {
                    return;
                }

                _allowChangeLineWidth = value;
                OnPropertyChanged();
            }
        }

        public bool AllowChangeLineColor
        {
            get { return _allowChangeLineColor; }
            set
            {
                if (_allowChangeLineColor == value)
                {
                    return;
                }

                _allowChangeLineColor = value;
                OnPropertyChanged();
            }
        }
        #endregion Properties

        #region Constructors

        public LinePermissions() : this(defaultValue: true)
        {
        }

        /// <summary>
        /// Assigns through the setters, but no handler can be attached yet, so these changes notify
        /// nobody.
        /// </summary>
        public LinePermissions(bool defaultValue)
        {
            AllowChangeLineWidth = defaultValue;
            AllowChangeLineColor = defaultValue;
        }

        #endregion Constructors

        #region Equality Members

        protected bool Equals(LinePermissions other)
        {
            return this.AllowChangeLineWidth.Equals(other.AllowChangeLineWidth) && 
                this.AllowChangeLineColor.Equals(other.AllowChangeLineColor);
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

            // Exact type match, so an instance of a derived class never equals a plain
            // LinePermissions and the comparison stays symmetric.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((LinePermissions)obj);
        }

        #endregion Equality Members

        public LinePermissions Clone()
        {
            return (LinePermissions)this.MemberwiseClone();
        }

        #region Change notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so each setter reports
        /// itself without passing a string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion Change notification
    }
}
