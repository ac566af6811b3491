/*
 * Models a barcode placed as an image item. It keeps format, subtype, content and encoding options
 * alongside an image source, plus a BarcodePermissions object whose change events feed the same
 * OnPermissionsChanged handler used for the base permissions. Each constructor sets format and
 * content, creates and subscribes the barcode permissions, then adjusts default permissions while
 * _ignorePermissionsChange is set. Replacing BarcodePermissions moves the subscription to the new
 * object and reports a change. The subscribe and unsubscribe overrides keep the barcode
 * permissions in step with the base ones.
 */
using System.Drawing;
using System.IO;
using Aurigma.GraphicsMill;
using CustomersCanvas.Core.Convert.VectorObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZXing;
using Bitmap = Aurigma.GraphicsMill.Bitmap;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class BarcodeItem : ImageItem
    {
        /// <summary>
        /// Encoding settings whose null members are left out when converted by
        /// EncodingOptions.ToZXingEncodingOptions.
        /// </summary>
        public EncodingOptions BarcodeOptions;
        public string BarcodeContent;

        private BarcodeFormat _barcodeFormat;        
        private BarcodePermissions _barcodePermissions;

        [JsonConverter(typeof(StringEnumConverter))]
        public BarcodeFormat BarcodeFormat
        {
            get => _barcodeFormat;
            // Setting QR_CODE while the subtype is still None promotes the subtype to Url; any
            // other subtype or format is left alone. Constructors assign BarcodeFormat before
            // anything sets BarcodeSubType, so a new QR item starts as Url whenever the subtype's
            // default value is None.
            set
            {
                _barcodeFormat = value;
                if (value == BarcodeFormat.QR_CODE && BarcodeSubType == BarcodeSubType.None)
                {
                    BarcodeSubType = BarcodeSubType.Url;
                }
            }
        }
        [JsonConverter(typeof(StringEnumConverter))]
        public BarcodeSubType BarcodeSubType { get; set; }

        /// <summary>
        /// Default and deserialization constructor: QR_CODE format, no content and no image source.
        /// Besides allowing fill-color changes, it hides the toolbar's select button, which matches
        /// ApplyPermissionsConstrain.
        /// </summary>
        [JsonConstructor]
        public BarcodeItem(BarcodeFormat barcodeFormat = BarcodeFormat.QR_CODE, string barcodeContent = null,
            PointF? location = null, float? width = null, float? height = null) : base(location, width, height)
        {
            BarcodeFormat = barcodeFormat;
            BarcodeContent = barcodeContent;
            // Each item gets its own BarcodePermissions, with both flags true, and subscribes to
            // it, so later edits to those flags reach OnPermissionsChanged.
            _barcodePermissions = new BarcodePermissions();
            _barcodePermissions.PropertyChanged += OnPermissionsChanged;
            // The default permission changes below are made while _ignorePermissionsChange is
            // true. It is reset to false before the constructor returns.
            _ignorePermissionsChange = true;
            ShapePermissions.AllowChangeFillColor = true;
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
            _ignorePermissionsChange = false;
        }

        /// <summary>
        /// Built from a file. Unlike the other constructors, this one locks the barcode type and
        /// leaves the content editable.
        /// </summary>
        public BarcodeItem(BarcodeFormat barcodeFormat, string barcodeContent, FileInfo sourceFile, PointF? location = null, float? width = null, float? height = null) :
            base(new ImageItem.ImageSource { FileSource = sourceFile }, location, width, height)
        {
            BarcodeFormat = barcodeFormat;
            BarcodeContent = barcodeContent;
            _barcodePermissions = new BarcodePermissions();
            _barcodePermissions.PropertyChanged += OnPermissionsChanged;
            _ignorePermissionsChange = true;

            // These go through the property getter to the instance created just above. Setting
            // AllowChangeBarcodeType to false raises PropertyChanged, because it starts as true.
            BarcodePermissions.AllowChangeBarcodeType = false;
            BarcodePermissions.AllowChangeBarcodeContent = true;
            ShapePermissions.AllowChangeFillColor = true;
            _ignorePermissionsChange = false;
        }
        
        public BarcodeItem(BarcodeFormat barcodeFormat, string barcodeContent, string storageId, 
            PointF? location = null, float? width = null, float? height = null) :
            base(new ImageItem.ImageSource { StorageId = storageId }, location, width, height)
        {
            BarcodeFormat = barcodeFormat;
            BarcodeContent = barcodeContent;
            _barcodePermissions = new BarcodePermissions();
            _barcodePermissions.PropertyChanged += OnPermissionsChanged;
            _ignorePermissionsChange = true;
            ShapePermissions.AllowChangeFillColor = true;
            _ignorePermissionsChange = false;
        }
        
        public BarcodeItem(BarcodeFormat barcodeFormat, string barcodeContent, Bitmap bitmap, 
            PointF? location = null, float? width = null, float? height = null) :
            base(new ImageItem.ImageSource { Bitmap = bitmap }, location, width, height)
        {
            BarcodeFormat = barcodeFormat;
            BarcodeContent = barcodeContent;
            _barcodePermissions = new BarcodePermissions();
            _barcodePermissions.PropertyChanged += OnPermissionsChanged;
            _ignorePermissionsChange = true;
            ShapePermissions.AllowChangeFillColor = true;
            _ignorePermissionsChange = false;
        }

        public BarcodeItem(BarcodeFormat barcodeFormat, string barcodeContent, ImageSource source,
            PointF? location = null, float? width = null, float? height = null) :
            base(source, location, width, height)
        {
            BarcodeFormat = barcodeFormat;
            BarcodeContent = barcodeContent;
            _barcodePermissions = new BarcodePermissions();
            _barcodePermissions.PropertyChanged += OnPermissionsChanged;
            _ignorePermissionsChange = true;
            ShapePermissions.AllowChangeFillColor = true;
            _ignorePermissionsChange = false;
        }
        
        public BarcodePermissions BarcodePermissions
        {
            get { return _barcodePermissions; }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("BarcodePermissions cannot be null");
                // The handler is detached from the old object before the swap, so the replaced
                // permissions stop notifying this item.
                _barcodePermissions.PropertyChanged -= OnPermissionsChanged;
                _barcodePermissions = value;
                _barcodePermissions.PropertyChanged += OnPermissionsChanged;
                // Null sender and arguments report the replacement as one permissions change, not
                // a single flag change.
                OnPermissionsChanged(null, null);
            }
        }

        protected override void SubscribeToPermissionChanged()
        {
            base.SubscribeToPermissionChanged();
            // Adds the barcode permissions to whatever the base subscribes. Each += adds another
            // handler, so subscribe and unsubscribe calls must stay paired.
            _barcodePermissions.PropertyChanged += OnPermissionsChanged;
        }

        protected override void UnsubscribeFromPermissionChanged()
        {
            base.UnsubscribeFromPermissionChanged();
            _barcodePermissions.PropertyChanged -= OnPermissionsChanged;
        }
        
        public override void ApplyPermissionsConstrain()
        {
            // Keeps the select button hidden; this override does not call the base constraint
            // logic.
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
        }

        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected bool Equals(BarcodeItem other)
        {
            // Compares base state, subtype and content only; content uses ordinal string
            // comparison, and two null contents are equal.
            return base.Equals(other) && BarcodeSubType == other.BarcodeSubType && string.Equals(BarcodeContent, other.BarcodeContent);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((BarcodeItem)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts from the base hash, then multiplies by 397 and XORs in each of the same
                // fields Equals uses; unchecked lets the product wrap. With base hash h, subtype
                // value 2 and null content, the result is (h*397 ^ 2)*397 ^ 0.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)BarcodeSubType;
                hashCode = (hashCode * 397) ^ (BarcodeContent != null ? BarcodeContent.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
