// Stand-in for the vector-object library: the base of all vector objects and of those laid out in a rectangle.
using System;
using System.Drawing;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public abstract class VObject
    {
        private Transform _transform = new Transform();

        protected VObject()
        {
            UniqueId = Guid.NewGuid().ToString();
            Name = "";
            Opacity = 1;
            Permissions = new Permission();
        }

        public string UniqueId { get; set; }

        public string Name { get; set; }

        public bool Locked { get; set; }

        /// <summary>0 (transparent) .. 1 (opaque).</summary>
        public float Opacity { get; set; }

        public BlendMode BlendMode { get; set; }

        public Permission Permissions { get; set; }

        public TextWrappingMode TextWrappingMode { get; set; }

        /// <summary>Scale and rotation about the object's centre, then translation; a null value is taken as identity.</summary>
        public Transform Transform
        {
            get { return _transform; }
            set { _transform = value ?? new Transform(); }
        }

        public abstract void Accept(IVObjectVisitor visitor);

        /// <summary>Converts every colour of the object into the colour space; the colours get the colour management's profile of it.</summary>
        public void ConvertColorProfile(ColorManagement colorManagement, ColorSpace targetColorSpace)
        {
            var target = new ColorManagement.ImageParams(ColorManagement.GetPixelFormat(targetColorSpace),
                ColorManagement.GetProfile(colorManagement, targetColorSpace));
            ForEachColor(color => ColorManagement.ConvertColor(colorManagement, color, target));
        }

        /// <summary>Drops the ICC profiles attached to the object's colours.</summary>
        public void ClearColorProfile()
        {
            ForEachColor(color =>
            {
                if (color != null)
                    color.Profile = null;
                return color;
            });
        }

        /// <summary>Replaces each colour of the object (and of the objects it holds) with what the function returns for it.</summary>
        protected internal virtual void ForEachColor(Func<Color, Color> change)
        {
        }
    }

    public abstract class BaseRectangleVObject : VObject
    {
        /// <summary>The defining points in object coordinates, before the transform.</summary>
        public virtual PointF[] ControlPoints { get; protected set; } = new PointF[0];

        /// <summary>The untransformed rectangle the object occupies.</summary>
        protected virtual RectangleF SourceBounds
        {
            get
            {
                var points = ControlPoints;
                if (points.Length == 0)
                    return RectangleF.Empty;
                return RectangleF.FromLTRB(points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y));
            }
        }

        /// <summary>The object's rectangle after the transform; setting it changes only the transform.</summary>
        public RotatedRectangleF Rectangle
        {
            get
            {
                var source = SourceBounds;
                return new RotatedRectangleF(
                    source.X + source.Width / 2 + Transform.TranslateX,
                    source.Y + source.Height / 2 + Transform.TranslateY,
                    source.Width * Transform.ScaleX,
                    source.Height * Transform.ScaleY,
                    Transform.Angle);
            }
            set
            {
                var source = SourceBounds;
                Transform.Update(
                    scaleX: source.Width != 0 ? value.Width / source.Width : 1,
                    scaleY: source.Height != 0 ? value.Height / source.Height : 1,
                    translateX: value.CenterX - (source.X + source.Width / 2),
                    translateY: value.CenterY - (source.Y + source.Height / 2),
                    angle: value.Angle);
            }
        }

        /// <summary>Axis-aligned bounds of the transformed rectangle.</summary>
        public RectangleF Bounds
        {
            get { return Rectangle.ToRectangleF(); }
        }

        /// <summary>Rotation of the object in degrees (the transform's angle).</summary>
        public double Angle
        {
            get { return Transform.Angle; }
            set { Transform.Angle = value; }
        }

        /// <summary>The matrix from object coordinates to page coordinates.</summary>
        public System.Drawing.Drawing2D.Matrix GetTransformMatrix()
        {
            var source = SourceBounds;
            return Transform.ToMatrix(source.X + source.Width / 2, source.Y + source.Height / 2);
        }

        /// <summary>A control point mapped through the transform.</summary>
        protected PointF TransformPoint(PointF point)
        {
            var points = new[] { point.ToPointF() };
            using (var matrix = GetTransformMatrix())
                matrix.TransformPoints(points);
            return new PointF(points[0]);
        }

        protected static PointF[] ClonePoints(PointF[] points)
        {
            return points?.Select(p => p.Clone()).ToArray() ?? new PointF[0];
        }
    }
}
