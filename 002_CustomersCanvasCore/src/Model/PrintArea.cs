/*
 * Models one printable region of a surface: its bounds, the containers holding its content, and
 * its safety lines and crop marks. The constructor fills any collection left null and links each
 * supplied container back to this area. It also subscribes to the container collection so
 * containers added later get the same link, and it rejects null containers. Background, main and
 * foreground containers are found by name lookup rather than stored separately. Equality compares
 * bounds and all three collections in order, while the hash uses only the base value and bounds.
 */
namespace CustomersCanvas.Core.Model
{
    #region using directives

    using System.Drawing;
    using System.Linq;

    using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

    using CustomersCanvas.Core.ProductModel;

    using Newtonsoft.Json;

    #endregion

    /// <summary>
    /// Defines the PrintArea type.
    /// </summary>
    public class PrintArea : ModelComponent
    {
        #region Fields

        /// <summary>
        /// Back link to the owning surface, set by Surface when this area is normalized into its
        /// PrintAreas collection.
        /// </summary>
        public Surface ParentSurface;

        public RectangleF Bounds;

        /// <summary>
        /// Kept out of JSON serialization by the attribute.
        /// </summary>
        [JsonIgnore]
        public Convert.VectorObjects.Meta.MetaPrintArea CorrespondingMetaPrintArea;

        #endregion

        public Collection<PrintAreaContainer> Containers { get; protected set; }

        public Collection<SafetyLine> SafetyLines { get; protected set; }

        public Collection<CropMark> CropMarks { get; protected set; }

        #region Constructors

        public PrintArea(
            RectangleF? bounds = null,
            Collection<PrintAreaContainer> containers = null,
            Collection<SafetyLine> safetyLines = null,
            Collection<CropMark> cropMarks = null)
            : base(null, "")
        {
            // Without a bounds argument, Bounds keeps its default empty rectangle.
            if (bounds != null) Bounds = bounds.Value;
            this.Containers = containers ?? new Collection<PrintAreaContainer>();
            this.SafetyLines = safetyLines ?? new Collection<SafetyLine>();
            this.CropMarks = cropMarks ?? new Collection<CropMark>();

            var onContainerAdd = new System.Action<PrintAreaContainer>(container =>
                {
                    if (container == null)
                    {
                        throw new System.ArgumentException("null container is not acceptable");
                    }

                    container.ParentComponent = this;
                });
            // Containers passed to the constructor are linked here, since the ItemAdded handler
            // below only sees later additions.
            foreach (var container in Containers)
            {
                onContainerAdd(container);
            }

            Containers.ItemAdded += (sender, args) =>
                {
                    onContainerAdd.Invoke(args.Item);
                };
        }
        #endregion

        #region Public Properties

        public PrintAreaContainer BgContainer
        {
            get
            {
                // Returns the first container whose name equals the background name constant, or
                // null when none matches; the main and foreground getters below work the same way.
                return Containers.FirstOrDefault(c => c.Name == Utils.BgContainerName);
            }
        }

        public PrintAreaContainer MainContainer
        {
            get
            {
                return Containers.FirstOrDefault(c => c.Name == Utils.MainContainerName);
            }
        }

        public PrintAreaContainer FgContainer
        {
            get
            {
                return Containers.FirstOrDefault(c => c.Name == Utils.FgContainerName);
            }
        }
        #endregion

        protected bool Equals(PrintArea other)
        {
            // The single & evaluates every comparison even after one fails; SequenceEqual requires
            // the same items in the same order.
            var equals = base.Equals(other)
                         & Bounds.Equals(other.Bounds)
                         & Containers.SequenceEqual(other.Containers)
                         & SafetyLines.SequenceEqual(other.SafetyLines)
                         & CropMarks.SequenceEqual(other.CropMarks);

            return equals;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact type match, so an instance of a derived type never equals a plain
            // PrintArea.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PrintArea)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                // Containers, safety lines and crop marks do not feed the hash; areas that compare
                // equal share base value and bounds, so their hashes agree.
                hashCode = (hashCode * 397) ^ Bounds.GetHashCode();
                return hashCode;
            }
        }
    }
}
