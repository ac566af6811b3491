/*
 * A vector shape item made of a source path, a border width, border and fill colors, and its own
 * ShapePermissions. SourceRectangle pads the path bounds by the border. Equals compares the
 * transformed path and rectangle, both taken from the corresponding ShapeVObject, with small
 * tolerances. ShapePermissions changes reach OnPermissionsChanged through the constructor, the
 * property setter and the subscribe overrides. ApplyPermissionsConstrain reapplies the toolbar
 * defaults and, for render types other than normal, locks both colors.
 */
using System.Drawing;
using CustomersCanvas.Core.Convert.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using TransformUtils = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils;
using Color = Aurigma.GraphicsMill.Color;
using System;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ShapeItem : Item
    {
        /// <summary>
        /// A null path becomes an empty Path through the SourcePath setter.
        /// </summary>
        public ShapeItem() : this(null)
        {
        }

        public string SourcePathId;

        /// <summary>
        /// Widens SourceRectangle and is compared within 0.0001 in Equals.
        /// </summary>
        public float BorderWidth = 1;

        public Color BorderColor = new RgbColor(0, 0, 0);

        public Color FillColor = new RgbColor(112, 112, 112);

        private Path _sourcePath;

        /// <summary>
        /// Enables both corner grip modes, Arbitrary first, with Edge grips on. The edit and select
        /// toolbar buttons are hidden while _ignorePermissionsChange is true.
        /// </summary>
        public ShapeItem(Path path)
        {
            SourcePath = path;
            ManipulationPermissions.ResizeGrips = new ResizeGripsPermissions(true, true, true);
            _shapePermissions = new ShapePermissions();
            _shapePermissions.PropertyChanged += OnPermissionsChanged;
            _ignorePermissionsChange = true;
            ItemPermissions.ItemToolbarPermissions.ShowEditButton = false;
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
            _ignorePermissionsChange = false;
        }

        public virtual Path SourcePath
        {
            get { return _sourcePath; }
            // Never null: assigning null stores a new empty Path.
            set { _sourcePath = value ?? new Path(); }
        }

        public virtual RectangleF SourceRectangle
        {
            get
            {
                var result = SourcePath.GetBounds();
                // The border is always collapsed to the middle of the path
                result.X -= BorderWidth / 2;
                result.Y -= BorderWidth / 2;
                result.Width += BorderWidth;
                result.Height += BorderWidth;
                return result;
            }
            // The assigned value is discarded; reads are always recomputed from SourcePath and
            // BorderWidth.
            set {}
        }

        public Path GetTransformedPath()
        {
            // The cast throws if the corresponding vector object is not a ShapeVObject.
            return ((ShapeVObject)GetCorrespondingVObject(true)).GetTransformedPath();
        }

        private ShapePermissions _shapePermissions;
        public ShapePermissions ShapePermissions
        {
            get { return _shapePermissions; }
            set
            {
                // A null value throws. The handler is moved to the new object, and
                // OnPermissionsChanged(null, null) runs once for the replacement.
                if (value == null) throw new ArgumentNullException("ShapePermissions cannot be null");
                _shapePermissions.PropertyChanged -= OnPermissionsChanged;
                _shapePermissions = value;
                _shapePermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged(null, null);
            }
        }

        protected override void SubscribeToPermissionChanged()
        {
            base.SubscribeToPermissionChanged();
            // Pairs with UnsubscribeFromPermissionChanged, which removes the same handler.
            _shapePermissions.PropertyChanged += OnPermissionsChanged;
        }

        protected override void UnsubscribeFromPermissionChanged()
        {
            base.UnsubscribeFromPermissionChanged();
            _shapePermissions.PropertyChanged -= OnPermissionsChanged;
        }

        public override void ApplyPermissionsConstrain()
        {
            base.ApplyPermissionsConstrain();
            
            // Puts the constructor's toolbar defaults back after the base constraints run.
            ItemPermissions.ItemToolbarPermissions.ShowEditButton = false;
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
            // When the render type is not normal, border and fill colors can no longer be changed.
            if (IsRenderTypeIsNormal) return;
            ShapePermissions.AllowChangeBorderColor = false;
            ShapePermissions.AllowChangeFillColor = false;
        }

        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Sets color profile to all item's colors
        /// </summary>
        public override void SetColorProfile(ColorProfile colorProfile)
        {
            base.SetColorProfile(colorProfile);

            // Set color profile for shape's BorderColor
            if (BorderColor != null)
            {
                // A null profile clears it, and a profile in the same color space replaces it.
                // Otherwise the color keeps its current profile, and the same rule applies to
                // FillColor below.
                if (colorProfile == null || BorderColor.ColorSpace == colorProfile.ColorSpace)
                    BorderColor.Profile = colorProfile;
            }

            // Set color profile for shape's FillColor
            if (FillColor != null)
            {
                if (colorProfile == null || FillColor.ColorSpace == colorProfile.ColorSpace)
                    FillColor.Profile = colorProfile;
            }
        }

        protected bool Equals(ShapeItem other)
        {
            var baseEqual = base.Equals(other);
            // The path must match within 0.01, the transformed rectangle within 0.015 and the
            // border width within 0.0001. Both items go through GetTransformedPath, so both need a
            // ShapeVObject.
            var sourcePathEquals = GetTransformedPath().Equals(other.GetTransformedPath(), 0.01);
            var borderWidthEquals = TransformUtils.EqualsOfFloatNumbers(BorderWidth, other.BorderWidth, 0.0001);
            var borderColorEquals = Utils.EqualsOfColor(BorderColor, other.BorderColor);
            var fillColorEquals = Utils.EqualsOfColor(FillColor, other.FillColor);
            var colorPermissionsEquals = object.Equals(ShapePermissions, other.ShapePermissions);
            var calculatedCoordinatesEqual = RotatedRectangleF.AreEqual(GetTransformedRectangle(), other.GetTransformedRectangle(), 0.015);
            return baseEqual && sourcePathEquals && borderWidthEquals && borderColorEquals && fillColorEquals &&
                   colorPermissionsEquals && calculatedCoordinatesEqual;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            // The runtime types must be identical.
            if (obj.GetType() != GetType()) return false;
            return Equals((ShapeItem)obj);
        }
    }

}
