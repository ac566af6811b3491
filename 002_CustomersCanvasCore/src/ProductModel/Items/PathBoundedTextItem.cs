/*
 * Models a text item whose text is laid out inside one or more bounding paths, with a wrapping
 * margin, wrapping rectangles, paragraph settings, an optional character limit and a vertical
 * flag. It can be built from JSON or converted from a BoundedTextItem, copying that item's shared,
 * shape and text settings. Its own PathBoundedTextPermissions object is watched through
 * PropertyChanged, and the subscription moves whenever that object is replaced or the base class
 * re-subscribes. ApplyTransform pulls edited paths back from a PathBoundedTextVObject, and
 * equality compares paths within a small tolerance plus every text-specific setting.
 */
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class PathBoundedTextItem : BaseTextItem, IWrappedTextItem, IBoundedTextItem
    {
        private PathBoundedTextPermissions _pathBoundedTextPermissions;

        #region Constructors

        /// <summary>
        /// Used by Json.NET. A missing paths argument becomes an empty array, so BoundingPaths is
        /// not null after construction and Equals can read its Length. The wrapping margin starts
        /// at 7.
        /// </summary>
        [JsonConstructor]
        public PathBoundedTextItem(string text = "", Path[] paths = null, string fontPostScriptName = null, float fontSize = 10f) :
            base(text, fontPostScriptName, fontSize)
        {
            BoundingPaths = paths ?? new Path[0];
            WrappingMargin = 7f;
            WrappingRectangles = new List<RotatedRectangleF>();
            ParagraphSettings = new ParagraphSettings();

            _pathBoundedTextPermissions = new PathBoundedTextPermissions();
            _pathBoundedTextPermissions.PropertyChanged += OnPermissionsChanged;
        }

        /// <summary>
        /// Converts a BoundedTextItem by copying its properties one group at a time. Font is copied
        /// into this item's own Font object with CopyTo. The WrappingRectangles list is assigned by
        /// reference, so both items share that list.
        /// </summary>
        public PathBoundedTextItem(BoundedTextItem boundedText) : base(boundedText.Text)
        {
            _pathBoundedTextPermissions = new PathBoundedTextPermissions();
            _pathBoundedTextPermissions.PropertyChanged += OnPermissionsChanged;

            // BaseItem properties
            Id = boundedText.Id;
            Name = boundedText.Name;
            Locked = boundedText.Locked;
            FrontendPermissions = boundedText.FrontendPermissions;
            ManipulationPermissions = boundedText.ManipulationPermissions;
            VisualizationPermissions = boundedText.VisualizationPermissions;
            ItemPermissions = boundedText.ItemPermissions;

            // BaseShape
            TextWrappingMode = boundedText.TextWrappingMode;

            // Shape properties
            BorderWidth = boundedText.BorderWidth;
            BorderColor = boundedText.BorderColor;
            FillColor = boundedText.FillColor;
            ShapePermissions = boundedText.ShapePermissions;
            MaskOpacity = boundedText.MaskOpacity;

            // BaseTextItem properties
            Alignment = boundedText.Alignment;
            boundedText.Font.CopyTo(Font);
            Underline = boundedText.Underline;
            Text = boundedText.Text;
            Tracking = boundedText.Tracking;
            Leading = boundedText.Leading;
            Values = boundedText.Values;
            IsRichText = boundedText.IsRichText;
            Color = boundedText.Color;
            TextPermissions = boundedText.TextPermissions;
            OriginalText = boundedText.OriginalText;
            Placeholders = boundedText.Placeholders;
            VerticalScale = boundedText.VerticalScale;
            HorizontalScale = boundedText.HorizontalScale;

            // PathBoundedTextItem properties
            BoundingPaths = new Path[0];
            IsVertical = boundedText.IsVertical;
            WrappingMargin = boundedText.WrappingMargin;
            WrappingRectangles = boundedText.WrappingRectangles;
            ParagraphSettings = boundedText.ParagraphSettings;
            CharacterLimit = boundedText.CharacterLimit;
        }

        #endregion Constructors

        #region Properties

        public Path[] BoundingPaths
        {
            get;
            set;
        }

        public float WrappingMargin
        {
            get;
            set;
        }

        public List<RotatedRectangleF> WrappingRectangles
        {
            get;
            internal set;
        }

        public int? CharacterLimit
        {
            get;
            set;
        }

        [JsonConverter(typeof(ParagraphSettingsConverter))]
        public ParagraphSettings ParagraphSettings
        {
            get;
            set;
        }

        public bool IsVertical
        {
            get;
            set;
        }

        /// <summary>
        /// Rejects null. The handler is moved from the old object to the new one, and
        /// OnPermissionsChanged(null, null) is then called so the replacement is handled like any
        /// permission edit.
        /// </summary>
        public PathBoundedTextPermissions PathBoundedTextPermissions
        {
            get
            {
                return _pathBoundedTextPermissions;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException(nameof(PathBoundedTextPermissions) + " cannot be null");
                }

                _pathBoundedTextPermissions.PropertyChanged -= OnPermissionsChanged;
                _pathBoundedTextPermissions = value;
                _pathBoundedTextPermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged(null, null);
            }
        }

        #endregion Properties

        /// <summary>
        /// Adds this item's path-bounded permissions to the base subscriptions. Keep it paired with
        /// UnsubscribeFromPermissionChanged so the handler is not attached twice.
        /// </summary>
        protected override void SubscribeToPermissionChanged()
        {
            base.SubscribeToPermissionChanged();

            _pathBoundedTextPermissions.PropertyChanged += OnPermissionsChanged;
        }

        protected override void UnsubscribeFromPermissionChanged()
        {
            base.UnsubscribeFromPermissionChanged();

            _pathBoundedTextPermissions.PropertyChanged -= OnPermissionsChanged;
        }

        /// <summary>
        /// The cast throws InvalidCastException if vObject is not a PathBoundedTextVObject. Only
        /// BoundingPaths is read back.
        /// </summary>
        protected internal override void ApplyTransform(VObject vObject)
        {
            this.BoundingPaths = ((PathBoundedTextVObject)vObject).BoundingPaths;
        }

        #region Visitor

        /// <summary>
        /// Double dispatch: the static type of this selects the visitor's PathBoundedTextItem
        /// overload.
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
        /// The path arrays must have equal length, and then each pair must match within a tolerance
        /// of 0.01; the first mismatch stops the loop. Every other result is computed before the
        /// final conjunction, so the whole comparison always runs.
        /// </summary>
        protected bool Equals(PathBoundedTextItem other)
        {
            var baseTextEqualResult = base.Equals(other);
            var boundingPathEqualResult = this.BoundingPaths.Length == other.BoundingPaths.Length;
            if (boundingPathEqualResult)
            {
                for (int i = 0; i < this.BoundingPaths.Length; i++)
                {
                    if (!this.BoundingPaths[i].Equals(other.BoundingPaths[i], 0.01f))
                    {
                        boundingPathEqualResult = false;
                        break;
                    }
                }
            }

            var shapePermissionsEqualResult = object.Equals(this.PathBoundedTextPermissions, other.PathBoundedTextPermissions);
            var wrappingMarginEqualResult = this.WrappingMargin.Equals(other.WrappingMargin);
            // SequenceEqual compares the rectangles in order, so the same rectangles listed in a
            // different order count as unequal.
            var wrappingRectanglesEqualResult = this.WrappingRectangles.SequenceEqual(other.WrappingRectangles);
            var paragraphSettingsEqualResult = TextUtils.EqualsOfParagraphSettings(this.ParagraphSettings, other.ParagraphSettings);
            var characterLimitEqualResult = this.CharacterLimit == other.CharacterLimit;
            var isVerticalEqualResult = this.IsVertical.Equals(other.IsVertical);

            return baseTextEqualResult &&
                boundingPathEqualResult &&
                shapePermissionsEqualResult &&
                wrappingMarginEqualResult &&
                wrappingRectanglesEqualResult &&
                paragraphSettingsEqualResult &&
                characterLimitEqualResult &&
                isVerticalEqualResult;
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

            // An exact type check keeps equality symmetric across derived item types.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((PathBoundedTextItem)obj);
        }

        #endregion Equality Members
    }
}
