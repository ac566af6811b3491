/*
 * Provides the abstract base for placed design items. It owns four permission objects and a
 * transform, and listens for their change events. Whenever a permission changes, or the item moves
 * to a new parent, it re-applies the item's constraint rules. During a change it detaches its
 * handlers first so the rules' own writes do not loop back. Bounds and rectangles are not stored:
 * they are produced by converting the item with ItemConverter into a rectangle vector object.
 * Rendering type is read from a PrintAreaContainer parent.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public abstract class Item : BaseItem
    {
        /// <summary>
        /// When true, OnPermissionsChanged does nothing. Subclasses set it around writes that must
        /// not trigger a constraint pass.
        /// </summary>
        protected bool _ignorePermissionsChange;
        public string ContainerName;

        protected bool _isVariable;
        public bool FromLayout;
        private FrontendPermissions _frontendPermissions;
        private ManipulationPermissions _manipulationPermissions;
        private VisualizationPermissions _visualizationPermissions;
        private ItemPermissions _itemPermissions;
        private Transform _transform;

        public TextWrappingMode TextWrappingMode;

        public virtual bool Locked { get; set; }

        public float Opacity { get; set; }

        public bool IsVariable { get { return false; } set { _isVariable = value; } }

        public ThemeBinding ThemeBinding { get; set; }

        /// <summary>
        /// Starts fully opaque with a fresh transform and permission objects. Only
        /// AllowRemoveOnLayoutChange is switched off; the rest keep their constructors' defaults.
        /// Each object gets OnPermissionsChanged attached, so any later edit to it runs the
        /// constraint rules.
        /// </summary>
        public Item()
        {
            Opacity = 1;

            ThemeBinding = new ThemeBinding();
            _transform = new Transform();
            _transform.TransformChanged += Transform_TransformChanged;

            _itemPermissions = new ItemPermissions
            {
                AllowRemoveOnLayoutChange = false
            };
            _itemPermissions.PropertyChanged += OnPermissionsChanged;
            _manipulationPermissions = new ManipulationPermissions();
            _manipulationPermissions.PropertyChanged += OnPermissionsChanged;
            _visualizationPermissions = new VisualizationPermissions();
            _visualizationPermissions.PropertyChanged += OnPermissionsChanged;
            _frontendPermissions = new FrontendPermissions(true);
            _frontendPermissions.PropertyChanged += OnPermissionsChanged;
        }

        public FrontendPermissions FrontendPermissions
        {
            get
            {
                return _frontendPermissions;
            }
            set
            {
                // A null value throws. The handler is moved from the old object to the new one, so
                // edits to the replaced object no longer affect this item. OnPermissionsChanged
                // then runs so the rules also apply to the new values. The other three permission
                // setters follow the same steps.
                if (value == null)
                {
                    throw new ArgumentNullException("FrontendPermissions cannot be null");
                }

                _frontendPermissions.PropertyChanged -= OnPermissionsChanged;
                _frontendPermissions = value;
                _frontendPermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged();
            }
        }

        public ManipulationPermissions ManipulationPermissions
        {
            get
            {
                return _manipulationPermissions;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ManipulationPermission cannot be null");
                }

                _manipulationPermissions.PropertyChanged -= OnPermissionsChanged;
                _manipulationPermissions = value;
                _manipulationPermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged();
            }
        }

        public VisualizationPermissions VisualizationPermissions
        {
            get
            {
                return _visualizationPermissions;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("VisualizationPermissions cannot be null");
                }

                _visualizationPermissions.PropertyChanged -= OnPermissionsChanged;
                _visualizationPermissions = value;
                _visualizationPermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged();
            }
        }

        public ItemPermissions ItemPermissions
        {
            get
            {
                return _itemPermissions;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("ItemPermissions cannot be null");
                }

                _itemPermissions.PropertyChanged -= OnPermissionsChanged;
                _itemPermissions = value;
                _itemPermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged();
            }
        }

        /// <summary>
        /// Detaching before ApplyPermissionsConstrain matters because the rules write to the same
        /// objects. For example, setting AllowOpacityChange to false raises PropertyChanged. With
        /// the handler attached, that would call this method again from inside itself.
        /// </summary>
        protected void OnPermissionsChanged(object sender = null, EventArgs e = null)
        {
            if (_ignorePermissionsChange) return;

            UnsubscribeFromPermissionChanged();
            ApplyPermissionsConstrain();
            SubscribeToPermissionChanged();
        }

        /// <summary>
        /// Subclasses that add their own permission objects can override this together with
        /// UnsubscribeFromPermissionChanged. The two must stay paired, or a handler ends up
        /// attached twice or not at all.
        /// </summary>
        protected virtual void SubscribeToPermissionChanged()
        {
            _itemPermissions.PropertyChanged += OnPermissionsChanged;
            _visualizationPermissions.PropertyChanged += OnPermissionsChanged;
            _manipulationPermissions.PropertyChanged += OnPermissionsChanged;
            _frontendPermissions.PropertyChanged += OnPermissionsChanged;
        }

        protected virtual void UnsubscribeFromPermissionChanged()
        {
            _itemPermissions.PropertyChanged -= OnPermissionsChanged;
            _visualizationPermissions.PropertyChanged -= OnPermissionsChanged;
            _manipulationPermissions.PropertyChanged -= OnPermissionsChanged;
            _frontendPermissions.PropertyChanged -= OnPermissionsChanged;
        }

        [JsonIgnore]
        public RectangleF Bounds
        {
            // Built from a fresh conversion relative to the print area on every read. It is
            // excluded from JSON because it is derived.
            get { return GetCorrespondingVObject(true).Bounds; }
        }

        public Transform Transform
        {
            get
            {
                return _transform;
            }

            // If the new transform has equal values, the existing instance and its handler are
            // kept. Otherwise the TransformChanged handler moves to the new instance, and the base
            // handler does nothing unless a subclass overrides it.
            set
            {
                if (Transform.AreEqualValues(_transform, value))
                    return;
                _transform.TransformChanged -= Transform_TransformChanged;
                _transform = value;
                _transform.TransformChanged += Transform_TransformChanged;
            }
        }

        public BlendMode BlendMode { get; set; }

        protected internal virtual void Transform_TransformChanged(object sender, EventArgs e)
        {
        }

        public RotatedRectangleF GetTransformedRectangle()
        {
            // Passing true turns the converter's print-area transform off, so the rectangle is
            // relative to the print area.
            return GetCorrespondingVObject(true).Rectangle;
        }

        /// <summary>
        /// Converts with the print-area transform enabled, lets the vector object work out the
        /// transform for the new rectangle, and copies that transform back. Through the Transform
        /// setter, a result with equal values changes nothing.
        /// </summary>
        public void SetTransformedRectangle(RotatedRectangleF rectangle)
        {
            var vObject = GetCorrespondingVObject();

            vObject.Rectangle = rectangle;
            Transform = vObject.Transform;
        }

        internal BaseRectangleVObject GetCorrespondingVObject(bool relativeToPrintArea = false)
        {
            // A new converter is made on each call and the flag is inverted into
            // PrintAreaTransformEnabled. The cast throws if the conversion does not produce a
            // rectangle vector object.
            return (BaseRectangleVObject)new ItemConverter() { PrintAreaTransformEnabled = !relativeToPrintArea }.Convert(this);
        }

        public virtual void SetColorProfile(ColorProfile colorProfile) { }

        protected bool Equals(Item other)
        {
            // Permission objects are compared by value through their own Equals, and Opacity
            // within 0.0001. Transform, BlendMode, ThemeBinding, ContainerName and FromLayout are
            // not part of this comparison.
            return base.Equals(other) && 
                Equals(ManipulationPermissions, other.ManipulationPermissions) && 
                Equals(VisualizationPermissions, other.VisualizationPermissions) && 
                Equals(ItemPermissions, other.ItemPermissions) && 
                Locked.Equals(other.Locked) && 
                Equals(FrontendPermissions, other.FrontendPermissions) && 
                TextWrappingMode.Equals(other.TextWrappingMode) && 
                Utils.EqualsOfFloatNumbers(Opacity, other.Opacity, 0.0001);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Item)obj);
        }

        protected ThemeBinding GetThemeBinding(ThemeBinding themeBinding)
        {
            // A binding passed in takes precedence; null falls back to the item's own
            // ThemeBinding.
            return themeBinding ?? ThemeBinding;
        }

        public virtual void ApplyPermissionsConstrain()
        {
            // With normal rendering nothing is changed, and an opacity permission switched off
            // earlier is not restored. With any other rendering type, opacity changes are always
            // disallowed.
            if (IsRenderTypeIsNormal)
                return;
            ItemPermissions.AllowOpacityChange = false;
        }

        [Obsolete("Use ProductThemeApplier class")]
        public void ApplyProductTheme(ProductThemeConfig theme, ThemeBinding themeBinding = null, RenderingConfig renderingConfig = null)
        {
            new ProductThemeApplier().Apply(this, theme, themeBinding, renderingConfig);
        }

        public RenderingType RenderingType
        {
            // Normal is returned when there is no parent or the parent is not a
            // PrintAreaContainer.
            get { return ((ParentContainer as PrintAreaContainer)?.RenderingType ?? RenderingType.Normal);  }
        }

        protected override void OnParentContainerChanged()
        {
            // RenderingType depends on the parent, so the rules are re-applied on every move. This
            // call does not detach handlers. Unless _ignorePermissionsChange is set, a write made
            // here raises a change that runs the rules once more through OnPermissionsChanged, and
            // that pass finds the value already set.
            ApplyPermissionsConstrain();
        }

        public bool IsRenderTypeIsNormal
        {
            get { return RenderingType == RenderingType.Normal; }
        }
    }
}
