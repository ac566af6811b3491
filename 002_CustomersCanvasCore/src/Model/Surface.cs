/*
 * Models one side of a product: its size and rotation, a main mockup, optional preview mockups,
 * and the print areas that carry printable content. Print areas passed to the constructor or added
 * later are checked for null and linked back to this surface. They are renamed to
 * printArea_<index> when their name is blank or already follows that pattern. The mockup getter
 * creates an empty mockup on first read, and the preview mockup setter moves the parent link from
 * the old list to the new one. AllItems flattens the items of every mockup and print area
 * container into one sequence.
 */
namespace CustomersCanvas.Core.Model
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

    using static CustomersCanvas.Core.Convert.VectorObjects.Meta;
    using CustomersCanvas.Core.ProductModel;
    using CustomersCanvas.Core.ProductModel.Items;

    using Newtonsoft.Json;

    #endregion

    /// <summary>
    /// Defines the Surface type.
    /// </summary>
    public class Surface : ModelComponent
    {
        #region Static Fields

        /// <summary>
        /// Matches names ending in printArea_ followed by digits, in any letter case; the start is
        /// not anchored, so a name like MyPrintArea_3 also matches.
        /// </summary>
        private static readonly Regex _printAreaTemplateNameRegex = new Regex("printArea_\\d+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion

        #region Fields

        public float Width;

        public float Height;

        /// <summary>
        /// Угол поворота по часовой стрелке в градусах
        /// </summary>
        public float RotateAngle;

        private SurfaceMockup _mockup;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts as an empty list; the getter also recreates one if the setter stored null.
        /// </summary>
        private IList<SurfaceMockup> _previewMockups = new List<SurfaceMockup>();

        public Surface()
            : this(0, 0)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Surface"/> class.
        /// </summary>
        /// <param name="width">
        /// The width.
        /// </param>
        /// <param name="height">
        /// The height.
        /// </param>
        /// <param name="mockup">
        /// The mockup.
        /// </param>
        /// <param name="printAreas">
        /// The print areas.
        /// </param>
        public Surface(
            float width, float height, SurfaceMockup mockup = null, Collection<PrintArea> printAreas = null)
            : base(null, "")
        {
            this.Width = width;
            this.Height = height;
            this.Mockup = mockup;
            this.PrintAreas = printAreas ?? new Collection<PrintArea>();
            // Existing areas are normalized with their position; the ItemAdded handler covers only
            // areas added after this point.
            for (int i = 0; i < PrintAreas.Count; i++)
            {
                NormalizePrintArea(PrintAreas[i], i);
            }

            PrintAreas.ItemAdded += (sender, args) =>
            {
                // The index reported by the collection event becomes the suffix of a default name.
                NormalizePrintArea(args.Item, args.Index);
            };
        }

        private void NormalizePrintArea(PrintArea printArea, int index)
        {
            if (printArea == null)
            {
                throw new ArgumentException("null print area is not acceptable");
            }

            printArea.ParentSurface = this;

            // Example: an area named Front keeps its name, while one named printArea_7 or left
            // blank at index 2 becomes printArea_2, so template-style names reflect the index
            // given at normalization.
            if (string.IsNullOrWhiteSpace(printArea.Name) || _printAreaTemplateNameRegex.IsMatch(printArea.Name))
            {
                printArea.Name = string.Format("printArea_{0}", index);
            }
        }
        #endregion

        #region Public Properties

        public Product ParentProduct { get; set; }

        /// <summary>
        /// Gets the size.
        /// </summary>
        public SizeF Size
        {
            get
            {
                return new SizeF(Width, Height);
            }
        }

        [JsonIgnore]
        public IEnumerable<BaseItem> AllItems
        {
            get
            {
                var allContainers = new List<BaseContainer>();
                // Reading Mockup here creates an empty mockup when none was set.
                allContainers.AddRange(Mockup.DownContainers);
                allContainers.AddRange(Mockup.UpContainers);
                allContainers.AddRange(PrintAreas.SelectMany(p => p.Containers));
                foreach (var mockup in PreviewMockups)
                {
                    allContainers.AddRange(mockup.DownContainers);
                    allContainers.AddRange(mockup.UpContainers);
                }

                // The result lists the main mockup's down then up container items, then print area
                // container items in area order, then each preview mockup's down and up container
                // items.
                return allContainers.SelectMany(c => c.Items);
            }
        }

        public SurfaceMockup Mockup
        {
            get
            {
                // Lazily creates an empty mockup linked to this surface, so reads never return
                // null; assigning null makes the next read create a fresh one.
                return _mockup ?? (_mockup = new SurfaceMockup { ParentSurface = this });
            }

            set
            {
                _mockup = value;
                if (_mockup != null)
                {
                    _mockup.ParentSurface = this;
                }

            }
        }

        public IList<SurfaceMockup> PreviewMockups
        {
            get
            {
                return _previewMockups ?? (_previewMockups = new List<SurfaceMockup>());
            }

            set
            {
                // Old mockups are detached first so they no longer point at this surface after
                // being replaced.
                if (_previewMockups != null)
                {
                    foreach (var mockup in _previewMockups)
                    {
                        mockup.ParentSurface = null;
                    }
                }

                _previewMockups = value;
                if (_previewMockups != null)
                {
                    foreach (var mockup in _previewMockups)
                    {
                        mockup.ParentSurface = this;
                    }
                }
            }
        }

        [JsonIgnore]
        public int PreviewMockupsCount
        {
            get
            {
                // Reports at least one: with no preview mockups the result is 1, with three it is
                // 3.
                return PreviewMockups.Count > 0 ? PreviewMockups.Count : 1;
            }
        }

        /// <summary>
        /// Gets or sets the print areas.
        /// </summary>
        public Collection<PrintArea> PrintAreas { get; private set; }

        public Watermark Watermark { get; set; }

        #endregion

        protected bool Equals(Surface other)
        {
            // Uses & so every comparison runs; Watermark and ParentProduct are not part of
            // equality. Mockup is read through its getter, so a missing mockup on either side is
            // compared as a freshly created empty one.
            var equals = base.Equals(other)
                         & Width.Equals(other.Width)
                         & Height.Equals(other.Height)
                         & RotateAngle.Equals(other.RotateAngle)
                         & Mockup.Equals(other.Mockup)
                         & PrintAreas.SequenceEqual(other.PrintAreas)
                         & PreviewMockups.SequenceEqual(other.PreviewMockups);

            return equals;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Surface)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ Width.GetHashCode();
                hashCode = (hashCode * 397) ^ Height.GetHashCode();
                // RotateAngle and PrintAreas do not feed the hash, and null entries in
                // PreviewMockups contribute 0 to the aggregate.
                hashCode = (hashCode * 397) ^ Mockup.GetHashCode();
                hashCode = (hashCode * 397) ^ PreviewMockups.Aggregate(0, (h, m) => (h * 397) ^ (m != null ? m.GetHashCode() : 0));
                return hashCode;
            }
        }
    }
}
