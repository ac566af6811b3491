// Stand-in for the vector-object library: an object's transform (scale and rotation about its centre, then translation).
using System;
using System.Drawing.Drawing2D;
using Newtonsoft.Json;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class Transform : ICloneable
    {
        private const double Tolerance = 0.0001;

        private double _scaleX = 1;
        private double _scaleY = 1;
        private double _translateX;
        private double _translateY;
        private double _angle;
        private bool _raising;

        public Transform()
        {
        }

        public Transform(double scaleX, double scaleY, double translateX, double translateY, double angle)
        {
            _scaleX = scaleX;
            _scaleY = scaleY;
            _translateX = translateX;
            _translateY = translateY;
            _angle = angle;
        }

        /// <summary>Raised after a change. Changes made by a handler while it runs raise no nested event.</summary>
        public event EventHandler TransformChanged;

        public double ScaleX
        {
            get { return _scaleX; }
            set { Update(scaleX: value); }
        }

        public double ScaleY
        {
            get { return _scaleY; }
            set { Update(scaleY: value); }
        }

        public double TranslateX
        {
            get { return _translateX; }
            set { Update(translateX: value); }
        }

        public double TranslateY
        {
            get { return _translateY; }
            set { Update(translateY: value); }
        }

        /// <summary>Rotation in degrees about the object's centre (clockwise on a y-down page).</summary>
        public double Angle
        {
            get { return _angle; }
            set { Update(angle: value); }
        }

        [JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                return Utils.EqualsOfFloatNumbers(_scaleX, 1, Tolerance) && Utils.EqualsOfFloatNumbers(_scaleY, 1, Tolerance) &&
                       Utils.EqualsOfFloatNumbers(_translateX, 0, Tolerance) && Utils.EqualsOfFloatNumbers(_translateY, 0, Tolerance) &&
                       Utils.EqualsOfFloatNumbers(Utils.NormalizeAngle(_angle + 180) - 180, 0, Tolerance);
            }
        }

        /// <summary>Sets the given values at once and raises one TransformChanged when something changed.</summary>
        public void Update(double? scaleX = null, double? scaleY = null, double? translateX = null, double? translateY = null,
            double? angle = null, bool raiseEvent = true)
        {
            var changed = false;
            Set(ref _scaleX, scaleX, ref changed);
            Set(ref _scaleY, scaleY, ref changed);
            Set(ref _translateX, translateX, ref changed);
            Set(ref _translateY, translateY, ref changed);
            Set(ref _angle, angle, ref changed);
            if (changed && raiseEvent)
                OnTransformChanged();
        }

        private static void Set(ref double field, double? value, ref bool changed)
        {
            if (value.HasValue && !field.Equals(value.Value))
            {
                field = value.Value;
                changed = true;
            }
        }

        public void Translate(double dx, double dy)
        {
            Update(translateX: _translateX + dx, translateY: _translateY + dy);
        }

        public void Scale(double scaleX, double scaleY)
        {
            Update(scaleX: _scaleX * scaleX, scaleY: _scaleY * scaleY);
        }

        public void Rotate(double angle)
        {
            Update(angle: _angle + angle);
        }

        /// <summary>Resets to identity.</summary>
        public void Clear(bool raiseEvent = true)
        {
            Update(1, 1, 0, 0, 0, raiseEvent);
        }

        /// <summary>Takes the values of another transform (its event handlers stay where they are).</summary>
        public void Copy(Transform source, bool raiseEvent = true)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            Update(source._scaleX, source._scaleY, source._translateX, source._translateY, source._angle, raiseEvent);
        }

        public Transform Clone()
        {
            return new Transform(_scaleX, _scaleY, _translateX, _translateY, _angle);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>The matrix that maps an object whose centre is (centerX, centerY): scale and rotate about the centre, then translate.</summary>
        public Matrix ToMatrix(float centerX, float centerY)
        {
            var matrix = new Matrix();
            matrix.Translate((float)_translateX, (float)_translateY);
            matrix.Translate(centerX, centerY);
            matrix.Rotate((float)_angle);
            matrix.Scale((float)_scaleX, (float)_scaleY);
            matrix.Translate(-centerX, -centerY);
            return matrix;
        }

        public static bool AreEqualValues(Transform first, Transform second, double tolerance = Tolerance)
        {
            if (ReferenceEquals(first, second))
                return true;
            if (first == null || second == null)
                return false;

            return Utils.EqualsOfFloatNumbers(first._scaleX, second._scaleX, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first._scaleY, second._scaleY, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first._translateX, second._translateX, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first._translateY, second._translateY, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first._angle, second._angle, tolerance);
        }

        protected virtual void OnTransformChanged()
        {
            if (_raising)
                return;
            _raising = true;
            try
            {
                TransformChanged?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                _raising = false;
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "scale ({0}, {1}), translate ({2}, {3}), angle {4}", _scaleX, _scaleY, _translateX, _translateY, _angle);
        }
    }
}
