/*
 * Holds the end user's delete, move, rotate, drag-and-drop and resize-grip rights for an item and
 * reports each real change through PropertyChanged. Setters return early when the value is
 * unchanged, so events fire only on actual changes. Changes inside the ResizeGrips object are
 * forwarded under that object's own property name. Clone gives an independent copy with no
 * listeners, whose copied grips forward to the clone rather than to the original.
 */
using System;
using System.ComponentModel;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ManipulationPermissions : ICloneable, INotifyPropertyChanged
    {
        private bool _allowDelete;
        private bool _allowMoveHorizontal;
        private bool _allowMoveVertical;
        private bool _allowRotate;
        private bool _allowDragAndDrop;
        /// <summary>
        /// Not null after construction: the constructor sets it and the setter rejects null.
        /// </summary>
        private ResizeGripsPermissions _resizeGrips;

        /// <summary>
        ///     Whether the end user is allowed to delete the item from canvas.
        /// </summary>
        public bool AllowDelete
        {
            get { return _allowDelete; }
            set
            {
                // Every flag setter has this early return, so assigning the current value raises
                // no event.
                if (_allowDelete == value)
                    return;
                _allowDelete = value;
                OnPropertyChanged("AllowDelete");
            }
        }

        /// <summary>
        ///     Whether the end user is allowed to move the item from canvas.
        /// </summary>
        public bool AllowMoveHorizontal
        {
            get { return _allowMoveHorizontal; }
            set
            {
                if (_allowMoveHorizontal == value)
                    return;
                _allowMoveHorizontal = value;
                OnPropertyChanged("AllowMoveHorizontal");
            }
        }
        /// <summary>
        ///     Whether the end user is allowed to move the item from canvas.
        /// </summary>
        public bool AllowMoveVertical
        {
            get { return _allowMoveVertical; }
            set
            {
                if (_allowMoveVertical == value)
                    return;
                _allowMoveVertical = value;
                OnPropertyChanged("AllowMoveVertical");
            }
        }
        /// <summary>
        ///     Whether the end user is allowed to rotate the item.
        /// </summary>
        public bool AllowRotate
        {
            get { return _allowRotate; }
            set
            {
                if (_allowRotate == value)
                    return;
                _allowRotate = value;
                OnPropertyChanged("AllowRotate");
            }
        }

        /// <summary>
        ///     Whether the end user is allowed to drag and drop item inside the placeholder.
        /// </summary>
        public bool AllowDragAndDrop
        {
            get { return _allowDragAndDrop; }
            set
            {
                if (_allowDragAndDrop == value)
                    return;
                _allowDragAndDrop = value;
                OnPropertyChanged("AllowDragAndDrop");
            }
        }

        /// <summary>
        ///     Which resize grips are allowed to use by the end user.
        /// </summary>
        public ResizeGripsPermissions ResizeGrips
        {
            get { return _resizeGrips; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("ResizeGrips cannot be null");

                // An equal instance is ignored, so the current object and its subscription stay in
                // place. On the first assignment from the constructor the field is null and the
                // value is taken.
                if (Equals(_resizeGrips, value))
                    return;

                // The handler is removed from the outgoing grips so their later changes stop being
                // forwarded.
                if (_resizeGrips != null)
                {
                    ResizeGrips.PropertyChanged -= ResizeGrips_PropertyChanged;
                }

                _resizeGrips = value;
                ResizeGrips.PropertyChanged += ResizeGrips_PropertyChanged;
                // Raised in addition to the grips' own property events, which are forwarded
                // separately.
                OnPropertyChanged("ResizeGrips");
            }
        }

        /// <summary>
        /// All rights are granted by default.
        /// </summary>
        public ManipulationPermissions()
            : this(true)
        {
            
        }

        /// <summary>
        /// Each setter runs here, but nothing is subscribed yet, so no event reaches a listener.
        /// </summary>
        public ManipulationPermissions(bool defaultValue)
        {
            AllowDelete = defaultValue;
            AllowMoveHorizontal = defaultValue;
            AllowMoveVertical = defaultValue;
            AllowRotate = defaultValue;
            AllowDragAndDrop = defaultValue;
            ResizeGrips = new ResizeGripsPermissions(defaultValue);
        }

        /// <summary>
        /// Forwards the inner property name rather than "ResizeGrips", so listeners receive the
        /// name of what changed inside the grips.
        /// </summary>
        private void ResizeGrips_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        protected bool Equals(ManipulationPermissions other)
        {
            // Compares every flag, and the grips by value.
            return AllowDelete.Equals(other.AllowDelete) && AllowMoveHorizontal.Equals(other.AllowMoveHorizontal) && AllowMoveVertical.Equals(other.AllowMoveVertical) && AllowRotate.Equals(other.AllowRotate) && AllowDragAndDrop.Equals(other.AllowDragAndDrop) && (ResizeGrips == null && other.ResizeGrips == null || ResizeGrips != null && ResizeGrips.Equals(other.ResizeGrips));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((ManipulationPermissions)obj);
        }

        public object Clone()
        {
            // MemberwiseClone also copies the PropertyChanged subscribers; the clone starts with none.
            var clone = (ManipulationPermissions)MemberwiseClone();
            clone.PropertyChanged = null;
            if (ResizeGrips != null)
            {
                // The grips are cloned rather than shared, and the clone's own handler is
                // attached, so changes to the copy reach only the clone's listeners.
                clone._resizeGrips = (ResizeGripsPermissions)ResizeGrips.Clone();
                clone._resizeGrips.PropertyChanged += clone.ResizeGrips_PropertyChanged;
            }
            return clone;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising is skipped when nobody is subscribed.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

    }
}
