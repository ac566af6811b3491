// Stand-in for the vector-object library: a plain renderer of vector objects onto System.Drawing (shapes, lines, images at their bounds, plain text).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Templates;
using Gdi = System.Drawing;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    /// <summary>
    /// Draws the objects of a canvas. Shapes are filled and outlined, lines and grids stroked, images drawn at their
    /// rectangle (first page, flips applied), texts drawn as plain wrapped text in one font; blend modes, stroke,
    /// shadow, tracking and text scales are not drawn. Objects marked NoPrint (NoShow for previews) are skipped.
    /// </summary>
    public class Renderer : IRenderer
    {
        /// <summary>Draws the visible layers at the resolution onto a new 32-bit bitmap of the workspace size (in pixels as ConvertPointsToPixels counts them).</summary>
        internal Gdi.Bitmap Render(ICanvas canvas, float dpi, Color backgroundColor, bool isPreview)
        {
            var scale = dpi / 72f;
            var image = new Gdi.Bitmap(
                System.Math.Max(1, Common.ConvertPointsToPixels(dpi, canvas.WorkspaceWidth)),
                System.Math.Max(1, Common.ConvertPointsToPixels(dpi, canvas.WorkspaceHeight)),
                Gdi.Imaging.PixelFormat.Format32bppArgb);
            image.SetResolution(dpi, dpi);

            using (var graphics = Gdi.Graphics.FromImage(image))
            {
                graphics.Clear(backgroundColor != null ? ToRgb(backgroundColor, 1) : Gdi.Color.Transparent);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = Gdi.Text.TextRenderingHint.AntiAlias;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.ScaleTransform(scale, scale);

                foreach (var layer in canvas.Layers.Where(l => l != null && l.Visible))
                {
                    foreach (var vObject in layer.VObjects.Where(o => !(isPreview ? o.Permissions.NoShow : o.Permissions.NoPrint)))
                        Draw(graphics, vObject);
                }
            }
            return image;
        }

        /// <summary>Makes a bitmap of the colour space (with alpha unless the background is opaque) from the drawing.</summary>
        internal Bitmap ToBitmap(Gdi.Bitmap image, float dpi, ColorSpace colorSpace, Color backgroundColor)
        {
            var opaque = backgroundColor != null && backgroundColor.A == 255;
            var pixelFormat = !opaque ? ColorManagement.GetPixelFormat(colorSpace)
                : colorSpace == ColorSpace.Cmyk ? PixelFormat.Format32bppCmyk
                : colorSpace == ColorSpace.Grayscale ? PixelFormat.Format8bppGrayscale
                : PixelFormat.Format24bppRgb;

            var result = new Bitmap(image.Width, image.Height, pixelFormat, backgroundColor ?? ColorManagement.GetTransparentColor(colorSpace))
            {
                DpiX = dpi,
                DpiY = dpi
            };
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                using (var drawing = new Bitmap(stream))
                using (var graphics = result.GetAdvancedGraphics())
                    graphics.DrawImage(drawing, 0, 0);
            }
            return result;
        }

        /// <summary>Draws one object; the graphics' units are points.</summary>
        protected virtual void Draw(Gdi.Graphics graphics, VObject vObject)
        {
            vObject.Accept(new Painter(this, graphics));
        }

        /// <summary>The drawing colour of a colour of an object, its alpha multiplied by the object's opacity.</summary>
        protected virtual Gdi.Color ToGdiColor(Color color, float opacity)
        {
            return ToRgb(color, opacity);
        }

        protected static Gdi.Color ToRgb(Color color, float opacity)
        {
            if (color == null)
                return Gdi.Color.Transparent;
            var rgb = color as RgbColor ?? (RgbColor)color.Convert(PixelFormat.Format32bppArgb);
            return Gdi.Color.FromArgb((int)System.Math.Round(rgb.A * System.Math.Max(0, System.Math.Min(1, opacity))), rgb.R, rgb.G, rgb.B);
        }

        protected virtual Brush CreateBrush(Color color, float opacity)
        {
            return new SolidBrush(ToGdiColor(color, opacity));
        }

        /// <summary>The picture of an image object (its page), or null when it cannot be read.</summary>
        protected virtual Gdi.Bitmap LoadPicture(ImageVObject image)
        {
            if (string.IsNullOrEmpty(image.SourceFileId) || !Configuration.FileCache.FileExists(image.SourceFileId))
                return null;
            try
            {
                using (var stream = Configuration.FileCache.GetReadStream(image.SourceFileId, false))
                using (var reader = ImageReader.Create(stream))
                using (var bitmap = new Bitmap())
                {
                    Pipeline.Run(reader.Frames[System.Math.Min(image.SourcePageIndex, reader.Frames.Count - 1)] + bitmap);
                    return ToGdiImage(bitmap);
                }
            }
            catch (Exception ex)
            {
                Configuration.Logger.Warning(string.Format("Image {0} is not drawn: {1}", image.SourceFileId, ex.Message));
                return null;
            }
        }

        /// <summary>A System.Drawing copy of the imaging library's bitmap.</summary>
        protected static Gdi.Bitmap ToGdiImage(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = ImageWriter.Create(FileFormat.Png, stream))
                    Pipeline.Run(bitmap + writer);
                stream.Position = 0;
                using (var image = Gdi.Image.FromStream(stream))
                    return new Gdi.Bitmap(image);
            }
        }

        private sealed class Painter : IVObjectVisitor
        {
            private readonly Renderer _renderer;
            private readonly Gdi.Graphics _graphics;
            /// <summary>The outline (page space) of the placeholder whose content is drawn.</summary>
            private GraphicsPath _clip;

            public Painter(Renderer renderer, Gdi.Graphics graphics)
            {
                _renderer = renderer;
                _graphics = graphics;
            }

            public void Visit(ShapeVObject shape) => Paint(shape, true, true);

            /// <summary>The shape's fill and/or border: an image's or placeholder's fill lies under its picture, the border over it.</summary>
            private void Paint(ShapeVObject shape, bool fill, bool border)
            {
                using (var path = shape.GetTransformedPath().ToGraphicsPath())
                {
                    using (var brush = _renderer.CreateBrush(shape.FillColor, shape.Opacity))
                        if (fill)
                            _graphics.FillPath(brush, path);
                    if (!border || shape.BorderWidth <= 0)
                        return;
                    if (shape.Dash != null && shape.Dash.Length > 0)
                        StrokePath(path, shape.AltBorderColor, shape.BorderWidth, shape.Opacity, null);
                    StrokePath(path, shape.BorderColor, shape.BorderWidth, shape.Opacity, shape.Dash);
                }
            }

            public void Visit(RectangleVObject rectangle) => Visit((ShapeVObject)rectangle);

            public void Visit(EllipseVObject ellipse) => Visit((ShapeVObject)ellipse);

            public void Visit(PlaceholderVObject placeholder)
            {
                Paint(placeholder, true, false);
                placeholder.BottomFrames?.ForEach(frame => frame.Accept(this));
                if (placeholder.Content != null)
                {
                    var state = _graphics.Save();
                    _clip = placeholder.GetTransformedPath().ToGraphicsPath();
                    _graphics.SetClip(_clip, CombineMode.Intersect);
                    placeholder.Content.Accept(this);
                    _graphics.Restore(state);
                    _clip.Dispose();
                    _clip = null;
                }
                placeholder.TopFrames?.ForEach(frame => frame.Accept(this));
                Paint(placeholder, false, true);
            }

            public void Visit(ImageVObject image)
            {
                Paint(image, true, false);
                using (var picture = _renderer.LoadPicture(image))
                {
                    if (picture != null)
                    {
                        if (image.Effect == ImageEffect.FlipHorizontal)
                            picture.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        else if (image.Effect == ImageEffect.FlipVertical)
                            picture.RotateFlip(RotateFlipType.RotateNoneFlipY);
                        InObjectSpace(image, bounds =>
                        {
                            var state = _graphics.Save();
                            _graphics.TranslateTransform(bounds.X, bounds.Y);
                            _graphics.ScaleTransform(bounds.Width / picture.Width, bounds.Height / picture.Height);
                            using (var attributes = new ImageAttributes())
                            {
                                attributes.SetColorMatrix(new ColorMatrix { Matrix33 = image.Opacity });
                                _graphics.DrawImage(picture, new Gdi.Rectangle(0, 0, picture.Width, picture.Height),
                                    0, 0, picture.Width, picture.Height, GraphicsUnit.Pixel, attributes);
                            }
                            _graphics.Restore(state);
                            if (image.OverlayOpacity > 0)
                            {
                                using (var brush = _renderer.CreateBrush(image.OverlayColor, image.Opacity * image.OverlayOpacity.Value))
                                    _graphics.FillRectangle(brush, bounds);
                            }
                        });
                    }
                }
                Paint(image, false, true);
            }

            public void Visit(PlainTextVObject text) => DrawText(text, false);

            public void Visit(BoundedTextVObject text) => DrawText(text, true, text.VerticalAlignment);

            public void Visit(AutoScaledTextVObject text) => DrawText(text, false, TextVerticalAlignment.Center, true);

            public void Visit(PathBoundedTextVObject text) => DrawText(text, true);

            public void Visit(CurvedTextVObject text) => DrawText(text, false, TextVerticalAlignment.Center);

            public void Visit(LineVObject line)
            {
                StrokeLine(line.Point0, line.Point1, line.Color, line.Width, line.Opacity, null);
            }

            public void Visit(DashedLineVObject line)
            {
                StrokeLine(line.Point0, line.Point1, line.AltColor, line.Width, line.Opacity, null);
                StrokeLine(line.Point0, line.Point1, line.Color, line.Width, line.Opacity, new[] { line.DashWidth, line.AltDashWidth });
            }

            public void Visit(PolylineVObject polyline)
            {
                if (polyline.ControlPoints.Length < 2)
                    return;
                InObjectSpace(polyline, bounds =>
                {
                    using (var pen = new Pen(_renderer.ToGdiColor(polyline.Color, polyline.Opacity), polyline.Width))
                        _graphics.DrawLines(pen, polyline.ControlPoints.Select(p => p.ToPointF()).ToArray());
                });
            }

            public void Visit(GridVObject grid)
            {
                InObjectSpace(grid, bounds =>
                {
                    using (var vertical = new Pen(_renderer.ToGdiColor(grid.VerticalLineColor, grid.Opacity), grid.LineWidth))
                    {
                        for (var col = 0; col <= grid.Cols; col++)
                            _graphics.DrawLine(vertical, bounds.X + col * grid.StepX, bounds.Top, bounds.X + col * grid.StepX, bounds.Bottom);
                    }
                    using (var horizontal = new Pen(_renderer.ToGdiColor(grid.HorizontalLineColor, grid.Opacity), grid.LineWidth))
                    {
                        for (var row = 0; row <= grid.Rows; row++)
                            _graphics.DrawLine(horizontal, bounds.Left, bounds.Y + row * grid.StepY, bounds.Right, bounds.Y + row * grid.StepY);
                    }
                });
            }

            private void DrawText(BaseTextVObject text, bool wrap, TextVerticalAlignment verticalAlignment = TextVerticalAlignment.Top, bool fit = false)
            {
                var content = text.GetPlainText();
                if (content.Length == 0)
                    return;

                InObjectSpace(text, bounds =>
                {
                    var size = text.Font.Size;
                    if (fit)
                    {
                        var measured = TextMeasurer.Measure(content, text.Font, 0, 0);
                        if (measured.Width > 0 && measured.Height > 0)
                            size *= System.Math.Min(bounds.Width / measured.Width, bounds.Height / measured.Height);
                    }
                    using (var font = TextMeasurer.CreateFont(text.Font, size, text.Underline))
                    using (var brush = _renderer.CreateBrush(text.TextColor, text.Opacity))
                    using (var format = new StringFormat())
                    {
                        format.Alignment = text.Alignment == TextAlignment.Center || text.Alignment == TextAlignment.FullCenter ? StringAlignment.Center
                            : text.Alignment == TextAlignment.Right || text.Alignment == TextAlignment.FullRight ? StringAlignment.Far
                            : StringAlignment.Near;
                        format.LineAlignment = verticalAlignment == TextVerticalAlignment.Center ? StringAlignment.Center
                            : verticalAlignment == TextVerticalAlignment.Bottom ? StringAlignment.Far
                            : StringAlignment.Near;
                        if (!wrap)
                            format.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
                        _graphics.DrawString(content, font, brush, bounds, format);
                    }
                });
            }

            /// <summary>Runs the drawing with the object's transform applied; it gets the untransformed bounds.</summary>
            private void InObjectSpace(BaseRectangleVObject vObject, Action<Gdi.RectangleF> draw)
            {
                var state = _graphics.Save();
                using (var matrix = vObject.GetTransformMatrix())
                {
                    _graphics.MultiplyTransform(matrix);
                    // libgdiplus moves a clip with a later transform: a placeholder's clip is set again in object space.
                    if (_clip != null)
                        using (var clip = (GraphicsPath)_clip.Clone())
                        {
                            matrix.Invert();
                            clip.Transform(matrix);
                            _graphics.SetClip(clip, CombineMode.Replace);
                        }
                }
                var points = vObject.ControlPoints;
                draw(points.Length == 0 ? Gdi.RectangleF.Empty
                    : Gdi.RectangleF.FromLTRB(points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y)));
                _graphics.Restore(state);
            }

            private void StrokePath(GraphicsPath path, Color color, float width, float opacity, float[] dash)
            {
                using (var pen = CreatePen(color, width, opacity, dash))
                    _graphics.DrawPath(pen, path);
            }

            private void StrokeLine(Math.PointF from, Math.PointF to, Color color, float width, float opacity, float[] dash)
            {
                using (var pen = CreatePen(color, width, opacity, dash))
                    _graphics.DrawLine(pen, from.ToPointF(), to.ToPointF());
            }

            private Pen CreatePen(Color color, float width, float opacity, float[] dash)
            {
                var pen = new Pen(_renderer.ToGdiColor(color, opacity), width);
                if (dash != null && width > 0 && dash.All(d => d > 0))
                    pen.DashPattern = dash.Select(d => d / width).ToArray();
                return pen;
            }
        }
    }

    /// <summary>Draws a texture or spot-colour container: every colour becomes the texture (or black ink when there is none), keeping its alpha.</summary>
    public class TextureContainerRenderer : Renderer
    {
        private readonly Func<Bitmap> _getTexture;

        public TextureContainerRenderer(Func<Bitmap> getTexture)
        {
            _getTexture = getTexture;
        }

        protected override Gdi.Color ToGdiColor(Color color, float opacity)
        {
            return Gdi.Color.FromArgb(ToRgb(color, opacity).A, 0, 0, 0);
        }

        protected override Brush CreateBrush(Color color, float opacity)
        {
            var texture = _getTexture?.Invoke();
            if (texture == null)
                return base.CreateBrush(color, opacity);
            using (texture)
            using (var image = ToGdiImage(texture))
                return new TextureBrush(image);
        }
    }

    /// <summary>Renders single text objects to PNG files in the file cache.</summary>
    public static class TextRenderer
    {
        /// <summary>Draws the text object's bounds at the resolution; a font that is not installed cannot be loaded (ArgumentException).
        /// Glyph coverage is not checked: hasMissedGlyphs is false.</summary>
        public static string RenderToFile(BaseTextVObject textVObject, float dpi, out bool? hasMissedGlyphs)
        {
            if (textVObject == null)
                throw new ArgumentNullException(nameof(textVObject));

            if (FontService.FindSuitableFont(textVObject.Font.PostScriptName) == null)
                throw new ArgumentException(string.Format(Localization.FontNotFound, textVObject.Font.PostScriptName));
            hasMissedGlyphs = false;
            var bounds = textVObject.Bounds;
            var canvas = new CanvasSlim(null) { WorkspaceWidth = bounds.Right, WorkspaceHeight = bounds.Bottom };
            var layer = new Layer();
            layer.VObjects.Add(textVObject);
            canvas.Layers.Add(layer);

            var renderer = new Renderer();
            using (var image = renderer.Render(canvas, dpi, null, true))
            using (var stream = new MemoryStream())
            {
                var scale = dpi / 72f;
                var area = Gdi.Rectangle.FromLTRB((int)(bounds.Left * scale), (int)(bounds.Top * scale),
                    System.Math.Max((int)(bounds.Left * scale) + 1, (int)System.Math.Ceiling(bounds.Right * scale)),
                    System.Math.Max((int)(bounds.Top * scale) + 1, (int)System.Math.Ceiling(bounds.Bottom * scale)));
                area.Intersect(new Gdi.Rectangle(0, 0, image.Width, image.Height));
                using (var cropped = image.Clone(area, image.PixelFormat))
                    cropped.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                return Configuration.FileCache.AddFile("png", stream, true);
            }
        }
    }

    /// <summary>Text measuring and the System.Drawing font of a text object.</summary>
    internal static class TextMeasurer
    {
        /// <summary>Size of the text in points.</summary>
        public static SizeF Measure(string text, FontSettings fontSettings, float tracking, float leading)
        {
            using (var image = new Gdi.Bitmap(1, 1))
            using (var graphics = Gdi.Graphics.FromImage(image))
            using (var font = CreateFont(fontSettings, fontSettings.Size, false))
            using (var format = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormatFlags.NoWrap })
            {
                graphics.PageUnit = GraphicsUnit.Pixel;
                var size = graphics.MeasureString(string.IsNullOrEmpty(text) ? " " : text, font, PointF.Empty, format);
                var lines = string.IsNullOrEmpty(text) ? 1 : text.Split('\n').Length;
                size.Width += tracking / 1000f * fontSettings.Size * System.Math.Max(0, (text?.Length ?? 0) - 1);
                if (leading > 0)
                    size.Height = leading * lines;
                return size;
            }
        }

        /// <summary>The height from the top of a line to its baseline, in points.</summary>
        public static float GetAscent(FontSettings fontSettings)
        {
            using (var font = CreateFont(fontSettings, fontSettings.Size, false))
            {
                var family = font.FontFamily;
                return font.Size * family.GetCellAscent(font.Style) / family.GetEmHeight(font.Style);
            }
        }

        /// <summary>A font whose size unit is one point of the page (graphics scaled to points draw it right).</summary>
        public static Font CreateFont(FontSettings fontSettings, float size, bool underline)
        {
            var data = FontService.FindSuitableFont(fontSettings.PostScriptName) ??
                       FontService.FindSuitableFont(fontSettings.Family);
            var style = (fontSettings.FauxBold || (data?.Style ?? "").IndexOf("bold", StringComparison.OrdinalIgnoreCase) >= 0 ? FontStyle.Bold : FontStyle.Regular) |
                        (fontSettings.FauxItalic || (data?.Style ?? "").IndexOf("italic", StringComparison.OrdinalIgnoreCase) >= 0 ? FontStyle.Italic : FontStyle.Regular) |
                        (underline ? FontStyle.Underline : FontStyle.Regular);
            size = System.Math.Max(0.1f, size);

            var family = GetFamily(data);
            try
            {
                return new Font(family, size, style, GraphicsUnit.Pixel);
            }
            catch (ArgumentException)
            {
                return new Font(family.IsStyleAvailable(FontStyle.Regular) ? family : FontFamily.GenericSansSerif, size, FontStyle.Regular, GraphicsUnit.Pixel);
            }
        }

        /// <summary>The family by name: fontconfig holds the system's fonts and the application's (Configuration.ScanFolder hands them on).</summary>
        private static FontFamily GetFamily(FontData data)
        {
            if (data == null)
                return FontFamily.GenericSansSerif;
            try
            {
                return new FontFamily(data.Family);
            }
            catch (ArgumentException)
            {
                return FontFamily.GenericSansSerif;
            }
        }
    }
}
