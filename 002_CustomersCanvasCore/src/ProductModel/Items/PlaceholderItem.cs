/*
 * Models a placeholder shape that holds one content item plus lists of top and bottom frame items.
 * It decides how that content is resized and aligned and which editing controls are offered.
 * Assigning content or frames makes this placeholder their parent, and assigning content also
 * re-runs ApplyPermissionsConstrain. That method derives toolbar and grip settings from the
 * content's image permissions, or from barcode rules when BarcodeFormat is set. A set
 * BarcodeFormat also turns off cover mode and forces Fit resizing. The placeholder and content
 * permission objects are watched through PropertyChanged, and their subscriptions move whenever
 * either object is replaced.
 */
using Aurigma.GraphicsMill;
using System.Collections.Generic;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Convert.VectorObjects;
using System.Linq;
using System.Runtime.CompilerServices;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZXing;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class PlaceholderItem : ShapeItem
    {
        #region Fields and enums

        /// <summary>
        /// Public fields rather than properties. Both default to None (0) and are part of equality.
        /// </summary>
        public VerticalContentAlignment ContentVerticalAlignment;
        public HorizontalContentAlignment ContentHorizontalAlignment;

        private ContentItem _content;
        private List<ContentItem> _topFrames;
        private List<ContentItem> _bottomFrames;
        private ResizeMode _contentResizeMode;
        public string LinkId;
        private ContentPermissions _contentPermissions;

        public string AllowedSubfolder;
        public List<string> AllowedTabs;

        private bool _isCoverMode;
        private PlaceholderPermissions _placeholderPermissions;

        #endregion

        #region Constructurs and destructors

        /// <summary>
        /// Starts with no border, a transparent fill, Fit resizing, no cover or stub mode and empty
        /// frame lists. The default permissions below are changed while _ignorePermissionsChange is
        /// true, and the flag is set back to false at the end.
        /// </summary>
        public PlaceholderItem() : base()
        {
            BorderWidth = 0;

            FillColor = RgbColor.Transparent;

            ContentResizeMode = ResizeMode.Fit;
            IsStubContent = false;
            IsCoverMode = false;
            FixedStubContentSize = false;

            TopFrames = new List<ContentItem>();
            BottomFrames = new List<ContentItem>();

            _placeholderPermissions = new PlaceholderPermissions();
            _placeholderPermissions.PropertyChanged += OnPermissionsChanged;
            _contentPermissions = new ContentPermissions();
            _contentPermissions.PropertyChanged += OnPermissionsChanged;

            _ignorePermissionsChange = true;

            ManipulationPermissions.ResizeGrips = new ResizeGripsPermissions(true, true, false);
            ShapePermissions.AllowChangeFillColor = false;
            ItemPermissions.AllowRemoveOnLayoutChange = true;
            ItemPermissions.ItemToolbarPermissions.ShowEditButton = true;
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = true;

            ContentPermissions.ImagePermissions.AllowKeepOverlayColor = false;
            ContentPermissions.BarcodePermissions.AllowChangeBarcodeType = false;
            ContentPermissions.BarcodePermissions.AllowChangeBarcodeContent = true;

            _ignorePermissionsChange = false;
        }

        #endregion

        #region Properties

        [JsonConverter(typeof(StringEnumConverter))]
        public BarcodeFormat? BarcodeFormat { get; set; }

        /// <summary>
        /// The setter steps run in this order. The new value is stored first so IsEmptyContent
        /// reflects it. A non-null item is then re-parented to this placeholder and detached from
        /// any container, and cover mode makes the content apply its own constraints. Last, this
        /// placeholder's constraints are recomputed from the new content. Null is accepted and
        /// leaves the placeholder empty.
        /// </summary>
        public ContentItem Content 
        { 
            get { return _content; }
            
            set 
            {
                _content = value;

                if (!IsEmptyContent)
                {
                    _content.ParentPlaceholder = this;
                    _content.ParentContainer = null;
                }
                if (IsCoverMode)
                {
                    _content?.ApplyPermissionsConstrain();
                }

                ApplyPermissionsConstrain();
            }
        }

        /// <summary>
        /// Only items in the list at assignment time are re-parented; items added to the list later
        /// keep their previous parents. A null list is accepted.
        /// </summary>
        public List<ContentItem> TopFrames
        {
            get { return _topFrames; }
            
            set
            {
                _topFrames = value;

                if (_topFrames != null && _topFrames.Any())
                {
                    _topFrames.ForEach(item =>
                    {
                        item.ParentPlaceholder = this;
                        item.ParentContainer = null;
                    });                    
                }
            }
        }

        public List<ContentItem> BottomFrames
        { 
            get { return _bottomFrames; }
            
            set 
            {                
                _bottomFrames = value;

                if (_bottomFrames != null && _bottomFrames.Any())
                {
                    _bottomFrames.ForEach(item =>
                    {
                        item.ParentPlaceholder = this;
                        item.ParentContainer = null;
                    });
                }
            }
        }

        /// <summary>
        /// Runs action on the top frames, then the bottom frames, then the content. Null lists and
        /// null content are skipped.
        /// </summary>
        public void UpdateFramesAndContent(System.Action<ContentItem> action)
        {
            TopFrames?.ForEach(action);
            BottomFrames?.ForEach(action);
            if (this.Content != null)
            {
                action(this.Content);
            }
        }
         
        /// <summary>
        /// Returns the effective mode, not the stored one: cover mode yields Fill, a set
        /// BarcodeFormat yields Fit, and otherwise the stored value is returned. For example, with
        /// Original stored and BarcodeFormat set, the getter returns Fit. Clearing BarcodeFormat
        /// brings Original back, because the setter's value is kept.
        /// </summary>
        public ResizeMode ContentResizeMode
        {
            get 
            {
                if (IsCoverMode)
                {
                    return ResizeMode.Fill;
                }
                else if (BarcodeFormat.HasValue)
                {
                    return ResizeMode.Fit;
                }

                return _contentResizeMode;
            }

            set
            {
                _contentResizeMode = value;
            }
        }

        public ImageEffect ContentEffect { get; set; }

        /// <summary>
        /// Rejects null. The handler moves from the old object to the new one, and
        /// OnPermissionsChanged(null, null) then treats the swap as a permission edit.
        /// </summary>
        public ContentPermissions ContentPermissions
        {
            get { return _contentPermissions; }

            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException(nameof(ContentPermissions) + " cannot be null");
                }

                _contentPermissions.PropertyChanged -= OnPermissionsChanged;
                _contentPermissions = value;
                _contentPermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged(null, null);
            }
        }

        [JsonIgnore]
        public bool IsEmptyContent
        {
            get { return this._content == null; }
        }

        public bool IsStubContent
        {
            get; set;
        }

        public bool FixedStubContentSize
        {
            get; set;
        }

        /// <summary>
        /// Reads false whenever BarcodeFormat has a value, whatever was stored. Turning the flag on
        /// while content is present makes the content apply its constraints at once; turning it off
        /// does nothing more.
        /// </summary>
        public bool IsCoverMode
        {
            get { return !BarcodeFormat.HasValue && _isCoverMode; }
            set { _isCoverMode = value; if (this.Content != null & value) Content.ApplyPermissionsConstrain(); }
        }

        public PlaceholderPermissions PlaceholderPermissions
        {
            get { return _placeholderPermissions; }

            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException(nameof(PlaceholderPermissions) + " cannot be null");
                }

                _placeholderPermissions.PropertyChanged -= OnPermissionsChanged;
                _placeholderPermissions = value;
                _placeholderPermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged(null, null);
            }
        }

        #endregion

        /// <summary>
        /// Adds the placeholder and content permission objects to the base subscriptions. Pair it
        /// with UnsubscribeFromPermissionChanged so handlers are not attached twice.
        /// </summary>
        protected override void SubscribeToPermissionChanged()
        {
            base.SubscribeToPermissionChanged();

            _placeholderPermissions.PropertyChanged += OnPermissionsChanged;
            _contentPermissions.PropertyChanged += OnPermissionsChanged;
        }

        protected override void UnsubscribeFromPermissionChanged()
        {
            base.UnsubscribeFromPermissionChanged();

            _placeholderPermissions.PropertyChanged -= OnPermissionsChanged;
            _contentPermissions.PropertyChanged -= OnPermissionsChanged;
        }

        /// <summary>
        /// For non-barcode content, image permissions come from the content when it is an
        /// ImageItem, and from ContentPermissions.ImagePermissions otherwise. The edit button
        /// constraint is cleared to null only for real, non-stub content that may be edited, and is
        /// forced to false in every other case. If the image may be changed the method stops;
        /// otherwise both select buttons are hidden. This branch only lowers the select flags and
        /// never raises them.
        /// </summary>
        public override void ApplyPermissionsConstrain()
        {
            if (!BarcodeFormat.HasValue)
            {
                var image = _content as ImageItem;
                var canBeChanged = image?.ImagePermissions.AllowChangeImage ?? ContentPermissions.ImagePermissions.AllowChangeImage;
                var canBeEdited = image?.ImagePermissions.AllowEditImage ?? ContentPermissions.ImagePermissions.AllowEditImage;

                ItemPermissions.ItemToolbarPermissions.ShowEditButtonConstraint =
                    !IsStubContent && !IsEmptyContent && canBeEdited ? (bool?)null : false;

                if (canBeChanged)
                {
                    return;
                }

                PlaceholderPermissions.ShowSelectButton = false;
                ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
            }
            else
            {
                // For barcodes, the edge and arbitrary-corner grips are turned off. The toolbar
                // select button is hidden, and the placeholder's own select button is hidden only
                // when the barcode content may not be changed. The edit button constraint is reset
                // to null.
                ManipulationPermissions.ResizeGrips.Edge = false;
                ManipulationPermissions.ResizeGrips.CornerArbitrary = false;
                if (!ContentPermissions.BarcodePermissions.AllowChangeBarcodeContent)
                {
                    PlaceholderPermissions.ShowSelectButton = false;
                }
                ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
                ItemPermissions.ItemToolbarPermissions.ShowEditButtonConstraint = null;
            }
        }

        public bool IsVariable
        {
            get
            {
                return _isVariable;
            }
            set
            {
                _isVariable = value;                
            }
        }

        #region Visitor

        /// <summary>
        /// Double dispatch to the visitor's PlaceholderItem overload.
        /// </summary>
        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        #endregion Visitor

        #region Equality Members

        /// <summary>
        /// Frame and tab lists count as equal when both are null, or both are non-null with the
        /// same elements in the same order; one null and one non-null is unequal. ContentResizeMode
        /// and IsCoverMode are compared through their getters, so the effective values decide, not
        /// the stored ones.
        /// </summary>
        protected bool Equals(PlaceholderItem other)
        {
            var baseShapeEqualResult = base.Equals(other);
            var placeholderPermissionsEqualResult = object.Equals(this.PlaceholderPermissions, other.PlaceholderPermissions);
            var contentPermissionsEqualResult = object.Equals(this.ContentPermissions, other.ContentPermissions);

            var contentEqualResult = object.Equals(this.Content, other.Content);
            bool topFramesEqualResult;
            if (this.TopFrames == null && other.TopFrames == null ||
                (this.TopFrames != null && other.TopFrames != null) && this.TopFrames.SequenceEqual(other.TopFrames))
            {
                topFramesEqualResult = true;
            }
            else
            {
                topFramesEqualResult = false;
            }

            bool bottomFramesEqualResult;
            if (this.BottomFrames == null && other.BottomFrames == null ||
                (this.BottomFrames != null && other.BottomFrames != null) && this.BottomFrames.SequenceEqual(other.BottomFrames))
            {
                bottomFramesEqualResult = true;
            }
            else
            {
                bottomFramesEqualResult = false;
            }

            var contentResizeModeEqualResult = object.Equals(ContentResizeMode, other.ContentResizeMode);
            var isStubContentEqualResult = IsStubContent == other.IsStubContent;
            var isCoverModeEqualResult = IsCoverMode == other.IsCoverMode;
            var isRestrictedSizeStubImageResult = FixedStubContentSize == other.FixedStubContentSize;
            var contentEffectResult = this.ContentEffect.Equals(other.ContentEffect);
            var allowedSubfolderEqualResult = object.Equals(AllowedSubfolder, other.AllowedSubfolder);

            bool allowedTabsEqualResult;
            if (AllowedTabs == null && other.AllowedTabs == null ||
                (AllowedTabs != null && other.AllowedTabs != null) && AllowedTabs.SequenceEqual(other.AllowedTabs))
            {
                allowedTabsEqualResult = true;
            }
            else
            {
                allowedTabsEqualResult = false;
            }

            var contentAlignmentEqualResult = this.ContentVerticalAlignment == other.ContentVerticalAlignment && this.ContentHorizontalAlignment == other.ContentHorizontalAlignment;

            return baseShapeEqualResult &&
                contentPermissionsEqualResult &&
                placeholderPermissionsEqualResult &&
                contentEqualResult &&
                contentResizeModeEqualResult &&
                isStubContentEqualResult &&
                isCoverModeEqualResult &&
                isRestrictedSizeStubImageResult &&
                allowedSubfolderEqualResult &&
                allowedTabsEqualResult &&
                contentEffectResult &&
                topFramesEqualResult &&
                bottomFramesEqualResult &&
                contentAlignmentEqualResult;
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

            return Equals((PlaceholderItem)obj);
        }

        #endregion Equality Members

        public enum HorizontalContentAlignment
        {
            None = 0,
            Center = 1,
            Right = 2,
            Left = 3
        }

        /// <summary>
        /// Explicit numbers fix each member's value regardless of declaration order.
        /// </summary>
        public enum ResizeMode
        {
            Fit = 0,
            Fill = 1,
            Original = 2
        }

        public enum VerticalContentAlignment
        {
            None = 0,
            Center = 1,
            Top = 2,
            Bottom = 3
        }
    }
}
