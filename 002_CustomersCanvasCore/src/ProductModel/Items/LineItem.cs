/*
 * Describes a straight line item with a default stroke width of 4 and color black, two source
 * points and a FixedWidth flag. It adds LinePermissions to the shared item permissions and moves
 * its change handler along when that object is replaced. It always hides the edit and select
 * toolbar buttons, and it compares lines by the end points of the vector objects built for them.
 */
using System.Drawing;
using Aurigma.GraphicsMill;
using CustomersCanvas.Core.Convert.VectorObjects;
using Color = Aurigma.GraphicsMill.Color;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class LineItem : Item
    {
        /// <summary>
        /// Replaced only through LinePermissions, which keeps the change handler attached.
        /// </summary>
        private LinePermissions _linePermissions;
        public float Width = 4;
        public Color Color = RgbColor.Black;

        public PointF SourcePoint0;
        public PointF SourcePoint1;

        public bool FixedWidth;

        public LineItem()
        {
            _linePermissions = new LinePermissions();
            _linePermissions.PropertyChanged += OnPermissionsChanged;

            // The hidden buttons are written as defaults while _ignorePermissionsChange is set,
            // and the flag is cleared afterwards.
            _ignorePermissionsChange = true;
            ItemPermissions.ItemToolbarPermissions.ShowEditButton = false;
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
            _ignorePermissionsChange = false;
        }

        public LinePermissions LinePermissions
        {
            get { return _linePermissions; }
            // Null is refused. The handler moves from the old object to the new one and runs once,
            // so the new values apply right away.
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("LinePermissions cannot be null");

                _linePermissions.PropertyChanged -= OnPermissionsChanged;
                _linePermissions = value;
                _linePermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged(null, null);
            }
        }

        protected override void SubscribeToPermissionChanged()
        {
            base.SubscribeToPermissionChanged();
            _linePermissions.PropertyChanged += OnPermissionsChanged;
        }

        protected override void UnsubscribeFromPermissionChanged()
        {
            base.UnsubscribeFromPermissionChanged();
            _linePermissions.PropertyChanged -= OnPermissionsChanged;
        }

        /// <summary>
        /// Both buttons are forced off every time constraints are applied, whatever was set before.
        /// Unless IsRenderTypeIsNormal is true, changing the line color is also disallowed.
        /// </summary>
        public override void ApplyPermissionsConstrain()
        {
            ItemPermissions.ItemToolbarPermissions.ShowEditButton = false;
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
            if (IsRenderTypeIsNormal)
                return;

            LinePermissions.AllowChangeLineColor = false;
        }

        public override void Accept(ItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override T Accept<T>(ItemVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        protected bool Equals(LineItem other)
        {
            var baseEquals = base.Equals(other);
            var widthEquals = Width.Equals(other.Width);
            var fixedWidthEquals = FixedWidth.Equals(other.FixedWidth);
            var colorEquals = Utils.EqualsOfColor(Color,other.Color);
            // End points come from the vector objects, not from SourcePoint0 and SourcePoint1, and
            // match within 0.001. The cast throws InvalidCastException if GetCorrespondingVObject
            // returns anything other than a LineVObject.
            var vObject0 = ((Aurigma.GraphicsMill.AjaxControls.VectorObjects.LineVObject)GetCorrespondingVObject()).Point0;
            var vObject1 = ((Aurigma.GraphicsMill.AjaxControls.VectorObjects.LineVObject)GetCorrespondingVObject()).Point1;
            var vObjectOther0 = ((Aurigma.GraphicsMill.AjaxControls.VectorObjects.LineVObject)other.GetCorrespondingVObject()).Point0;
            var vObjectOther1 = ((Aurigma.GraphicsMill.AjaxControls.VectorObjects.LineVObject)other.GetCorrespondingVObject()).Point1;

            var point0Equals = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfPointF(new PointF(vObject0.X, vObject0.Y), new PointF(vObjectOther0.X, vObjectOther0.Y), 0.001);
            var point1Equals = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfPointF(new PointF(vObject1.X, vObject1.Y), new PointF(vObjectOther1.X, vObjectOther1.Y), 0.001);

            var linePermissionsEquals = LinePermissions.Equals(other.LinePermissions);

            return baseEquals && widthEquals && fixedWidthEquals && colorEquals && point0Equals && point1Equals && linePermissionsEquals;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires the exact same runtime type.
            if (obj.GetType() != GetType())
                return false;
            return Equals((LineItem)obj);
        }
    }
}
