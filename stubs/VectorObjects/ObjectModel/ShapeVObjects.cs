// Stand-in for the vector-object library: shapes (path, rectangle, ellipse) and the content kinds built on the rectangle.
using System;
using System.Collections.Generic;
using System.Drawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class ShapeVObject : BaseRectangleVObject
    {
        private Path _path;

        public ShapeVObject(Path path)
        {
            Path = path;
            BorderWidth = 1;
            BorderColor = RgbColor.Black;
            FillColor = RgbColor.Transparent;
            AltBorderColor = RgbColor.Transparent;
        }

        /// <summary>The outline in object coordinates, before the transform.</summary>
        public Path Path
        {
            get { return _path; }
            set { _path = value ?? new Path(); }
        }

        public float BorderWidth { get; set; }

        /// <summary>True keeps the border width on screen when the object is scaled.</summary>
        public bool FixedBorderWidth { get; set; }

        public Color BorderColor { get; set; }

        /// <summary>The colour of the gaps of a dashed border.</summary>
        public Color AltBorderColor { get; set; }

        public Color FillColor { get; set; }

        /// <summary>Dash pattern of the border (dash, gap lengths); null draws a solid border.</summary>
        public float[] Dash { get; set; }

        public override PointF[] ControlPoints
        {
            get
            {
                var bounds = SourceBounds;
                return new[] { new PointF(bounds.Left, bounds.Top), new PointF(bounds.Right, bounds.Bottom) };
            }
        }

        protected override RectangleF SourceBounds
        {
            get { return Path.IsEmpty ? RectangleF.Empty : Path.GetBounds(); }
        }

        /// <summary>A copy of the outline mapped through the transform.</summary>
        public Path GetTransformedPath()
        {
            var result = (Path)Path.Clone();
            using (var matrix = GetTransformMatrix())
                result.ApplyTransform(matrix);
            return result;
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }

        protected internal override void ForEachColor(Func<Color, Color> change)
        {
            BorderColor = change(BorderColor);
            AltBorderColor = change(AltBorderColor);
            FillColor = change(FillColor);
        }
    }

    public class RectangleVObject : ShapeVObject
    {
        public RectangleVObject(RectangleF rectangle)
            : base(Path.CreateRectanglePath(rectangle))
        {
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    public class EllipseVObject : ShapeVObject
    {
        public EllipseVObject(RectangleF rectangle)
            : base(Path.CreateEllipsePath(rectangle))
        {
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    /// <summary>An object that can be the content of a placeholder (images and texts).</summary>
    public abstract class ContentVObject : RectangleVObject
    {
        protected ContentVObject(RectangleF rectangle)
            : base(rectangle)
        {
            BorderWidth = 0;
            FillColor = RgbColor.Transparent;
            MaskOpacity = 0.45;
        }

        public bool IsBarcode { get; set; }

        /// <summary>Opacity of the part outside the placeholder while the content is edited.</summary>
        public double MaskOpacity { get; set; }
    }

    public class PlaceholderVObject : ShapeVObject
    {
        public PlaceholderVObject(ContentVObject content, Path path, float angle)
            : base(path)
        {
            Content = content;
            Transform.Angle = angle;
            BorderWidth = 0;
            FillColor = RgbColor.Transparent;
        }

        public ContentVObject Content { get; set; }

        /// <summary>Frames drawn above the content.</summary>
        public List<ContentVObject> TopFrames { get; set; }

        /// <summary>Frames drawn below the content.</summary>
        public List<ContentVObject> BottomFrames { get; set; }

        /// <summary>The content is a stub shown until the user puts their own.</summary>
        public bool IsStubContent { get; set; }

        /// <summary>True makes the content cover the placeholder, false fits it inside.</summary>
        public bool IsCoverMode { get; set; }

        public bool FixedStubContentSize { get; set; }

        protected internal override void ForEachColor(Func<Color, Color> change)
        {
            base.ForEachColor(change);
            Content?.ForEachColor(change);
            BottomFrames?.ForEach(frame => frame.ForEachColor(change));
            TopFrames?.ForEach(frame => frame.ForEachColor(change));
        }

        /// <summary>Runs the action on the content and on every frame.</summary>
        public void UpdateContentAndFrames(Action<VObject> update)
        {
            if (update == null)
                throw new ArgumentNullException(nameof(update));
            if (Content != null)
                update(Content);
            BottomFrames?.ForEach(update);
            TopFrames?.ForEach(update);
        }

        public override void Accept(IVObjectVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
