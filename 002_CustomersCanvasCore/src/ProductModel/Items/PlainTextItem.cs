/*
 * Models a single-line text item anchored at a baseline point, with an optional vertical flag.
 * Edge and arbitrary-corner resize grips are switched off at construction and again each time
 * ApplyPermissionsConstrain runs. ApplyTransform reads the edited baseline back from a
 * PlainTextVObject.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Convert.VectorObjects;
using Newtonsoft.Json;
using System.Drawing;
using PointF = System.Drawing.PointF;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class PlainTextItem : BaseTextItem
    {
        /// <summary>
        /// Empty text at the origin, with no font name and a size of 10.
        /// </summary>
        public PlainTextItem() : this("", default(PointF), null, 10f)
        {
        }

        [JsonConstructor]
        public PlainTextItem(string text = "", PointF location = default(PointF), string fontPostScriptName = null, float fontSize = 10f) :
            base(text, fontPostScriptName, fontSize)
        {
            BaselineLocation = location;

            // The grip changes are made while _ignorePermissionsChange is true, and the flag is
            // cleared again straight after.
            _ignorePermissionsChange = true;
            this.ManipulationPermissions.ResizeGrips.CornerArbitrary = false;
            this.ManipulationPermissions.ResizeGrips.Edge = false;
            _ignorePermissionsChange = false;
        }

        public PointF BaselineLocation { get; set; }

        public bool IsVertical { get; set; }

        /// <summary>
        /// The grips are cleared after the base call, so these two stay false whatever the base
        /// constraints set.
        /// </summary>
        public override void ApplyPermissionsConstrain()
        {
            base.ApplyPermissionsConstrain();
            
            this.ManipulationPermissions.ResizeGrips.CornerArbitrary = false;
            this.ManipulationPermissions.ResizeGrips.Edge = false;
        }

        /// <summary>
        /// The cast throws InvalidCastException for any other VObject type. Only the baseline
        /// location is copied.
        /// </summary>
        protected internal override void ApplyTransform(VObject vObject)
        {
            this.BaselineLocation = ((PlainTextVObject)vObject).BaselineLocation;
        }

        #region Visitor

        /// <summary>
        /// Double dispatch to the visitor's PlainTextItem overload.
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
        /// The baseline points must match within a tolerance of 0.01.
        /// </summary>
        protected bool Equals(PlainTextItem other)
        {
            var baseTextEqualResult = base.Equals(other);
            var baselineLocationEqualResult = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfPointF(this.BaselineLocation, other.BaselineLocation, 0.01);
            var isVerticalEqualResult = this.IsVertical.Equals(other.IsVertical);

            return baseTextEqualResult && baselineLocationEqualResult && isVerticalEqualResult;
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

            return Equals((PlainTextItem)obj);
        }
        #endregion Equality Members
    }
}
