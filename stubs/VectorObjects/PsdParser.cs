// Stand-in for the vector-object library: builds vector objects from the layers (frames) of a PSD file read by the imaging library.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Codecs.Psd;
using GdiMatrix = System.Drawing.Drawing2D.Matrix;
using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;
using SolidBrush = Aurigma.GraphicsMill.AdvancedDrawing.SolidBrush;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    /// <summary>
    /// Positions and sizes come out in points (document pixels at the frame's resolution). An object's name is the layer
    /// name without markers; unless skipGroupPrefix is set, the names of the enclosing groups come first, joined by "/".
    /// </summary>
    public static class PsdParser
    {
        public enum BooleanAndAuto
        {
            False,
            True,
            Auto
        }

        public enum PlaceholderType
        {
            Image,
            Content,
            Data,
            StubImage,
            RandomStub,
            Missing,
            MenuSymbol
        }

        public static string GetVObjectName(Frame frame, bool skipGroupPrefix, Regex markersRegex)
        {
            var psdFrame = frame as PsdFrame;
            var name = CleanName(psdFrame?.Name ?? (frame as PsdSpotChannel)?.Name, markersRegex);
            if (skipGroupPrefix || psdFrame == null)
                return name;

            for (var group = psdFrame.Parent; group != null; group = group.Parent)
            {
                var groupName = CleanName(group.Name, markersRegex);
                if (groupName.Length > 0)
                    name = groupName + "/" + name;
            }
            return name;
        }

        private static string CleanName(string name, Regex markersRegex)
        {
            name = name ?? string.Empty;
            return (markersRegex != null ? markersRegex.Replace(name, string.Empty) : name).Trim();
        }

        /// <summary>Scale, rotation (degrees) and translation of an affine matrix; a mirrored matrix gets a negative ScaleY.</summary>
        public static Transform GetTransformFromPsdMatrix(GdiMatrix matrix)
        {
            if (matrix == null)
                return new Transform();

            var e = matrix.Elements;
            double m11 = e[0], m12 = e[1], m21 = e[2], m22 = e[3];
            var scaleX = System.Math.Sqrt(m11 * m11 + m12 * m12);
            if (scaleX < 1e-12)
                return new Transform(0, 0, e[4], e[5], 0);
            var angle = System.Math.Atan2(m12, m11) * 180 / System.Math.PI;
            var scaleY = (m11 * m22 - m12 * m21) / scaleX;
            return new Transform(scaleX, scaleY, e[4], e[5], angle);
        }

        public static Transform GetTransformFromPsdMatrix(Transforms.Matrix matrix)
        {
            if (matrix == null)
                return new Transform();
            using (var gdiMatrix = matrix.ToGdiPlusMatrix())
                return GetTransformFromPsdMatrix(gdiMatrix);
        }

        /// <summary>The object for a layer or spot channel: text, shape, image (raster or smart object); null for a group or an empty layer.</summary>
        public static VObject CreateVObject(Frame frame, PsdReader psdReader, bool skipGroupPrefix, Regex markersRegex,
            bool forceVectorContent = false)
        {
            VObject result;
            switch (frame)
            {
                case PsdGroupFrame _:
                    return null;
                case PsdTextFrame textFrame:
                    return CreateTextVObject(textFrame, BooleanAndAuto.Auto, true, skipGroupPrefix, markersRegex);
                case PsdShapeFrame shapeFrame when shapeFrame.VectorMask != null && shapeFrame.Brush is SolidBrush:
                    result = CreateShapeVObject(shapeFrame);
                    break;
                case PsdSmartFrame smartFrame:
                    result = CreateSmartVObject(smartFrame, forceVectorContent);
                    break;
                default:
                    result = CreateRasterVObject(frame);
                    break;
            }
            return Finish(result, frame, skipGroupPrefix, markersRegex);
        }

        /// <summary>
        /// Point text becomes a plain text object, paragraph text a bounded one. The text is rich (one paragraph per line)
        /// for BooleanAndAuto.True, and for Auto when it is paragraph text.
        /// </summary>
        /// <param name="boundedParagraphText">False makes paragraph text a plain text object as well.</param>
        public static BaseTextVObject CreateTextVObject(PsdTextFrame frame, BooleanAndAuto richTextMode, bool boundedParagraphText,
            bool skipGroupPrefix, Regex markersRegex)
        {
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));

            var toPoints = 72f / (frame.DpiX > 0 ? frame.DpiX : 72);
            var transform = GetTransformFromPsdMatrix(frame.Transform);
            var scale = (float)System.Math.Abs(transform.ScaleY);
            // the type engine's sizes are in pixels
            var fontSize = frame.FontSize * (scale > 0 ? scale : 1) * toPoints;
            var isRichText = richTextMode == BooleanAndAuto.True || (richTextMode == BooleanAndAuto.Auto && frame.IsParagraphText);
            var text = isRichText
                ? string.Concat(frame.Text.Split('\n').Select(line => "<p>" + Common.XmlEscape(line) + "</p>"))
                : Common.XmlEscape(frame.Text);

            BaseTextVObject result;
            if (frame.IsParagraphText && boundedParagraphText)
            {
                // The box is laid out unrotated around the point its centre is mapped to.
                var box = frame.TextBox;
                var center = new[] { new System.Drawing.PointF(box.X + box.Width / 2, box.Y + box.Height / 2) };
                frame.Transform.TransformPoints(center);
                float width = box.Width * (float)System.Math.Abs(transform.ScaleX) * toPoints, height = box.Height * scale * toPoints;
                var rectangle = new RectangleF(center[0].X * toPoints - width / 2, center[0].Y * toPoints - height / 2, width, height);
                result = new BoundedTextVObject(text, rectangle, frame.FontName, fontSize);
            }
            else
            {
                var origin = new[] { new System.Drawing.PointF(0, 0) };
                frame.Transform.TransformPoints(origin);
                result = new PlainTextVObject(text, new System.Drawing.PointF(origin[0].X * toPoints, origin[0].Y * toPoints), frame.FontName, fontSize)
                {
                    IsVertical = frame.IsVertical
                };
            }

            result.PreventUpdate = true;
            result.IsRichText = isRichText;
            result.TextColor = frame.Color;
            result.Font.FauxBold = frame.FauxBold;
            result.Font.FauxItalic = frame.FauxItalic;
            result.Font.AllCaps = frame.AllCaps;
            result.Underline = frame.Underline;
            result.Tracking = frame.Tracking;
            result.Leading = frame.Leading.HasValue ? frame.Leading.Value * (scale > 0 ? scale : 1) * toPoints : 0;
            result.HorizontalScale = frame.HorizontalScale / 100f;
            result.VerticalScale = frame.VerticalScale / 100f;
            result.Alignment = ToTextAlignment(frame.Justification);
            if (result is BoundedTextVObject bounded)
                bounded.IsVertical = frame.IsVertical;
            result.PreventUpdate = false;
            (result as PlainTextVObject)?.UpdateSize();

            result.Transform.Angle = transform.Angle;
            result.ActualAngle = transform.Angle;
            return (BaseTextVObject)Finish(result, frame, skipGroupPrefix, markersRegex);
        }

        /// <summary>
        /// A placeholder shaped as the layer (its vector mask or bounds) holding the layer's picture as content; Missing and
        /// RandomStub placeholders have no content, StubImage and Content ones mark it as a stub.
        /// </summary>
        public static PlaceholderVObject CreatePlaceholderVObject(Frame frame, PlaceholderType placeholderType, PsdReader psdReader,
            bool skipGroupPrefix, Regex markersRegex, bool forceVectorContent = false)
        {
            var psdFrame = frame as PsdFrame;
            ContentVObject content = null;
            if (placeholderType != PlaceholderType.Missing && placeholderType != PlaceholderType.RandomStub && !(frame is PsdShapeFrame))
            {
                content = (frame is PsdSmartFrame smartFrame ? CreateSmartVObject(smartFrame, forceVectorContent) : CreateRasterVObject(frame)) as ContentVObject;
                Finish(content, frame, skipGroupPrefix, markersRegex);
            }

            Path path;
            float angle = 0;
            if (psdFrame?.VectorMask != null)
            {
                path = ToPoints(Path.FromAdvancedPath(psdFrame.VectorMask), frame);
            }
            else if (content != null)
            {
                var rectangle = content.Rectangle;
                angle = rectangle.Angle;
                path = Path.CreateRectanglePath(rectangle.CenterX - rectangle.Width / 2, rectangle.CenterY - rectangle.Height / 2,
                    rectangle.Width, rectangle.Height);
            }
            else
            {
                path = Path.CreateRectanglePath(GetBoundsInPoints(frame));
            }

            var result = new PlaceholderVObject(content, path, angle)
            {
                IsStubContent = content != null && (placeholderType == PlaceholderType.StubImage || placeholderType == PlaceholderType.Content)
            };
            if (placeholderType == PlaceholderType.MenuSymbol && frame is PsdShapeFrame shape && shape.Pen != null)
            {
                result.BorderColor = shape.Pen.Color;
                result.BorderWidth = shape.Pen.Width * 72f / shape.DpiX;
            }
            return (PlaceholderVObject)Finish(result, frame, skipGroupPrefix, markersRegex);
        }

        /// <summary>An image object showing the design image file in place of the layer (in the layer's bounds, or the whole document for an empty layer).</summary>
        public static VObject CreateBgVObject(Frame frame, string backgroundImagePath, Size psdSize, bool skipGroupPrefix, Regex markersRegex)
        {
            var bounds = GetBoundsInPoints(frame);
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                var toPoints = 72f / (frame.DpiX > 0 ? frame.DpiX : 72);
                bounds = new RectangleF(0, 0, psdSize.Width * toPoints, psdSize.Height * toPoints);
            }

            var result = new ImageVObject(false, new PointF(bounds.X, bounds.Y), bounds.Width, bounds.Height);
            result.LoadImage(Configuration.FileCache.AddFile(backgroundImagePath), 0, false, false);
            return Finish(result, frame, skipGroupPrefix, markersRegex);
        }

        private static VObject Finish(VObject vObject, Frame frame, bool skipGroupPrefix, Regex markersRegex)
        {
            if (vObject == null)
                return null;
            vObject.Name = GetVObjectName(frame, skipGroupPrefix, markersRegex);
            if (frame is PsdFrame psdFrame)
                vObject.Opacity = psdFrame.Opacity;
            return vObject;
        }

        private static ShapeVObject CreateShapeVObject(PsdShapeFrame frame)
        {
            var path = ToPoints(Path.FromAdvancedPath(frame.VectorMask), frame);
            return new ShapeVObject(path)
            {
                FillColor = ((SolidBrush)frame.Brush).Color,
                BorderColor = frame.Pen?.Color ?? RgbColor.Transparent,
                BorderWidth = frame.Pen != null ? frame.Pen.Width * 72f / frame.DpiX : 0
            };
        }

        /// <summary>The layer's pixels as a PNG in the file cache, shown in the layer's bounds.</summary>
        private static ImageVObject CreateRasterVObject(Frame frame)
        {
            if (frame.Width <= 0 || frame.Height <= 0)
                return null;

            string id;
            using (var stream = new MemoryStream())
            {
                using (var writer = new PngWriter(stream))
                    new Pipeline { frame, writer }.Run();
                stream.Position = 0;
                id = Configuration.FileCache.AddFile("png", stream, true);
            }

            var bounds = GetBoundsInPoints(frame);
            var result = new ImageVObject(false, new PointF(bounds.X, bounds.Y), bounds.Width, bounds.Height);
            result.LoadImage(id, 0, false, false);
            return result;
        }

        /// <summary>
        /// The embedded file placed as the smart object is (scale and rotation from its placement). A vector file (PDF, SVG)
        /// is kept only when forceVectorContent is set; otherwise, like a linked file, the layer's pixels are used.
        /// </summary>
        private static ImageVObject CreateSmartVObject(PsdSmartFrame frame, bool forceVectorContent)
        {
            byte[] data;
            using (var stream = frame.GetData())
            {
                if (stream == null || frame.ProjectiveTransform == null)
                    return CreateRasterVObject(frame);
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    data = copy.ToArray();
                }
            }

            FileFormat format;
            using (var stream = new MemoryStream(data))
                format = ImageReader.RecognizeFormat(stream);
            var isVector = format == FileFormat.Pdf || format == FileFormat.Svg;
            if (format == FileFormat.Unknown || (isVector && !forceVectorContent))
                return CreateRasterVObject(frame);

            string id;
            using (var stream = new MemoryStream(data))
                id = Configuration.FileCache.AddFile(Common.GetImageExtension(format), stream, true);

            // The original's rectangle (0, 0, OriginalSize) is mapped by the placement; the object keeps the original's
            // proportions scaled, centred where the placement puts the original's centre, turned by the placement's angle.
            var toPoints = 72f / (frame.DpiX > 0 ? frame.DpiX : 72);
            var placement = GetTransformFromPsdMatrix(frame.ProjectiveTransform);
            var center = new[] { new System.Drawing.PointF(frame.OriginalSize.Width / 2f, frame.OriginalSize.Height / 2f) };
            using (var matrix = frame.ProjectiveTransform.ToGdiPlusMatrix())
                matrix.TransformPoints(center);
            var width = (float)(frame.OriginalSize.Width * System.Math.Abs(placement.ScaleX)) * toPoints;
            var height = (float)(frame.OriginalSize.Height * System.Math.Abs(placement.ScaleY)) * toPoints;
            var result = new ImageVObject(false, new PointF(center[0].X * toPoints - width / 2, center[0].Y * toPoints - height / 2), width, height);
            result.LoadImage(id, 0, false, false);
            if (placement.ScaleY < 0)
                result.Effect = ImageEffect.FlipVertical;
            result.Transform.Angle = placement.Angle;
            return result;
        }

        private static RectangleF GetBoundsInPoints(Frame frame)
        {
            var toPoints = 72f / (frame.DpiX > 0 ? frame.DpiX : 72);
            var psdFrame = frame as PsdFrame;
            float x = psdFrame?.X ?? 0, y = psdFrame?.Y ?? 0;
            return new RectangleF(x * toPoints, y * toPoints, frame.Width * toPoints, frame.Height * toPoints);
        }

        private static Path ToPoints(Path path, Frame frame)
        {
            path.Scale(72f / (frame.DpiX > 0 ? frame.DpiX : 72), 72f / (frame.DpiY > 0 ? frame.DpiY : 72));
            return path;
        }

        private static TextAlignment ToTextAlignment(PsdJustification justification)
        {
            switch (justification)
            {
                case PsdJustification.Right: return TextAlignment.Right;
                case PsdJustification.Center: return TextAlignment.Center;
                case PsdJustification.JustifyLastLeft: return TextAlignment.FullLeft;
                case PsdJustification.JustifyLastRight: return TextAlignment.FullRight;
                case PsdJustification.JustifyLastCenter: return TextAlignment.FullCenter;
                case PsdJustification.JustifyAll: return TextAlignment.Block;
                default: return TextAlignment.Left;
            }
        }
    }
}
