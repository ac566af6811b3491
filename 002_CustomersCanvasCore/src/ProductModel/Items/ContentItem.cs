/*
 * Base for items placed as content, tied to an optional parent placeholder that is not serialized.
 * It starts borderless with a transparent fill and an edit button. Its permission constraint locks
 * resizing and rotation in cover mode and lets the placeholder apply its own constraints. Outside
 * normal rendering it blocks opacity, border-color and fill-color changes.
 */
using Aurigma.GraphicsMill;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public abstract class ContentItem : RectangleItem
	{
        [JsonIgnore]
        public PlaceholderItem ParentPlaceholder;
		/// <summary>
		/// Default mask opacity is 0.45; Equals compares it exactly.
		/// </summary>
		public double MaskOpacity = 0.45;
		protected ContentItem()
		{
			BorderWidth = 0;
			FillColor = RgbColor.Transparent;
			// The edit button is turned on while _ignorePermissionsChange is set, and the flag is
			// cleared right after.
			_ignorePermissionsChange = true;
			ItemPermissions.ItemToolbarPermissions.ShowEditButton = true;
			_ignorePermissionsChange = false;
        }
		
		protected bool Equals(ContentItem other)
		{
            var baseEquals = base.Equals(other);
            var maskOpacityEquals = MaskOpacity.Equals(other.MaskOpacity);
			return baseEquals && maskOpacityEquals;
        }

        public override void ApplyPermissionsConstrain()
        {
            if (ParentPlaceholder != null)
            {
                // In cover mode only edge resizing, arbitrary corner resizing and rotation are
                // switched off; other grips keep their settings.
                if (ParentPlaceholder.IsCoverMode)
                {
                    ManipulationPermissions.ResizeGrips.Edge = false;
                    ManipulationPermissions.ResizeGrips.CornerArbitrary = false;
                    ManipulationPermissions.AllowRotate = false;
                }

                ParentPlaceholder.ApplyPermissionsConstrain();
            }

            // The placeholder is handled before this check, so the early return does not skip it.
            if (IsRenderTypeIsNormal)
                return;
            ItemPermissions.AllowOpacityChange = false;
            ShapePermissions.AllowChangeBorderColor = false;
            ShapePermissions.AllowChangeFillColor = false;
        }
      
        public override bool Equals(object obj)
		{
			if (obj is null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			if (obj.GetType() != this.GetType())
				return false;
			return Equals((ContentItem)obj);
        }

        /// <summary>
        /// Reads and writes _isVariable directly, with no change notification.
        /// </summary>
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
    }
}
