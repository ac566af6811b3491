/*
 * Holds three change-notifying toolbar flags, for the delete, edit and select buttons, plus an
 * optional public override for the edit button. Setters raise PropertyChanged only when the stored
 * value changes, and reads of ShowEditButton return the override whenever it is set. Equality and
 * Clone work on the values the getters return.
 */
using System.ComponentModel;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ItemToolbarPermissions : INotifyPropertyChanged
    {
        private bool _showDeleteButton;
        /// <summary>
        /// When non-null, it takes precedence over the stored edit flag on every read. Changing it
        /// raises no event.
        /// </summary>
        public bool? ShowEditButtonConstraint;
        private bool _showEditButton;
        private bool _showSelectButton;

        public event PropertyChangedEventHandler PropertyChanged;

        
        public bool ShowDeleteButton
        {
            get
            {
                return _showDeleteButton;
            }
            set
            {
                if (_showDeleteButton == value)
                    return;
                _showDeleteButton = value;
                OnPropertyChanged(nameof(ShowDeleteButton));
            }
        }

        public bool ShowEditButton
        {
            get
            {
                // A stored true under a constraint of false reads false; setting the constraint
                // back to null restores true.
                return ShowEditButtonConstraint ?? _showEditButton;
            }
            set
            {
                // Compares with the stored flag, not the effective one. Under a constraint, a
                // change can therefore be stored and announced while reads stay the same.
                if (_showEditButton == value)
                    return;
                _showEditButton = value;
                OnPropertyChanged(nameof(ShowEditButton));
            }
        }

        public bool ShowSelectButton
        {
            get
            {
                return _showSelectButton;
            }
            set
            {
                if (_showSelectButton == value)
                    return;
                _showSelectButton = value;
                OnPropertyChanged(nameof(ShowSelectButton));
            }
        }

        public ItemToolbarPermissions() : this(true)
        {
        }

        /// <summary>
        /// No handler can be attached yet, so these assignments only store values.
        /// </summary>
        public ItemToolbarPermissions(bool defaultValue)
        {
            ShowDeleteButton = defaultValue;
            ShowEditButton = defaultValue;
            ShowSelectButton = defaultValue;
        }

        protected bool Equals(ItemToolbarPermissions other)
        {
            // Uses the effective edit value, so a set constraint affects equality.
            return ShowDeleteButton.Equals(other.ShowDeleteButton) && ShowSelectButton.Equals(other.ShowSelectButton) && ShowEditButton.Equals(other.ShowEditButton);
        }


        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((ItemToolbarPermissions)obj);
        }

        public ItemToolbarPermissions Clone()
        {
            // The clone stores the effective edit value as its own flag and gets no constraint. A
            // stored true under a constraint of false yields a clone whose stored flag is false.
            return new ItemToolbarPermissions()
            {
                ShowDeleteButton = ShowDeleteButton,
                ShowSelectButton = ShowSelectButton,
                ShowEditButton = ShowEditButton
            };
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
