/*
 * Groups image and barcode permissions into one object. It raises its own PropertyChanged when
 * either child is replaced or reports a change. It subscribes to both children at construction,
 * moves the subscription when a child is swapped, and names the affected child in the forwarded
 * event. Equality compares the two children, and Clone builds a fresh object holding clones of
 * both.
 */
using System;
using System.ComponentModel;
using CustomersCanvas.Core.ProductModel.Items;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ContentPermissions : INotifyPropertyChanged
    {
        private ImagePermissions _imagePermissions;
        private BarcodePermissions _barcodePermissions;

        public event PropertyChangedEventHandler PropertyChanged;

        public ImagePermissions ImagePermissions
        {
            get
            {
                return _imagePermissions;
            }
            set
            {
                // Null throws. An equal replacement is ignored, so the existing instance and its
                // subscription are kept.
                var val = value ?? throw new ArgumentNullException("ContentPermissions." + nameof(ImagePermissions) + " cannot be null");
                if (Equals(_imagePermissions, val))
                    return;
                // Unsubscribing the old child first stops it from forwarding events after it is
                // replaced.
                _imagePermissions.PropertyChanged -= OnPermissionsChanged;
                _imagePermissions = val;
                _imagePermissions.PropertyChanged += OnPermissionsChanged;
                OnPropertyChanged(nameof(ImagePermissions));
            }
        }

        public BarcodePermissions BarcodePermissions
        {
            get
            {
                return _barcodePermissions;
            }
            set
            {
                var val = value ?? throw new ArgumentNullException("ContentPermissions." + nameof(BarcodePermissions) + " cannot be null");
                if (Equals(_barcodePermissions, val))
                    return;
                _barcodePermissions.PropertyChanged -= OnPermissionsChanged;
                _barcodePermissions = val;
                _barcodePermissions.PropertyChanged += OnPermissionsChanged;

                OnPropertyChanged(nameof(BarcodePermissions));
            }
        }

        public ContentPermissions() : this(true)
        {
        }

        public ContentPermissions(bool defaultValue)
        {
            // Both children start from the same default and are subscribed right away. The fields
            // are therefore never null, and the setters can unsubscribe without a null check.
            _barcodePermissions = new BarcodePermissions(defaultValue);
            _imagePermissions = new ImagePermissions(defaultValue);
            
            _barcodePermissions.PropertyChanged += OnPermissionsChanged;
            _imagePermissions.PropertyChanged += OnPermissionsChanged;
        }

        protected bool Equals(ContentPermissions other)
        {
            // Delegates to each child's Equals, so two objects are equal when every flag matches,
            // whatever their subscribers.
            return BarcodePermissions.Equals(other.BarcodePermissions) && ImagePermissions.Equals(other.ImagePermissions);
        }


        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((ContentPermissions)obj);
        }

        public ContentPermissions Clone()
        {
            // The new object begins with default children, then the setters swap in the clones. A
            // clone equal to the default is skipped by the equality check, which leaves an equal
            // default child in place.
            return new ContentPermissions()
            {
                ImagePermissions = ImagePermissions.Clone(),
                BarcodePermissions = BarcodePermissions.Clone()
            };
        }
        
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected void OnPermissionsChanged(object sender = null, EventArgs e = null)
        {
            // Any sender other than the image child, including null, is reported as
            // BarcodePermissions. For example, a change on the barcode child, or a call with no
            // arguments, raises PropertyChanged with "BarcodePermissions".
            OnPropertyChanged(ReferenceEquals(sender, _imagePermissions) ? nameof(ImagePermissions) : nameof(BarcodePermissions));
        }
    }
}
