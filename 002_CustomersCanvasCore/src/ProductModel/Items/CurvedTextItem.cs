/*
 * Models a text item laid out along a path. It stores the path, the start and end of the text
 * along it, and the fitting options. It keeps two kinds of resize grip switched off, both at
 * construction and whenever permissions are re-applied. It copies the path back from a converted
 * vector object. Equality compares numbers within small tolerances, and any attempt to change the
 * maximum line count is refused.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Convert.VectorObjects;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class CurvedTextItem : BaseTextItem
    {
        private int? _maxLineCount;
        public CurvedTextItem() : this("", null, null, 10)
        {
        }

        [JsonConstructor]
        public CurvedTextItem(string text = "", Path path = null, string fontPostScriptName = null, float fontSize = 10) : base(
            text, fontPostScriptName, fontSize)
        {
            // A null path becomes an empty Path, so TextPath is never null straight after
            // construction. Equals calls TextPath.Equals without a null check.
            TextPath = path ?? new Path();
            FitToPathStep = 1;
            Start = 0;
            End = 1;
            // While this flag is set, Item.OnPermissionsChanged returns at once. If the two grip
            // writes below raise a permissions change, they therefore skip the constraint pass
            // during construction. Clearing the flag afterwards lets later changes be handled
            // again.
            _ignorePermissionsChange = true;
            ManipulationPermissions.ResizeGrips.CornerArbitrary = false;
            ManipulationPermissions.ResizeGrips.Edge = false;
            _ignorePermissionsChange = false;
        }

        public bool FitToPath { get; set; }
        public bool Stretch { get; set; }
        public float Start { get; set; }
        public float End { get; set; }
        public Path TextPath { get; set; }
        public float OriginalFontSize { get; set; }
        public float FitToPathStep { get; set; }

        /// <summary>
        /// Runs the base rules first and then forces the arbitrary-corner and edge grips off again.
        /// A ManipulationPermissions object assigned later therefore cannot switch them back on.
        /// Item.OnPermissionsChanged calls this with its handlers detached, so these writes do not
        /// re-enter it.
        /// </summary>
        public override void ApplyPermissionsConstrain()
        {
            base.ApplyPermissionsConstrain();
            ManipulationPermissions.ResizeGrips.CornerArbitrary = false;
            ManipulationPermissions.ResizeGrips.Edge = false;
        }

        protected internal override void ApplyTransform(VObject vObject)
        {
            // The cast throws InvalidCastException for any other vector object type. Only the path
            // is taken back; start, end and the fitting options stay as they are.
            TextPath = ((CurvedTextVObject) vObject).TextPath;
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
        /// The path is compared with a 0.01 tolerance and the float settings with 0.0001. For
        /// example, Start values of 0.5 and 0.50005 count as equal.
        /// </summary>
        protected bool Equals(CurvedTextItem other)
        {
            var baseCheck = base.Equals(other);
            var pathCheck =  TextPath.Equals(other.TextPath, 0.01);
            var fitToPathCheck = FitToPath.Equals(other.FitToPath);
            var stretchCheck = Stretch.Equals(other.Stretch);
            var originalFontSizeCheck = Utils.EqualsOfFloatNumbers(OriginalFontSize, other.OriginalFontSize, 0.0001);
            var fitToPathStepCheck = Utils.EqualsOfFloatNumbers(FitToPathStep, other.FitToPathStep, 0.0001);
            var startCheck = Utils.EqualsOfFloatNumbers(Start, other.Start, 0.0001);
            var endCheck = Utils.EqualsOfFloatNumbers(End, other.End, 0.0001);

            return baseCheck && pathCheck && fitToPathCheck && stretchCheck && originalFontSizeCheck && fitToPathStepCheck && startCheck && endCheck;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime types must match, so a subclass instance never equals a plain
            // CurvedTextItem.
            if (obj.GetType() != GetType()) return false;
            return Equals((CurvedTextItem) obj);
        }

        /* Not used in curved text item, no need to worry about max line count */
        [JsonIgnore]
        public override int? MaxLineCount
        {
            // The backing field is never assigned here, so the getter returns null.
            get { return _maxLineCount; }
            // Every assignment throws InvalidOperationException, including one from shared
            // base-class code. JsonIgnore keeps the deserializer from calling this setter.
            set { throw new System.InvalidOperationException("Max Line Count of Curved Text can not be redefined!");}
        }
    }
}
