/*
 * Holds four flags covering a placeholder's content editing and its select, handle and done
 * buttons, and raises PropertyChanged only when a flag actually changes. All four start from one
 * constructor argument, which is true by default. PlaceholderItem listens for these events and
 * lowers ShowSelectButton from its constraint logic.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class PlaceholderPermissions : INotifyPropertyChanged
    {
        #region Properties

        private bool _allowEditContent;
        private bool _showSelectButton;
        private bool _showHandleButton;
        private bool _showDoneButton;


        /// <summary>
        /// Each setter returns early when the value is unchanged, so assigning the same value
        /// raises no event. The other three flags follow the same pattern.
        /// </summary>
        public bool AllowEditContent
        {
            get { return _allowEditContent; }
            set
            {
                if (_allowEditContent == value)
                {
                    return;
                }

                _allowEditContent = value;
                OnPropertyChanged();
            }
        }

        public bool ShowSelectButton
        {
            get { return _showSelectButton; }
            set
            {
                if (_showSelectButton == value)
                {
                    return;
                }

                _showSelectButton = value;
                OnPropertyChanged();
            }
        }

        public bool ShowHandleButton
        {
            get { return _showHandleButton; }
            set
            {
                if (_showHandleButton == value)
                {
                    return;
                }

                _showHandleButton = value;
                OnPropertyChanged();
            }
        }

        public bool ShowDoneButton
        {
            get { return _showDoneButton; }
            set
            {
                if (_showDoneButton == value)
                {
                    return;
                }

                _showDoneButton = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Constructors

        public PlaceholderPermissions() : this(defaultValue: true)
        {
        }

        /// <summary>
        /// Sets the flags through the setters in declaration order. Nothing is subscribed yet, so
        /// no handler sees these changes.
        /// </summary>
        public PlaceholderPermissions(bool defaultValue)
        {
            AllowEditContent = defaultValue;
            ShowSelectButton = defaultValue;
            ShowHandleButton = defaultValue;
            ShowDoneButton = defaultValue;
        }

        #endregion Constructors

        #region Equality Members

        /// <summary>
        /// All four flags must match, and &amp;&amp; stops at the first difference.
        /// </summary>
        protected bool Equals(PlaceholderPermissions other)
        {
            return this.AllowEditContent.Equals(other.AllowEditContent)
                   && this.ShowSelectButton.Equals(other.ShowSelectButton)
                   && this.ShowHandleButton.Equals(other.ShowHandleButton)
                   && this.ShowDoneButton.Equals(other.ShowDoneButton);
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

            // Exact runtime type match, so a derived permissions type never equals this one.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((PlaceholderPermissions)obj);
        }

        #endregion Equality Members

        /// <summary>
        /// MemberwiseClone copies every field of this object, so the four flag values carry over to
        /// the clone.
        /// </summary>
        public PlaceholderPermissions Clone()
        {
            return (PlaceholderPermissions)this.MemberwiseClone();
        }

        #region Change notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName makes each setter report its own property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion Change notification
    }
}
