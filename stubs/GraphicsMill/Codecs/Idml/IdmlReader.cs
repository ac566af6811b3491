// Stand-in for the imaging library's IDML reader: the reader with its spreads and pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Aurigma.GraphicsMill.AdvancedDrawing;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;

namespace Aurigma.GraphicsMill.Codecs.Idml
{
    /// <summary>
    /// Reads an InDesign Markup Language package. Geometry is in points: <see cref="DpiX"/> is 72, so a "pixel" of
    /// the reader is a point.
    /// </summary>
    public class IdmlReader : IDisposable
    {
        private readonly IdmlPackage _package;

        public IdmlReader(string fileName) : this(fileName, null)
        {
        }

        /// <param name="fontRegistry">Fonts the document's PostScript names are checked against; spans whose font it lacks get no PostScript name.</param>
        public IdmlReader(string fileName, FontRegistry fontRegistry)
            : this(File.OpenRead(fileName), fileName, fontRegistry)
        {
        }

        private IdmlReader(Stream stream, string fileName, FontRegistry fontRegistry)
        {
            try
            {
                _package = new IdmlPackage(stream, fileName);

                var blendingSpace = (string)_package.Preferences?.Element("TransparencyPreference")?.Attribute("BlendingSpace");
                PixelFormat = blendingSpace == "RGB" ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppCmyk;

                Func<string, bool> fontExists = null;
                if (fontRegistry != null)
                    fontExists = fontRegistry.Contains;

                var builder = new SpreadItemBuilder(_package, fontExists);
                var spreads = new List<Spread>();
                foreach (var part in _package.SpreadParts)
                {
                    var element = _package.Load(part)?.Root?.DescendantsAndSelf("Spread").FirstOrDefault();
                    if (element != null)
                        spreads.Add(CreateSpread(element, builder));
                }
                Spreads = spreads.AsReadOnly();
            }
            catch (Exception e)
            {
                if (_package != null)
                    _package.Dispose();
                else
                    stream.Dispose();
                if (e is InvalidDataException || e is XmlException)
                    throw new MediaUnsupportedException("The file is not a readable IDML package: " + e.Message);
                throw;
            }
        }

        public IList<Spread> Spreads { get; }

        public float DpiX => 72f;

        /// <summary>The document's blending space: CMYK unless the document blends in RGB.</summary>
        public PixelFormat PixelFormat { get; }

        /// <summary>IDML packages carry no colour profile.</summary>
        public ColorProfile ColorProfile => null;

        private Spread CreateSpread(XElement element, SpreadItemBuilder builder)
        {
            var preference = _package.Preferences?.Element("DocumentPreference");
            Func<string, float> offset = name => IdmlPackage.ToFloat((string)preference?.Attribute(name), 0f);
            var facing = IdmlPackage.IsTrue((string)preference?.Attribute("FacingPages"));
            var paper = IdmlColors.CreateBrush(_package, "Color/Paper", null);

            var pages = new List<Page>();
            foreach (var pageElement in element.Elements("Page"))
            {
                var bounds = IdmlPackage.ToFloats((string)pageElement.Attribute("GeometricBounds")); // top left bottom right
                if (bounds.Length < 4)
                    continue;
                var corners = new[] { new PointF(bounds[1], bounds[0]), new PointF(bounds[3], bounds[0]), new PointF(bounds[3], bounds[2]), new PointF(bounds[1], bounds[2]) };
                using (var transform = SpreadItemBuilder.ParseMatrix((string)pageElement.Attribute("ItemTransform")))
                    transform.TransformPoints(corners);
                var pageBounds = RectangleF.FromLTRB(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Max(p => p.X), corners.Max(p => p.Y));

                // On a left-hand page of a facing-pages document the outside edge is the left one.
                var leftIsOutside = facing && pageBounds.Right <= 0.01f;
                pages.Add(new Page
                {
                    Bounds = pageBounds,
                    BleedBox = Inflate(pageBounds, offset("DocumentBleedTopOffset"), offset("DocumentBleedBottomOffset"),
                        offset(leftIsOutside ? "DocumentBleedOutsideOrRightOffset" : "DocumentBleedInsideOrLeftOffset"),
                        offset(leftIsOutside ? "DocumentBleedInsideOrLeftOffset" : "DocumentBleedOutsideOrRightOffset")),
                    SlugBox = Inflate(pageBounds, offset("SlugTopOffset"), offset("SlugBottomOffset"),
                        offset(leftIsOutside ? "SlugRightOrOutsideOffset" : "SlugInsideOrLeftOffset"),
                        offset(leftIsOutside ? "SlugInsideOrLeftOffset" : "SlugRightOrOutsideOffset")),
                    Background = paper
                });
            }

            var items = builder.BuildChildren(element, null, null).ToList();
            return new Spread(pages, items);
        }

        private static RectangleF Inflate(RectangleF r, float top, float bottom, float left, float right)
        {
            return RectangleF.FromLTRB(r.Left - left, r.Top - top, r.Right + right, r.Bottom + bottom);
        }

        public void Dispose()
        {
            _package.Dispose();
        }
    }

    public class Spread
    {
        internal Spread(IList<Page> pages, IList<SpreadItem> items)
        {
            Pages = new List<Page>(pages).AsReadOnly();
            Items = new List<SpreadItem>(items).AsReadOnly();
        }

        public IList<Page> Pages { get; }

        /// <summary>Top-level page items, back to front.</summary>
        public IList<SpreadItem> Items { get; }
    }

    /// <summary>A page; its boxes are in spread coordinates (points).</summary>
    public class Page
    {
        public RectangleF Bounds { get; internal set; }
        public RectangleF BleedBox { get; internal set; }
        public RectangleF SlugBox { get; internal set; }

        /// <summary>The paper colour, as a solid brush.</summary>
        public Brush Background { get; internal set; }
    }
}
