// Stand-in for the imaging library's IDML reader: page items of a spread (frames, shapes, groups, placed graphics, text frames and text on paths).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Matrix = System.Drawing.Drawing2D.Matrix;
using MatrixOrder = System.Drawing.Drawing2D.MatrixOrder;
using Path = Aurigma.GraphicsMill.AdvancedDrawing.Path;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;

namespace Aurigma.GraphicsMill.Codecs.Idml
{
    public enum WrapMode
    {
        None,
        BoundingBox,
        JumpObject,
        Contour,
        NextColumn
    }

    /// <summary>The document layer an item lies on (designmap.xml &lt;Layer&gt;).</summary>
    public class ItemLayer
    {
        internal ItemLayer(string name, bool isVisible)
        {
            Name = name;
            IsVisible = isVisible;
        }

        public string Name { get; }
        public bool IsVisible { get; }
    }

    /// <summary>
    /// A page item. <see cref="Path"/> is in the item's own coordinates and <see cref="Transform"/> maps them to the spread
    /// (the item's ItemTransform concatenated with its parents'); units are points. Groups have no path.
    /// </summary>
    public class SpreadItem
    {
        private readonly List<SpreadItem> _items = new List<SpreadItem>();

        internal SpreadItem()
        {
            Items = _items.AsReadOnly();
        }

        public string Name { get; internal set; }
        public SpreadItem Parent { get; internal set; }
        public IList<SpreadItem> Items { get; }
        public ItemLayer Layer { get; internal set; }
        public Path Path { get; internal set; }
        public Matrix Transform { get; internal set; }
        public Brush Brush { get; internal set; }
        public Pen Pen { get; internal set; }

        /// <summary>Opacity in percent (0-100).</summary>
        public float Opacity { get; internal set; } = 100f;

        public WrapMode WrapMode { get; internal set; }

        internal void AddItem(SpreadItem item)
        {
            item.Parent = this;
            _items.Add(item);
        }

        /// <summary>
        /// The item's content as a graphics container to draw. Rendering InDesign content is not done by this stand-in:
        /// the container is empty and prefers no pixel format or colour profile.
        /// </summary>
        public ItemContent GetItemContent()
        {
            return new ItemContent();
        }
    }

    /// <summary>Drawable content of an item; an empty container in this stand-in.</summary>
    public class ItemContent : GraphicsContainer
    {
        internal ItemContent()
        {
        }

        /// <summary>Draws nothing: rendering InDesign content is left to the real library.</summary>
        internal override void Draw(System.Drawing.Graphics graphics, Bitmap target)
        {
        }

        public PixelFormat GetPreferredPixelFormat()
        {
            return PixelFormat.FormatUnknown;
        }

        public ColorProfile GetPreferredColorProfile(ColorSpace colorSpace)
        {
            return null;
        }
    }

    /// <summary>A placed picture (Image, PDF, EPS...) inside a frame. <see cref="Bounds"/> is in the picture's own coordinates.</summary>
    public class GraphicItem : SpreadItem
    {
        private readonly string _linkUri;
        private readonly byte[] _embeddedData;
        private readonly string _documentDirectory;

        internal GraphicItem(string linkUri, byte[] embeddedData, string documentDirectory)
        {
            _linkUri = linkUri;
            _embeddedData = embeddedData;
            _documentDirectory = documentDirectory;
        }

        public RectangleF Bounds { get; internal set; }

        /// <summary>The linked file's path as the document stores it (without the file: scheme).</summary>
        public string GetFileName()
        {
            if (string.IsNullOrEmpty(_linkUri))
                return null;
            var path = _linkUri;
            if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(5);
                while (path.StartsWith("//"))
                    path = path.Substring(1);
                if (path.Length > 2 && path[0] == '/' && path[2] == ':')
                    path = path.Substring(1); // /C:/... -> C:/...
            }
            return Uri.UnescapeDataString(path);
        }

        /// <summary>
        /// The picture's data: embedded data, else the linked file, looked up at its stored path, then beside the
        /// document and in its Links folder. Null when it cannot be found.
        /// </summary>
        public Stream GetSource()
        {
            if (_embeddedData != null)
                return new MemoryStream(_embeddedData, false);

            var fileName = GetFileName();
            if (fileName == null)
                return null;

            var candidates = new List<string> { fileName };
            var name = fileName.Split('/', '\\').Last();
            if (_documentDirectory != null)
            {
                if (!System.IO.Path.IsPathRooted(fileName) && !fileName.Contains(":"))
                    candidates.Add(System.IO.Path.Combine(_documentDirectory, fileName));
                candidates.Add(System.IO.Path.Combine(_documentDirectory, name));
                candidates.Add(System.IO.Path.Combine(_documentDirectory, "Links", name));
            }

            foreach (var candidate in candidates)
            {
                try
                {
                    if (File.Exists(candidate))
                        return File.OpenRead(candidate);
                }
                catch (ArgumentException)
                {
                }
                catch (NotSupportedException)
                {
                }
            }
            return null;
        }
    }

    /// <summary>An item holding text of a story.</summary>
    public class TextItem : SpreadItem
    {
        public TextStory Story { get; internal set; }
    }

    /// <summary>A text frame.</summary>
    public class StraightTextItem : TextItem
    {
        public int ColumnCount { get; internal set; } = 1;
        public float ColumnGutter { get; internal set; } = 12f;
        public float ColumnFixedWidth { get; internal set; }
        public bool UseFixedColumnWidth { get; internal set; }

        /// <summary>Inset spacing: top, left, bottom, right.</summary>
        public float[] InsetSpacing { get; internal set; } = new float[4];

        public bool IsVertical { get; internal set; }
        public VerticalJustification VerticalJustification { get; internal set; }
    }

    /// <summary>Text on a path; <see cref="Start"/> and <see cref="End"/> are distances along <see cref="SpreadItem.Path"/>.</summary>
    public class PathTextItem : TextItem
    {
        public float Start { get; internal set; }
        public float End { get; internal set; }
    }

    /// <summary>Builds the items of a spread from its XML.</summary>
    internal sealed class SpreadItemBuilder
    {
        private static readonly HashSet<string> SplineItems = new HashSet<string> { "Rectangle", "Oval", "Polygon", "GraphicLine", "TextFrame" };
        private static readonly HashSet<string> Graphics = new HashSet<string> { "Image", "PDF", "EPS", "ImportedPage", "WMF", "PICT" };

        private readonly IdmlPackage _package;
        private readonly Func<string, bool> _fontExists;
        private readonly string _documentDirectory;

        public SpreadItemBuilder(IdmlPackage package, Func<string, bool> fontExists)
        {
            _package = package;
            _fontExists = fontExists;
            _documentDirectory = package.FileName != null ? System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(package.FileName)) : null;
        }

        /// <summary>The page items among the children of <paramref name="element"/>, in their order (back to front).</summary>
        public IEnumerable<SpreadItem> BuildChildren(XElement element, Matrix parentTransform, ItemLayer parentLayer)
        {
            foreach (var child in element.Elements())
            {
                if (IdmlPackage.IsFalse((string)child.Attribute("Visible")))
                    continue;
                var name = child.Name.LocalName;
                if (name == "Group" || SplineItems.Contains(name) || Graphics.Contains(name))
                {
                    foreach (var item in Build(child, parentTransform, parentLayer))
                        yield return item;
                }
            }
        }

        private IEnumerable<SpreadItem> Build(XElement element, Matrix parentTransform, ItemLayer parentLayer)
        {
            var kind = element.Name.LocalName;
            var transform = Concat(ParseMatrix((string)element.Attribute("ItemTransform")), parentTransform);
            var chain = _package.StyleChain(element, "AppliedObjectStyle").ToList();
            var layer = GetLayer((string)element.Attribute("ItemLayer")) ?? parentLayer ?? new ItemLayer(null, true);

            SpreadItem item;
            if (Graphics.Contains(kind))
            {
                var bounds = element.Element("Properties")?.Element("GraphicBounds");
                float left = Attr(bounds, "Left"), top = Attr(bounds, "Top"), right = Attr(bounds, "Right"), bottom = Attr(bounds, "Bottom");
                var link = element.Element("Link");
                var graphic = new GraphicItem((string)link?.Attribute("LinkResourceURI"), GetEmbeddedData(element), _documentDirectory)
                {
                    Bounds = RectangleF.FromLTRB(left, top, right, bottom)
                };
                var path = new Path();
                path.DrawRectangle(graphic.Bounds);
                graphic.Path = path;
                item = graphic;
            }
            else if (kind == "TextFrame")
            {
                var preference = element.Element("TextFramePreference");
                var isFirstFrame = (string)element.Attribute("PreviousTextFrame") == null || (string)element.Attribute("PreviousTextFrame") == "n";
                var story = isFirstFrame
                    ? TextStoryBuilder.Build(_package, _package.GetStory((string)element.Attribute("ParentStory")), _fontExists)
                    : TextStory.Empty;
                var inset = IdmlPackage.ToFloats(IdmlPackage.Property(preference, "InsetSpacing") ?? _package.StyledProperty(chain.Skip(1), "InsetSpacing"));
                item = new StraightTextItem
                {
                    Story = story,
                    ColumnCount = Math.Max(1, (int)IdmlPackage.ToFloat(IdmlPackage.Property(preference, "TextColumnCount"), 1f)),
                    ColumnGutter = IdmlPackage.ToFloat(IdmlPackage.Property(preference, "TextColumnGutter"), 12f),
                    ColumnFixedWidth = IdmlPackage.ToFloat(IdmlPackage.Property(preference, "TextColumnFixedWidth"), 144f),
                    UseFixedColumnWidth = IdmlPackage.IsTrue(IdmlPackage.Property(preference, "UseFixedColumnWidth")),
                    InsetSpacing = inset.Length >= 4 ? inset.Take(4).ToArray() : Enumerable.Repeat(inset.Length > 0 ? inset[0] : 0f, 4).ToArray(),
                    IsVertical = story.IsVertical,
                    VerticalJustification = ParseVerticalJustification(IdmlPackage.Property(preference, "VerticalJustification"))
                };
            }
            else
            {
                item = new SpreadItem();
            }

            item.Name = (string)element.Attribute("Name") ?? "$ID/";
            item.Layer = layer;
            item.Transform = transform;
            item.Opacity = IdmlPackage.ToFloat(element.Element("TransparencySetting")?.Element("BlendingSetting")?.Attribute("Opacity")?.Value, 100f);
            item.WrapMode = ParseWrapMode(IdmlPackage.Property(element.Element("TextWrapPreference"), "TextWrapMode"));

            if (kind != "Group" && !(item is GraphicItem))
            {
                item.Path = ParsePath(element);
                item.Brush = IdmlColors.CreateBrush(_package, _package.StyledProperty(chain, "FillColor"), _package.StyledProperty(chain, "FillTint"), element);
                var strokeWeight = IdmlPackage.ToFloat(_package.StyledProperty(chain, "StrokeWeight"), 1f);
                item.Pen = strokeWeight > 0
                    ? IdmlColors.CreatePen(_package, _package.StyledProperty(chain, "StrokeColor"), _package.StyledProperty(chain, "StrokeTint"), strokeWeight, _package.StyledProperty(chain, "EndJoin"))
                    : null;
            }

            foreach (var child in BuildChildren(element, transform, layer))
                item.AddItem(child);

            yield return item;

            // Text on the item's path comes as an item of its own, drawn above the path's owner.
            foreach (var textPath in element.Elements("TextPath"))
            {
                var isFirst = (string)textPath.Attribute("PreviousTextFrame") == null || (string)textPath.Attribute("PreviousTextFrame") == "n";
                var pathText = new PathTextItem
                {
                    Name = item.Name,
                    Layer = layer,
                    Transform = transform.Clone(),
                    Path = ParsePath(element),
                    Opacity = item.Opacity,
                    WrapMode = item.WrapMode,
                    Start = IdmlPackage.ToFloat((string)textPath.Attribute("StartBracket"), 0f),
                    Story = isFirst
                        ? TextStoryBuilder.Build(_package, _package.GetStory((string)textPath.Attribute("ParentStory")), _fontExists)
                        : TextStory.Empty
                };
                pathText.End = IdmlPackage.ToFloat((string)textPath.Attribute("EndBracket"), pathText.Path.GetLength());
                yield return pathText;
            }
        }

        private ItemLayer GetLayer(string self) => self != null && _package.Layers.TryGetValue(self, out var layer) ? layer : null;

        private static float Attr(XElement element, string name) => IdmlPackage.ToFloat((string)element?.Attribute(name), 0f);

        private static byte[] GetEmbeddedData(XElement graphic)
        {
            var contents = graphic.Element("Properties")?.Element("Contents")?.Value;
            if (string.IsNullOrWhiteSpace(contents))
                return null;
            try
            {
                return System.Convert.FromBase64String(contents.Trim());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>The item's path from its PathGeometry: one figure per GeometryPathType, Bézier segments between anchors.</summary>
        private static Path ParsePath(XElement element)
        {
            var path = new Path();
            var geometry = element.Element("Properties")?.Element("PathGeometry");
            if (geometry == null)
                return path;

            foreach (var figure in geometry.Elements("GeometryPathType"))
            {
                var points = figure.Element("PathPointArray")?.Elements("PathPointType")
                    .Select(p => new
                    {
                        Anchor = ParsePoint((string)p.Attribute("Anchor")),
                        Left = ParsePoint((string)p.Attribute("LeftDirection") ?? (string)p.Attribute("Anchor")),
                        Right = ParsePoint((string)p.Attribute("RightDirection") ?? (string)p.Attribute("Anchor"))
                    })
                    .ToList();
                if (points == null || points.Count == 0)
                    continue;

                path.MoveTo(points[0].Anchor.X, points[0].Anchor.Y);
                for (var i = 1; i < points.Count; i++)
                    AddSegment(path, points[i - 1].Anchor, points[i - 1].Right, points[i].Left, points[i].Anchor);

                if (!IdmlPackage.IsTrue((string)figure.Attribute("PathOpen")))
                {
                    var last = points[points.Count - 1];
                    if (last.Right != last.Anchor || points[0].Left != points[0].Anchor)
                        path.CurveTo(last.Right.X, last.Right.Y, points[0].Left.X, points[0].Left.Y, points[0].Anchor.X, points[0].Anchor.Y);
                    path.Close();
                }
            }
            return path;
        }

        /// <summary>A segment between two anchors: straight when both direction handles sit on their anchors, else a Bézier curve.</summary>
        private static void AddSegment(Path path, PointF start, PointF startHandle, PointF endHandle, PointF end)
        {
            if (startHandle == start && endHandle == end)
                path.LineTo(end.X, end.Y);
            else
                path.CurveTo(startHandle.X, startHandle.Y, endHandle.X, endHandle.Y, end.X, end.Y);
        }

        private static PointF ParsePoint(string value)
        {
            var numbers = IdmlPackage.ToFloats(value);
            return numbers.Length >= 2 ? new PointF(numbers[0], numbers[1]) : PointF.Empty;
        }

        internal static Matrix ParseMatrix(string value)
        {
            var m = IdmlPackage.ToFloats(value);
            return m.Length == 6 ? new Matrix(m[0], m[1], m[2], m[3], m[4], m[5]) : new Matrix();
        }

        private static Matrix Concat(Matrix own, Matrix parent)
        {
            if (parent != null)
                own.Multiply(parent, MatrixOrder.Append);
            return own;
        }

        private static VerticalJustification ParseVerticalJustification(string value)
        {
            switch (value)
            {
                case "CenterAlign":
                    return VerticalJustification.Center;
                case "BottomAlign":
                    return VerticalJustification.Bottom;
                case "JustifyAlign":
                    return VerticalJustification.Justify;
                default:
                    return VerticalJustification.Top;
            }
        }

        private static WrapMode ParseWrapMode(string value)
        {
            switch (value)
            {
                case "BoundingBoxTextWrap":
                    return WrapMode.BoundingBox;
                case "JumpObjectTextWrap":
                    return WrapMode.JumpObject;
                case "Contour":
                    return WrapMode.Contour;
                case "NextColumnTextWrap":
                    return WrapMode.NextColumn;
                default:
                    return WrapMode.None;
            }
        }
    }
}
