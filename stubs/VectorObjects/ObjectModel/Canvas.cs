// Stand-in for the vector-object library: the canvas (workspace size, layers, tags) and its rendering to bitmaps and writers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Templates;
using Aurigma.GraphicsMill.Transforms;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    /// <summary>Flip and rotation applied to a rendered workspace.</summary>
    public class WorkspaceTransformParams
    {
        public FlipType FlipMode { get; set; }

        public RotationType RotateMode { get; set; }
    }

    public interface ICanvas : IDisposable
    {
        /// <summary>Workspace width in points.</summary>
        float WorkspaceWidth { get; set; }

        /// <summary>Workspace height in points.</summary>
        float WorkspaceHeight { get; set; }

        /// <summary>The resolution the content is prepared for; null when not set.</summary>
        float? TargetDpi { get; set; }

        Collection<Layer> Layers { get; }

        IDictionary<string, object> Tags { get; }

        /// <summary>Renders the printable objects of the visible layers into a new bitmap of the colour space.</summary>
        Bitmap RenderWorkspace(float dpi, ColorSpace colorSpace, Color backgroundColor = null, bool isPreview = false,
            WorkspaceTransformParams transformParams = null);

        /// <summary>Renders as above and writes the result to the writer (a new page of a PDF writer); clipPaths (named PDF boxes) are not applied.</summary>
        void RenderWorkspace(ImageWriter writer, float dpi, ColorSpace colorSpace, Color backgroundColor = null, bool isPreview = false,
            WorkspaceTransformParams transformParams = null, Tuple<string, RectangleF>[] clipPaths = null);
    }

    /// <summary>A canvas without an editor: it keeps the layers and renders them through the renderer it is given.</summary>
    public class CanvasSlim : ICanvas
    {
        private readonly ColorManagement _colorManagement;
        private readonly Func<IRenderer> _createRenderer;

        public CanvasSlim(ColorManagement colorManagement, Func<IRenderer> createRenderer = null)
        {
            _colorManagement = colorManagement;
            _createRenderer = createRenderer ?? (() => new Renderer());
            Layers = new Collection<Layer>();
            Tags = new Dictionary<string, object>();
        }

        public float WorkspaceWidth { get; set; }

        public float WorkspaceHeight { get; set; }

        public float? TargetDpi { get; set; }

        /// <summary>When true, the background is converted into the output colour space with the colour management's profile.</summary>
        public bool PrintColorManagementEnabled { get; set; }

        public Collection<Layer> Layers { get; }

        public IDictionary<string, object> Tags { get; }

        public Bitmap RenderWorkspace(float dpi, ColorSpace colorSpace, Color backgroundColor = null, bool isPreview = false,
            WorkspaceTransformParams transformParams = null)
        {
            if (PrintColorManagementEnabled && backgroundColor != null)
            {
                backgroundColor = ColorManagement.ConvertColor(_colorManagement, backgroundColor, new ColorManagement.ImageParams(
                    ColorManagement.GetPixelFormat(colorSpace), ColorManagement.GetProfile(_colorManagement, colorSpace)));
            }

            var renderer = _createRenderer() as Renderer ?? new Renderer();
            using (var image = renderer.Render(this, dpi, backgroundColor, isPreview))
            {
                Transform(image, transformParams);
                return renderer.ToBitmap(image, dpi, colorSpace, backgroundColor);
            }
        }

        public void RenderWorkspace(ImageWriter writer, float dpi, ColorSpace colorSpace, Color backgroundColor = null, bool isPreview = false,
            WorkspaceTransformParams transformParams = null, Tuple<string, RectangleF>[] clipPaths = null)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            // Each bitmap that ends a pipeline becomes a frame (a PDF page of its physical size).
            using (var bitmap = RenderWorkspace(dpi, colorSpace, backgroundColor, isPreview, transformParams))
                Pipeline.Run(bitmap + writer);
        }

        private static void Transform(System.Drawing.Bitmap image, WorkspaceTransformParams transformParams)
        {
            if (transformParams == null)
                return;

            var rotate = transformParams.RotateMode == RotationType.Rotate90 ? RotateFlipType.Rotate90FlipNone
                : transformParams.RotateMode == RotationType.Rotate180 ? RotateFlipType.Rotate180FlipNone
                : transformParams.RotateMode == RotationType.Rotate270 ? RotateFlipType.Rotate270FlipNone
                : RotateFlipType.RotateNoneFlipNone;
            if (rotate != RotateFlipType.RotateNoneFlipNone)
                image.RotateFlip(rotate);

            var flip = transformParams.FlipMode == FlipType.Horizontally ? RotateFlipType.RotateNoneFlipX
                : transformParams.FlipMode == FlipType.Vertically ? RotateFlipType.RotateNoneFlipY
                : transformParams.FlipMode == FlipType.Both ? RotateFlipType.RotateNoneFlipXY
                : RotateFlipType.RotateNoneFlipNone;
            if (flip != RotateFlipType.RotateNoneFlipNone)
                image.RotateFlip(flip);
        }

        public void Dispose()
        {
            Layers.Clear();
            Tags.Clear();
        }
    }
}
