using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI.WebControls;
using MathUtils = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils;
using PointF = System.Drawing.PointF;
using Unit = System.Web.UI.WebControls.Unit;
using Path = System.IO.Path;

namespace CustomersCanvas.Core.Convert
{
    /// <summary>
    /// Defines the surface template params.
    /// </summary>
    public class SurfaceTemplate : BaseTemplate
    {
        /// <summary>
        /// Surface pen params class.
        /// </summary>
        public class Pen
        {
            /// <summary>
            /// Pen width.
            /// </summary>
            public float Width = 1f;

            /// <summary>
            /// The dash's step, pt.
            /// </summary>
            public float DashStep = 5f;

            /// <summary>
            /// Defines the line color.
            /// </summary>
            public RgbColor Color = RgbColor.Black;

            /// <summary>
            /// Defines the line color in gaps.
            /// </summary>
            public RgbColor AltColor = RgbColor.Transparent;

            /// <summary>
            /// The result is always 16 bytes: two 4-byte floats, then both colors as Int32. The
            /// defaults are width 1 and dash step 5.
            /// </summary>
            internal byte[] GetBytes()
            {
                var bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes(Width));
                bytes.AddRange(BitConverter.GetBytes(DashStep));
                bytes.AddRange(BitConverter.GetBytes(Color.ToInt32()));
                bytes.AddRange(BitConverter.GetBytes(AltColor.ToInt32()));

                return bytes.ToArray();
            }

            protected bool Equals(Pen other)
            {
                // Width and dash step use a 0.0001 tolerance, so 1.00005 equals 1.
                var l1 = MathUtils.EqualsOfFloatNumbers(Width, other.Width, 0.0001);
                var l2 = MathUtils.EqualsOfFloatNumbers(DashStep, other.DashStep, 0.0001);
                var l3 = Utils.EqualsOfColor(Color, other.Color);
                var l4 = Utils.EqualsOfColor(AltColor, other.AltColor);

                return l1 && l2 && l3 && l4;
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

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((Pen) obj);
            }
        }

        /// <summary>
        /// Surface folding line params class.
        /// </summary>
        public class FoldingLine
        {
            /// <summary>
            /// Line's orientation.
            /// </summary>
            public bool IsVertical = true;

            /// <summary>
            /// Line's margin from the left or top edge (in universal units). Percentage of surface width/height, or pt.
            /// </summary>
            public Unit Margin = Unit.Percentage(50);

            /// <summary>
            /// Line's bleed from the edges of surface along its length.
            /// </summary>
            public float Bleed;

            /// <summary>
            /// Line's pen params.
            /// </summary>
            public Pen Pen = new Pen();

            /// <summary>
            /// Creates a new folding line item.
            /// </summary>
            /// <param name="size">Surface size.</param>
            /// <returns>Returns a new <see cref="DashedLineItem"/> instance.</returns>
            public Item CreateItem(SizeF size)
            {
                // Zero or negative dimensions are rejected before the margin is computed.
                if (size.Width <= 0f || size.Height <= 0f)
                {
                    throw new ArgumentException(@"Invalid surface size", @"size");
                }

                // The margin is measured along the width for a vertical line and along the height
                // for a horizontal one.
                var margin = (float) CalcMargin(size);
                PointF point0, point1;
                if (IsVertical)
                {
                    // Bleed trims both ends. On a 200x100 surface with a 50% margin and bleed 5,
                    // the line runs at x=100 from y=5 to y=95.
                    point0 = new PointF(margin, Bleed);
                    point1 = new PointF(margin, size.Height - Bleed);
                }
                else
                {
                    point0 = new PointF(Bleed, margin);
                    point1 = new PointF(size.Width - Bleed, margin);
                }

                return CreateDashedLineItem(point0, point1);
            }

            /// <summary>
            /// A percentage is taken of the width (vertical) or height (horizontal). Any other unit
            /// type returns Margin.Value unchanged. For example, 25% of width 400 gives 100, and
            /// Unit.Point(30) gives 30.
            /// </summary>
            public double CalcMargin(SizeF size)
            {
                var templateSize = IsVertical ? size.Width : size.Height;
                return Margin.Type != UnitType.Percentage
                    ? Margin.Value
                    : templateSize * (Margin.Value / 100);
            }

            internal DashedLineItem CreateDashedLineItem(PointF point0, PointF point1)
            {
                // Dashes and gaps both get the DashStep length. The gaps are drawn in AltColor.
                return new DashedLineItem
                {
                    SourcePoint0 = point0,
                    SourcePoint1 = point1,
                    FixedWidth = true,
                    Width = Pen.Width,
                    Color = Pen.Color,
                    AltColor = Pen.AltColor,
                    DashWidth = Pen.DashStep,
                    AltDashWidth = Pen.DashStep
                };
            }

            /// <summary>
            /// The result is 1 byte for IsVertical, 8 for the double Margin.Value, 4 for the unit
            /// type, 4 for Bleed, and 16 for the pen, 33 in all. Spine appends after this layout.
            /// </summary>
            internal virtual byte[] GetBytes()
            {
                var bytes = new List<byte>();
                bytes.AddRange(BitConverter.GetBytes(IsVertical));
                bytes.AddRange(BitConverter.GetBytes(Margin.Value));
                bytes.AddRange(BitConverter.GetBytes((int) Margin.Type));
                bytes.AddRange(BitConverter.GetBytes(Bleed));
                bytes.AddRange(Pen.GetBytes());

                return bytes.ToArray();
            }

            protected bool Equals(FoldingLine other)
            {
                var l1 = IsVertical.Equals(other.IsVertical);
                // Margin must match exactly in both value and unit type, while Bleed uses a 0.0001
                // tolerance.
                var l2 = Margin.Equals(other.Margin);
                var l3 = MathUtils.EqualsOfFloatNumbers(Bleed, other.Bleed, 0.0001);
                var l4 = Pen.Equals(other.Pen);

                return l1 && l2 && l3 && l4;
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

                // The exact type check keeps a Spine from ever equalling a FoldingLine with the
                // same line fields.
                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((FoldingLine) obj);
            }
        }

        /// <summary>
        /// Surface spine params class.
        /// </summary>
        public class Spine : FoldingLine
        {
            /// <summary>
            /// Spine's width, pt. If the width is 0, CreateItems() method return a line.
            /// </summary>
            public float Width = 10;

            /// <summary>
            /// Spine's fill color.
            /// </summary>
            public RgbColor FillColor = RgbColor.DarkGray;

            /// <summary>
            /// Creates a new spine.
            /// </summary>
            /// <param name="size">Surface size.</param>
            /// <returns>Returns array with one <see cref="DashedLineItem"/> instance if spine width = 0 or 
            /// array with one <see cref="RectangleItem"/> and 4 <see cref="DashedLineItem"/> instances.</returns>
            public Item[] CreateItems(SizeF size)
            {
                // A zero-width spine becomes a single dashed line at the margin. The size check
                // then happens inside CreateItem.
                if (MathUtils.EqualsOfFloatNumbers(this.Width, 0, 0.0001))
                {
                    return new[] {CreateItem(size)};
                }

                if (size.Width <= 0f || size.Height <= 0f)
                {
                    throw new ArgumentException(@"Invalid surface size", @"size");
                }

                // The margin follows the same rule as CalcMargin and is then centred on the spine.
                // For example, width 300 at 50% with spine Width 10 gives x=145, so the band spans
                // 145 to 155.
                var percent = Margin.Type == UnitType.Percentage;
                PointF point0, point1, point2, point3;
                RectangleF rectF;
                if (IsVertical)
                {
                    var x = (float)(percent ? size.Width * (Margin.Value / 100) : Margin.Value) - Width / 2;
                    point0 = new PointF(x, Bleed);
                    point1 = new PointF(x + Width, Bleed);
                    point2 = new PointF(x + Width, size.Height - Bleed);
                    point3 = new PointF(x, size.Height - Bleed);
                }
                else
                {
                    var y = (float)(percent ? size.Height * (Margin.Value / 100) : Margin.Value) - Width / 2;
                    point0 = new PointF(Bleed, y);
                    point1 = new PointF(size.Width - Bleed, y);
                    point2 = new PointF(size.Width - Bleed, y + Width);
                    point3 = new PointF(Bleed, y + Width);
                }
                // point0 and point2 are opposite corners, so they bound the whole band.
                rectF = RectangleF.FromLTRB(point0.X, point0.Y, point2.X, point2.Y);

                // The fill rectangle comes first and has no border. The four dashed edges follow
                // in the order point0 to point1 to point2 to point3 and back to point0.
                return new Item[]
                {
                    new RectangleItem {SourceRectangle = rectF, FillColor = FillColor, BorderWidth = 0},
                    CreateDashedLineItem(point0, point1),
                    CreateDashedLineItem(point1, point2),
                    CreateDashedLineItem(point2, point3),
                    CreateDashedLineItem(point3, point0)
                };
            }

            /// <summary>
            /// The layout is the 33 folding-line bytes, then Width and FillColor at 4 bytes each,
            /// 41 in all.
            /// </summary>
            internal override byte[] GetBytes()
            {
                var bytes = new List<byte>(base.GetBytes());
                bytes.AddRange(BitConverter.GetBytes(Width));
                bytes.AddRange(BitConverter.GetBytes(FillColor.ToInt32()));

                return bytes.ToArray();
            }

            protected bool Equals(Spine other)
            {
                var l1 = base.Equals(other);
                // Width is compared exactly, unlike Bleed and the pen values.
                var l2 = Width.Equals(other.Width);
                var l3 = Utils.EqualsOfColor(FillColor, other.FillColor);

                return l1 && l2 && l3;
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

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((Spine) obj);
            }
        }

        /// <summary>
        /// Background folding mode params class.
        /// </summary>
        public class BgFoldingModeParams
        {
            /// <summary>
            /// Gets or sets a value indicating whether folding in the background mode is enabled.
            /// </summary>
            public bool Enabled = false;

            /// <summary>
            /// Flip params applied before folding.
            /// </summary>
            public FlipParams Flip = new FlipParams();

            /// <summary>
            /// When disabled, the result is the single Enabled byte, and the flip settings are
            /// ignored. Order is written only when flip is enabled, so changing it while flip is
            /// off leaves the fingerprint unchanged. Enabled with flip Odd gives 1+1+4 = 6 bytes.
            /// </summary>
            internal byte[] GetBytes()
            {
                IEnumerable<byte> bytes = BitConverter.GetBytes(Enabled);
                if (Enabled)
                {
                    bytes = bytes.Concat(BitConverter.GetBytes(Flip.Enabled));
                    if (Flip.Enabled)
                    {
                        bytes = bytes.Concat(BitConverter.GetBytes((int) Flip.Order));
                    }
                }

                return bytes.ToArray();
            }

            /// <summary>
            /// Flip params class.
            /// </summary>
            public class FlipParams
            {
                /// <summary>
                /// Gets or sets a value indicating whether flip before folding is enabled.
                /// </summary>
                public bool Enabled = false;

                /// <summary>
                /// Gets or sets order flipping for a stack of pages: even or odd. Only available when flip before folding is enabled.
                /// </summary>
                [JsonConverter(typeof(StringEnumConverter))]
                public FlipOrder Order;
            }

            /// <summary>
            /// Specifies the page flipping order.
            /// </summary>
            public enum FlipOrder
            {
                /// <summary>
                /// Page numbers start at 1 and flipping pages with even numbers
                /// </summary>
                Even = 0,

                /// <summary>
                /// Page numbers start at 1 and flipping pages with odd numbers
                /// </summary>
                Odd = 1
            }
        }

        /// <summary>
        /// Gets or sets the design filename.
        /// </summary>
        public string DesignFilename;

        /// <summary>
        /// Gets or sets the up mockup filename.
        /// </summary>
        public string MockupFileNameUp;

        /// <summary>
        /// Gets or sets the down mockup filename.
        /// </summary>
        public string MockupFileNameDown;

        /// <summary>
        /// Gets or sets the preview mockups filenames.
        /// </summary>
        public List<string> PreviewMockupsFileNamesUp = new List<string>();

        /// <summary>
        /// Gets or sets the preview mockups filenames.
        /// </summary>
        public List<string> PreviewMockupsFileNamesDown = new List<string>();
        
        /// <summary>
        /// Gets or sets the preview mockups' names.
        /// </summary>
        public List<string> PreviewMockupsNames = new List<string>();

        /// <summary>
        /// Gets or sets the print area name.
        /// </summary>
        public string PrintAreaName;
        /// <summary>
        /// Gets or sets the mockup name.
        /// </summary>
        public string MockupName;

        /// <summary>
        /// Gets or sets the template location.
        /// </summary>
        public PointF? Location;

        /// <summary>
        /// Gets or sets the template area.
        /// </summary>
        /// <value>
        /// Null or empty rectangle means whole image.
        /// </value>
        public RectangleF? Area;

        /// <summary>
        /// Gets or sets the template size.
        /// </summary>
        public SizeF? Size;

        /// <summary>
        /// Gets or sets the print area containers.
        /// </summary>
        public List<PrintAreaContainer> Containers = new List<PrintAreaContainer>();

        /// <summary>
        /// The config file is looked up beside the design file, with the same name and a .json
        /// extension.
        /// </summary>
        protected override string FilenameForConfig => this.DesignFilename;

        /// <summary>
        /// Gets a byte array that contains image bytes and parameters values.
        /// </summary>
        public override byte[] GetBytes(ITemplateConfigShortcutsService templateConfigShortcutsService)
        {
            // Component names always lead the fingerprint, whatever the other branches add.
            var bytes = new List<byte>();
            bytes = AddBytesForComponentNames(bytes);

            var size = Size ?? SizeF.Empty;

            // A positive Size replaces the design, config, shortcut, mockup and location bytes.
            // Changing those files then leaves the fingerprint unchanged.
            if ((size.Width > 0) && (size.Height > 0))
            {
                bytes.AddRange(BitConverter.GetBytes(size.Width));
                bytes.AddRange(BitConverter.GetBytes(size.Height));
            }
            else
            {
                bytes.AddRange(ComputeFileId(DesignFilename));
                bytes.AddRange(ComputeFileId(ConfigFileName));
                // The shortcuts service is read only in this branch, so it must be non-null
                // whenever Size is not positive.
                bytes.AddRange(templateConfigShortcutsService.GetBytes());
                // Down is always written before up. The type label keeps the same file used as up
                // and as down from yielding identical bytes.
                bytes.AddRange(this.ComputeMockupFileId(@"down", MockupFileNameDown));
                bytes.AddRange(this.ComputeMockupFileId(@"up", MockupFileNameUp));
                bytes.AddRange(this.ComputePreviewMockupsFilesId(@"down", this.PreviewMockupsFileNamesDown));
                bytes.AddRange(this.ComputePreviewMockupsFilesId(@"up", this.PreviewMockupsFileNamesUp));

                var location = Location ?? PointF.Empty;

                // Location counts only when a coordinate is positive. (0,0) and all-negative
                // points add nothing.
                if ((location.X > 0) || (location.Y > 0))
                {
                    bytes.AddRange(BitConverter.GetBytes(location.X));
                    bytes.AddRange(BitConverter.GetBytes(location.Y));
                }
            }

            var area = Area ?? RectangleF.Empty;

            // Only an area with positive width and height is written. An empty area means the
            // whole image and adds nothing.
            if ((area.Width > 0) && (area.Height > 0))
            {
                bytes.AddRange(BitConverter.GetBytes(area.X));
                bytes.AddRange(BitConverter.GetBytes(area.Y));
                bytes.AddRange(BitConverter.GetBytes(area.Width));
                bytes.AddRange(BitConverter.GetBytes(area.Height));
            }

            bytes.AddRange(base.GetBytes(templateConfigShortcutsService));

            // Containers come last, in list order.
            if ((this.Containers != null) && this.Containers.Any())
            {
                foreach (var container in this.Containers)
                {
                    bytes.AddRange(container.GetBytes());
                }
            }

            return bytes.ToArray();
        }

        private IEnumerable<byte> ComputeMockupFileId(string mockupType, string mockupFileName)
        {
            var mockupFileBytes = ComputeFileId(mockupFileName);
            // When the file id is empty, the type label is dropped too, so an absent mockup adds
            // no bytes.
            if (!mockupFileBytes.Any())
            {
                return Enumerable.Empty<byte>();
            }

            var mockupTypeBytes = Encoding.UTF8.GetBytes(mockupType);
            return mockupTypeBytes.Concat(mockupFileBytes);
        }

        private IEnumerable<byte> ComputePreviewMockupsFilesId(string mockupType, List<string> previewMockupsFileNames)
        {
            var allPreviewMockupsBytes = new List<byte>();
            // A null or empty list adds nothing. The ids are concatenated and share a single type
            // label in front.
            if (previewMockupsFileNames != null && previewMockupsFileNames.Any())
            {
                foreach(var fileName in previewMockupsFileNames)
                {
                    allPreviewMockupsBytes.AddRange(ComputeFileId(fileName));
                }
            }
            if (!allPreviewMockupsBytes.Any())
            {
                return Enumerable.Empty<byte>();
            }

            var mockupTypeBytes = Encoding.UTF8.GetBytes(mockupType);
            return mockupTypeBytes.Concat(allPreviewMockupsBytes);
        }

        private List<byte> AddBytesForComponentNames(List<byte> bytes)
        {
            // The order is Name, PrintAreaName, MockupName. Blank names are skipped and no
            // separators are added.
            var componentNames = new[] {Name, PrintAreaName, MockupName};
            foreach (var componentName in componentNames.Where(n => !string.IsNullOrWhiteSpace(n)))
            {
                bytes.AddRange(Encoding.UTF8.GetBytes(componentName));
            }

            return bytes;
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public override void Validate()
        {
            // Empty paths are skipped. The first missing file throws, checked in the order design,
            // up mockup, down mockup, up previews, down previews.
            if (!string.IsNullOrEmpty(DesignFilename) && !File.Exists(DesignFilename))
            {
                throw new TemplateFileNotFound(Path.GetFileNameWithoutExtension(DesignFilename), @"design");
            }

            if (!string.IsNullOrEmpty(MockupFileNameUp) && !File.Exists(MockupFileNameUp))
            {
                throw new TemplateFileNotFound(Path.GetFileNameWithoutExtension(MockupFileNameUp), @"mockup");
            }

            if (!string.IsNullOrEmpty(MockupFileNameDown) && !File.Exists(MockupFileNameDown))
            {
                throw new TemplateFileNotFound(Path.GetFileNameWithoutExtension(MockupFileNameDown), @"mockup");
            }

            if (this.PreviewMockupsFileNamesUp != null)
            {
                foreach (var pmFileNameUp in this.PreviewMockupsFileNamesUp)
                {
                    if (!string.IsNullOrEmpty(pmFileNameUp) && !File.Exists(pmFileNameUp))
                    {
                        throw new TemplateFileNotFound(Path.GetFileNameWithoutExtension(pmFileNameUp), @"preview mockup");
                    }
                }
            }

            if (this.PreviewMockupsFileNamesDown != null)
            {
                foreach (var pmFileNameDown in this.PreviewMockupsFileNamesDown)
                {
                    if (!string.IsNullOrEmpty(pmFileNameDown) && !File.Exists(pmFileNameDown))
                    {
                        throw new TemplateFileNotFound(Path.GetFileNameWithoutExtension(pmFileNameDown), @"preview mockup");
                    }
                }
            }
        }

        /// <summary>
        /// The preview lists must be non-null or SequenceEqual throws. Location, Area and Size
        /// match only when both are null or both hold exactly equal values. Containers are not
        /// compared.
        /// </summary>
        protected bool Equals(SurfaceTemplate other)
        {
            var areDesignFilenamesEqual = DesignFilename == other.DesignFilename;
            var areMockupsDownFilenamesEqual = MockupFileNameUp == other.MockupFileNameUp;
            var areMockupsUpFilenamesEqual = MockupFileNameDown == other.MockupFileNameDown;
            var arePreviewMockupsFileNamesUpEqual = this.PreviewMockupsFileNamesUp.SequenceEqual(other.PreviewMockupsFileNamesUp);
            var arePreviewMockupsFileNamesDownEqual = this.PreviewMockupsFileNamesDown.SequenceEqual(other.PreviewMockupsFileNamesDown);
            var arePreviewMockupsNamesEqual = this.PreviewMockupsNames.SequenceEqual(other.PreviewMockupsNames);
            var areLocationsEqual = Location.Equals(other.Location);
            var areAreasEqual = Area.Equals(other.Area);
            var areSizesEqual = Size.Equals(other.Size);

            return base.Equals(other) && areDesignFilenamesEqual && areMockupsUpFilenamesEqual && areMockupsDownFilenamesEqual && arePreviewMockupsFileNamesUpEqual && arePreviewMockupsFileNamesDownEqual
                   && areLocationsEqual && areAreasEqual && areSizesEqual && arePreviewMockupsNamesEqual;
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

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SurfaceTemplate)obj);
        }

        /// <summary>
        /// Represents an exception that is raised if the template file is not found.
        /// </summary>
        public class TemplateFileNotFound : Exception
        {
            /// <summary>
            /// Gets the name of the template.
            /// </summary>
            public string TemplateName { get; }

            /// <summary>
            /// Gets the description of the template.
            /// </summary>
            public string TemplateDescription { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="TemplateFileNotFound" /> class.
            /// </summary>
            /// <param name="templateName">Name of the template.</param>
            /// <param name="templateDescription">The description of the template.</param>
            public TemplateFileNotFound(string templateName, string templateDescription)
                : base($@"The specified {templateDescription} file cannot be found: {templateName}")
            {
                TemplateName = templateName;
                TemplateDescription = templateDescription;
            }
        }

        /// <summary>
        /// Represents an exception that is raised if a media format is not supprted.
        /// </summary>
        public class TemplateMediaUnsupportedException : Exception
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TemplateMediaUnsupportedException"/> class.
            /// </summary>
            /// <param name="message">The error message that explains the reason for the exception.</param>
            public TemplateMediaUnsupportedException(string message) : base(message)
            {
            }
        }
    }
}
