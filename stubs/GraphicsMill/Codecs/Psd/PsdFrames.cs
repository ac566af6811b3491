// Stand-in for the imaging library's PSD reader: layers as frames (raster, text, shape, smart object, group) and spot channels.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Gdi = System.Drawing;
using Path = Aurigma.GraphicsMill.AdvancedDrawing.Path;
using GdiMatrix = System.Drawing.Drawing2D.Matrix;
using PointF = System.Drawing.PointF;
using RectangleF = System.Drawing.RectangleF;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;

namespace Aurigma.GraphicsMill.Codecs.Psd
{
    public enum FrameType
    {
        RasterLayers,
        Text,
        Vector,
        SmartObject,
        Group
    }

    public enum PsdJustification
    {
        Left,
        Right,
        Center,
        JustifyLastLeft,
        JustifyLastRight,
        JustifyLastCenter,
        JustifyAll
    }

    /// <summary>A layer. Its bounds (X, Y, Width, Height) and <see cref="VectorMask"/> are in document pixels.</summary>
    public class PsdFrame : Frame
    {
        internal PsdFrame(PsdReader reader, PsdLayerRecord layer)
        {
            Reader = reader;
            Layer = layer;
            Name = layer.Name;
            X = layer.Left;
            Y = layer.Top;
            Width = layer.Width;
            Height = layer.Height;
            Opacity = layer.Opacity / 255f;
            Visible = !layer.Hidden;
            VectorMask = PsdVectorMask.Read(layer.GetBlock("vmsk", "vsms"), reader.Document.Width, reader.Document.Height);
            DpiX = reader.Document.DpiX;
            DpiY = reader.Document.DpiY;
            PixelFormat = PsdPixels.GetPixelFormat(reader.Document, true);
            ColorProfile = PsdPixels.GetColorProfile(reader.Document);
        }

        internal PsdReader Reader { get; }
        internal PsdLayerRecord Layer { get; }

        public string Name { get; }
        public int X { get; protected set; }
        public int Y { get; protected set; }
        public virtual FrameType Type => FrameType.RasterLayers;
        public PsdGroupFrame Parent { get; internal set; }

        /// <summary>The layer's vector mask, or null.</summary>
        public Path VectorMask { get; }

        /// <summary>Layer opacity, 0..1.</summary>
        public float Opacity { get; }

        public bool Visible { get; }

        internal static PsdFrame Create(PsdReader reader, PsdLayerRecord layer)
        {
            if (layer.GetBlock("TySh") != null)
                return new PsdTextFrame(reader, layer);
            if (layer.GetBlock("SoLd", "SoLE", "PlLd") != null)
                return new PsdSmartFrame(reader, layer);
            if (layer.GetBlock("vmsk", "vsms") != null && layer.GetBlock("SoCo", "GdFl", "PtFl", "vscg") != null)
                return new PsdShapeFrame(reader, layer);
            return new PsdFrame(reader, layer);
        }

        /// <summary>The layer's pixels (transparency from its transparency channel).</summary>
        internal override Bitmap GetBitmap() => PsdPixels.GetLayerBitmap(Reader.Document, Layer);
    }

    /// <summary>A layer group; <see cref="Frames"/> are its layers, bottom first. Its bounds enclose theirs.</summary>
    public class PsdGroupFrame : PsdFrame
    {
        internal PsdGroupFrame(PsdReader reader, PsdLayerRecord layer, IList<PsdFrame> frames)
            : base(reader, layer)
        {
            Frames = new ReadOnlyCollection<PsdFrame>(frames.ToList());
            foreach (var frame in frames)
                frame.Parent = this;

            var bounds = frames.Where(f => f.Width > 0 && f.Height > 0).Select(f => new Rectangle(f.X, f.Y, f.Width, f.Height)).ToList();
            if (bounds.Count > 0)
            {
                var union = bounds.Aggregate(Rectangle.Union);
                X = union.X;
                Y = union.Y;
                Width = union.Width;
                Height = union.Height;
            }
        }

        public override FrameType Type => FrameType.Group;

        public IList<PsdFrame> Frames { get; }

        /// <summary>Groups hold no pixels of their own: a transparent bitmap of the group's size (a plain stand-in for compositing).</summary>
        internal override Bitmap GetBitmap() =>
            new Bitmap(Math.Max(1, Width), Math.Max(1, Height), PixelFormat.Format32bppArgb) { DpiX = DpiX, DpiY = DpiY };
    }

    /// <summary>A shape layer: a fill (solid colour for <see cref="Brush"/>) clipped by the vector mask, with an optional stroke.</summary>
    public class PsdShapeFrame : PsdFrame
    {
        internal PsdShapeFrame(PsdReader reader, PsdLayerRecord layer) : base(reader, layer)
        {
            var fill = ReadFill(layer);
            if (fill != null)
                Brush = new SolidBrush(fill);

            var stroke = ReadDescriptor(layer.GetBlock("vstk"), 4);
            if (stroke != null && !(stroke["strokeEnabled"] is bool enabled && !enabled))
            {
                var color = PsdDescriptorColors.ToColor(stroke.GetDescriptor("strokeStyleContent")?.GetDescriptor("Clr "));
                var width = stroke.GetDouble("strokeStyleLineWidth") ?? 0;
                if (color != null && width > 0)
                    Pen = new Pen(color, (float)width);
            }
        }

        public override FrameType Type => FrameType.Vector;

        /// <summary>The solid fill, or null for gradient/pattern fills.</summary>
        public Brush Brush { get; }

        /// <summary>The stroke, or null.</summary>
        public Pen Pen { get; }

        private static Color ReadFill(PsdLayerRecord layer)
        {
            var solid = ReadDescriptor(layer.GetBlock("SoCo"), 4);
            if (solid == null)
            {
                var content = layer.GetBlock("vscg");
                if (content != null && content.Length > 8 && Encoding.ASCII.GetString(content, 0, 4) == "SoCo")
                    solid = ReadDescriptor(content, 8);
            }
            return PsdDescriptorColors.ToColor(solid?.GetDescriptor("Clr "));
        }

        internal static PsdDescriptor ReadDescriptor(byte[] block, int offset)
        {
            if (block == null || block.Length <= offset)
                return null;
            try
            {
                return PsdDescriptor.Read(new PsdStream(block, offset));
            }
            catch (MediaUnsupportedException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A text layer ('TySh'): its text and the style of its first run. <see cref="Transform"/> maps text
    /// coordinates to document pixels; <see cref="TextBox"/> (paragraph text only) is in text coordinates.
    /// </summary>
    public class PsdTextFrame : PsdFrame
    {
        internal PsdTextFrame(PsdReader reader, PsdLayerRecord layer) : base(reader, layer)
        {
            var s = new PsdStream(layer.GetBlock("TySh"));
            s.ReadUInt16(); // version
            var m = new double[6];
            for (var i = 0; i < 6; i++)
                m[i] = s.ReadDouble();
            Transform = new GdiMatrix((float)m[0], (float)m[1], (float)m[2], (float)m[3], (float)m[4], (float)m[5]);
            s.ReadUInt16(); // text version
            var text = PsdDescriptor.ReadVersioned(s);

            Text = (text.GetString("Txt ") ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Replace('\u0003', '\n');
            IsVertical = (text["Ornt"] as PsdEnumValue)?.Value == "Vrtc";

            var engine = text["EngineData"] is byte[] data ? PsdEngineData.Parse(data) : null;
            var style = PsdEngineData.Get(engine, "EngineDict", "StyleRun", "RunArray", 0, "StyleSheet", "StyleSheetData") as Dictionary<string, object>;
            var paragraph = PsdEngineData.Get(engine, "EngineDict", "ParagraphRun", "RunArray", 0, "ParagraphSheet", "Properties") as Dictionary<string, object>;
            var fonts = PsdEngineData.Get(engine, "ResourceDict", "FontSet") as List<object>
                        ?? PsdEngineData.Get(engine, "DocumentResources", "FontSet") as List<object>;

            var fontIndex = (int)Number(style, "Font", 0);
            FontName = PsdEngineData.Get(fonts, fontIndex, "Name") as string;
            FontSize = (float)Number(style, "FontSize", 12);
            Color = EngineColor(PsdEngineData.Get(style, "FillColor")) ?? new RgbColor(0, 0, 0);
            FauxBold = style != null && style.TryGetValue("FauxBold", out var bold) && bold is bool b && b;
            FauxItalic = style != null && style.TryGetValue("FauxItalic", out var italic) && italic is bool it && it;
            Underline = style != null && style.TryGetValue("Underline", out var underline) && underline is bool u && u;
            AllCaps = (int)Number(style, "FontCaps", 0) == 2;
            Tracking = (float)Number(style, "Tracking", 0);
            HorizontalScale = (float)Number(style, "HorizontalScale", 1) * 100f;
            VerticalScale = (float)Number(style, "VerticalScale", 1) * 100f;
            var autoLeading = style == null || !style.TryGetValue("AutoLeading", out var auto) || !(auto is bool a) || a;
            if (!autoLeading)
                Leading = (float)Number(style, "Leading", FontSize * 1.2);
            Justification = (PsdJustification)Math.Max(0, Math.Min(6, (int)Number(paragraph, "Justification", 0)));

            var shape = PsdEngineData.Get(engine, "EngineDict", "Rendered", "Shapes", "Children", 0) as Dictionary<string, object>;
            IsParagraphText = (int)Number(shape, "ShapeType", 0) == 1;
            if (IsParagraphText)
            {
                var box = PsdEngineData.Get(shape, "Cookie", "Photoshop", "BoxBounds") as List<object>;
                if (box != null && box.Count == 4)
                {
                    var v = box.Select(x => x is double d ? (float)d : 0f).ToArray();
                    TextBox = RectangleF.FromLTRB(v[0], v[1], v[2], v[3]);
                }
                else
                {
                    var bounds = text.GetDescriptor("bounds");
                    TextBox = RectangleF.FromLTRB(
                        (float)(bounds?.GetDouble("Left") ?? 0), (float)(bounds?.GetDouble("Top ") ?? 0),
                        (float)(bounds?.GetDouble("Rght") ?? 0), (float)(bounds?.GetDouble("Btom") ?? 0));
                }
            }
        }

        public override FrameType Type => FrameType.Text;

        /// <summary>The text; paragraphs and line breaks are separated by "\n".</summary>
        public string Text { get; }

        /// <summary>PostScript name of the first run's font.</summary>
        public string FontName { get; }

        /// <summary>Font size in the type engine's units (pixels; points at 72 dpi) before <see cref="Transform"/>.</summary>
        public float FontSize { get; }

        public Color Color { get; }
        public bool FauxBold { get; }
        public bool FauxItalic { get; }
        public bool Underline { get; }
        public bool AllCaps { get; }

        /// <summary>Tracking in thousandths of an em.</summary>
        public float Tracking { get; }

        /// <summary>Leading in the units of <see cref="FontSize"/>; null for auto leading.</summary>
        public float? Leading { get; }

        /// <summary>Horizontal and vertical scale in percent.</summary>
        public float HorizontalScale { get; }
        public float VerticalScale { get; }

        public PsdJustification Justification { get; }
        public bool IsVertical { get; }

        /// <summary>True for paragraph (box) text, false for point text.</summary>
        public bool IsParagraphText { get; }

        public RectangleF TextBox { get; }
        public GdiMatrix Transform { get; }

        private static double Number(Dictionary<string, object> dict, string key, double defaultValue)
        {
            return dict != null && dict.TryGetValue(key, out var value) && value is double d ? d : defaultValue;
        }

        private static Color EngineColor(object color)
        {
            if (!(PsdEngineData.Get(color, "Values") is List<object> values))
                return null;
            var v = values.Select(x => x is double d ? d : 0).ToArray();
            byte ToByte(double c) => PsdDescriptorColors.ToByte(c * 255);
            if (v.Length == 4)
                return new RgbColor(ToByte(v[1]), ToByte(v[2]), ToByte(v[3]), ToByte(v[0]));
            if (v.Length == 5)
                return new CmykColor(ToByte(v[1]), ToByte(v[2]), ToByte(v[3]), ToByte(v[4]), ToByte(v[0]));
            if (v.Length == 2)
                return new GrayscaleColor(ToByte(v[1]), ToByte(v[0]));
            return null;
        }
    }

    /// <summary>
    /// A smart object layer. <see cref="GetData"/> gives the embedded file; the placement maps the original
    /// (<see cref="OriginalSize"/>) onto the quadrangle whose bounds are <see cref="BoundingRect"/>.
    /// </summary>
    public class PsdSmartFrame : PsdFrame
    {
        private readonly string _id;
        private string _legacyId;             // from a 'PlLd' block
        private double[] _legacyTransform;    // from a 'PlLd' block

        internal PsdSmartFrame(PsdReader reader, PsdLayerRecord layer) : base(reader, layer)
        {
            var placed = ReadPlacement(layer);
            _id = placed?.GetString("Idnt") ?? _legacyId;

            var quad = (placed?.GetList("nonAffineTransform") ?? placed?.GetList("Trnf") ?? _legacyTransform?.Cast<object>().ToList())
                ?.Select(v => v is double d ? (float)d : 0f).ToArray();
            var size = placed?.GetDescriptor("Sz  ");
            var width = size?.GetDouble("Wdth");
            var height = size?.GetDouble("Hght");
            var file = GetFile();
            if ((width == null || height == null) && file?.Data != null)
            {
                try
                {
                    using (var image = Gdi.Image.FromStream(new MemoryStream(file.Data)))
                    {
                        width = image.Width;
                        height = image.Height;
                    }
                }
                catch (ArgumentException)
                {
                }
            }
            OriginalSize = new Size((int)Math.Round(width ?? Width), (int)Math.Round(height ?? Height));
            OriginalDpiX = (float)(placed?.GetDouble("Rslt") ?? 72);

            if (quad != null && quad.Length == 8)
            {
                var corners = new[] { new PointF(quad[0], quad[1]), new PointF(quad[2], quad[3]), new PointF(quad[4], quad[5]), new PointF(quad[6], quad[7]) };
                var left = (int)Math.Floor(corners.Min(p => p.X));
                var top = (int)Math.Floor(corners.Min(p => p.Y));
                BoundingRect = Rectangle.FromLTRB(left, top, (int)Math.Ceiling(corners.Max(p => p.X)), (int)Math.Ceiling(corners.Max(p => p.Y)));
                var source = new[] { new PointF(0, 0), new PointF(OriginalSize.Width, 0), new PointF(OriginalSize.Width, OriginalSize.Height), new PointF(0, OriginalSize.Height) };
                ProjectiveTransform = Transforms.Matrix.CreateFromProjectivePoints(source, corners);
            }
            else
            {
                BoundingRect = new Rectangle(X, Y, Width, Height);
            }

            var mesh = placed?.GetDescriptor("warp")?.GetDescriptor("customEnvelopeWarp")?.GetDescriptor("meshPoints");
            var xs = mesh?.GetList("Hrzn");
            var ys = mesh?.GetList("Vrtc");
            if (xs != null && ys != null && xs.Count == ys.Count && xs.Count > 0)
            {
                WarpControlPoints = new ReadOnlyCollection<PointF>(xs.Zip(ys, (x, y) =>
                    new PointF((float)((PsdUnitValue)x).Value, (float)((PsdUnitValue)y).Value)).ToList());
            }
        }

        public override FrameType Type => FrameType.SmartObject;

        /// <summary>Bounds of the placed quadrangle in document pixels.</summary>
        public Rectangle BoundingRect { get; }

        /// <summary>Size of the embedded original in its own pixels.</summary>
        public Size OriginalSize { get; }

        public float OriginalDpiX { get; }

        /// <summary>Maps the original's pixels onto the placed quadrangle; null when the placement is unknown.</summary>
        public Transforms.Matrix ProjectiveTransform { get; }

        /// <summary>Mesh points of a custom warp (in the original's coordinates), or null when the object is not warped that way.</summary>
        public IList<PointF> WarpControlPoints { get; }

        /// <summary>The embedded file, or null when the smart object is linked to a file outside the document.</summary>
        public Stream GetData()
        {
            var data = GetFile()?.Data;
            return data != null ? new MemoryStream(data, false) : null;
        }

        private PsdLinkedFile GetFile() => _id != null && Reader.Document.LinkedFiles.TryGetValue(_id, out var file) ? file : null;

        private PsdDescriptor ReadPlacement(PsdLayerRecord layer)
        {
            var block = layer.GetBlock("SoLd", "SoLE");
            if (block != null)
                return PsdShapeFrame.ReadDescriptor(block, 12); // 'soLD', version, descriptor version

            // 'PlLd': type, version, id, page, pages, anti-alias, layer type, 8 doubles, warp version, descriptor
            block = layer.GetBlock("PlLd");
            if (block == null)
                return null;
            try
            {
                var s = new PsdStream(block);
                s.Skip(8);
                _legacyId = s.ReadPascalString(1);
                s.Skip(16);
                _legacyTransform = new double[8];
                for (var i = 0; i < 8; i++)
                    _legacyTransform[i] = s.ReadDouble();
                s.Skip(8);
                var warp = PsdDescriptor.Read(s);
                var result = new PsdDescriptor();
                result.Items["warp"] = warp;
                return result;
            }
            catch (MediaUnsupportedException)
            {
                return null;
            }
        }
    }

    /// <summary>A spot colour channel of the composite image; its bitmap is the channel's grey values (black = full ink).</summary>
    public class PsdSpotChannel : Frame
    {
        private readonly PsdReader _reader;
        private readonly int _channelIndex;

        internal PsdSpotChannel(PsdReader reader, PsdExtraChannel channel)
        {
            _reader = reader;
            _channelIndex = channel.Index;
            Name = channel.Name;
            Color = PsdColors.FromDisplayInfo(channel);
            Width = reader.Document.Width;
            Height = reader.Document.Height;
            DpiX = reader.Document.DpiX;
            DpiY = reader.Document.DpiY;
            PixelFormat = PixelFormat.Format8bppGrayscale;
        }

        public string Name { get; }

        /// <summary>The ink's colour.</summary>
        public Color Color { get; }

        internal override Bitmap GetBitmap()
        {
            var planes = _reader.Document.DecodeComposite() ?? throw new MediaUnsupportedException("The PSD file has no composite image.");
            return PsdPixels.CreateBitmap(_reader.Document, Width, Height, new[] { planes[_channelIndex] }, null, PixelFormat.Format8bppGrayscale);
        }
    }
}
