/*
 * Holds the container layers placed around a surface's printable content, split into down and up
 * collections. Every container, whether passed to the constructor or added later, must be non-null
 * and is linked back to this mockup. Up containers added after construction also have text
 * wrapping turned off on each of their Item items. Equality compares both collections in order.
 */
namespace CustomersCanvas.Core.Model
{
    #region using directives

    using System;
    using System.Linq;

    using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

    using CustomersCanvas.Core.ProductModel.Items;

    #endregion

    /// <summary>
    /// Defines the SurfaceMockup type.
    /// </summary>
    public class SurfaceMockup : ModelComponent
    {
        #region Fields

        /// <summary>
        /// Set by Surface when this mockup becomes its main or a preview mockup, and cleared when
        /// it is replaced in the preview list.
        /// </summary>
        public Surface ParentSurface;

        public Collection<MockupContainer> DownContainers { get; protected set; }

        public Collection<MockupContainer> UpContainers { get; protected set; }

        #endregion

        #region Constructors

        public SurfaceMockup(
            Collection<MockupContainer> downContainers = null, Collection<MockupContainer> upContainers = null)
            : base(null, "")
        {
            DownContainers = downContainers ?? new Collection<MockupContainer>();
            UpContainers = upContainers ?? new Collection<MockupContainer>();
            var onContainerAdd = new System.Action<MockupContainer>(container =>
                    {
                        if (container == null)
                        {
                            throw new System.ArgumentException("null container is not acceptable");
                        }

                        container.ParentComponent = this;
                    });
            var onUpContainerAdd = new Action<MockupContainer>(
                container =>
                {
                    onContainerAdd(container);
                    // Only items of type Item are changed; other item kinds in the container are
                    // left as they are.
                    foreach (var item in container.Items.OfType<Item>())
                    {
                        item.TextWrappingMode = TextWrappingMode.None;
                    }
                });
            // Initial containers from both collections receive only the parent link here; the
            // wrapping reset in onUpContainerAdd runs just for up containers added later.
            foreach (var container in DownContainers.Concat(UpContainers))
            {
                onContainerAdd(container);
            }

            DownContainers.ItemAdded += (sender, args) =>
                {
                    onContainerAdd.Invoke(args.Item);
                };
            UpContainers.ItemAdded += (sender, args) =>
            {
                onUpContainerAdd.Invoke(args.Item);
            };
        }
        #endregion

        protected bool Equals(SurfaceMockup other)
        {
            // Unlike Surface and PrintArea, this uses && and stops at the first mismatch.
            return base.Equals(other) && DownContainers.SequenceEqual(other.DownContainers)
                   && UpContainers.SequenceEqual(other.UpContainers);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((SurfaceMockup)obj);
        }
    }
}
