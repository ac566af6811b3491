/*
 * Container of items that is marked Locked on creation, with NoPrint and NoShow flags and an
 * optional size. Equality combines the base container comparison with these flags and a size
 * comparison that tolerates small float differences.
 */
using System.Collections.Generic;
using System.Drawing;
using CustomersCanvas.Core.ProductModel.Items;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.Model
{
    public class MockupContainer : BaseContainer
    {
        public MockupContainer(IEnumerable<BaseItem> items = null)
            : base(items)
        {
            // Runs after the base constructor has taken the items, so the container ends up locked
            // whatever the base set.
            Locked = true;
        }

        public bool NoPrint;

        public bool NoShow;

        public SizeF? Size;

        protected bool Equals(MockupContainer other)
        {
            var equalsOfBase = base.Equals(other);
            var equalsOfNoPrint = NoPrint.Equals(other.NoPrint);
            var equalsOfNoShow = NoShow.Equals(other.NoShow);
            // Two absent sizes are equal. If only one is present they differ. If both are present,
            // width and height must each match within float tolerance.
            var equalsOfSize = Size.HasValue || other.Size.HasValue
                ? Size.HasValue && other.Size.HasValue &&
                  Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(Size.Value.Width, other.Size.Value.Width) &&
                  Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(Size.Value.Height, other.Size.Value.Height)
                : true;

            return equalsOfBase && equalsOfNoPrint && equalsOfNoShow && equalsOfSize;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            
            return obj.GetType() == GetType() && Equals((MockupContainer)obj);
        }
    }
}
