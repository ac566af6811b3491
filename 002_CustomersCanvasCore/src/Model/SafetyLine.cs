using System;
using JetBrains.Annotations;
using System.Drawing;
using Aurigma.GraphicsMill;
using CustomersCanvas.Core.Convert;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CustomersCanvas.Core.Model
{
    /// <summary>
    /// Represents a safety line on product surface. 
    /// </summary>
    public class SafetyLine
    {
        /// <summary>
        /// Fallback used whenever Margin is null; the implicit float conversion turns it into 10 on
        /// every side.
        /// </summary>
        private const float _defaultMargin = 10;

        /// <summary>
        /// A name of the safety line.
        /// </summary>
        public string Name = "";

        /// <summary>
        /// Bleed margin. 
        /// </summary>
        public Margin Margin;

        #region Deprecated properties

        /// <summary>
        /// Gets or sets the left/right margin.
        /// </summary>
        /// <remarks>The property is remain for backward compatibility. 
        /// Do not use it in the new applications.</remarks>
        [Obsolete]
        public float? LeftRightMargin
        {
            // Write-only, for older input that set margins per axis; the value is read back only
            // through Margin.
            set
            {
                // A null value leaves the current Margin as it is.
                if (!value.HasValue)
                    return;

                // Normalize must run first so that Margin.Top and Margin.Bottom can be read when
                // Margin is null. For example, a null Margin set to 5 becomes (5, 10, 5, 10).
                Normalize();
                var lrMargin = value.Value;
                Margin = new Margin(lrMargin, Margin.Top, lrMargin, Margin.Bottom);
            }
        }

        /// <summary>
        /// Gets or sets the top/bottom margin.
        /// </summary>
        /// <remarks>The property is remain for backward compatibility.
        /// Do not use it in the new applications.</remarks>
        [Obsolete]
        public float? TopBottomMargin
        {
            set
            {
                if (!value.HasValue)
                    return;

                // Same order as LeftRightMargin: a null Margin becomes (10, 5, 10, 5) for a value
                // of 5.
                Normalize();
                var tbMargin = value.Value;
                Margin = new Margin(Margin.Left, tbMargin, Margin.Right, tbMargin);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the border radius.
        /// </summary>
        public string BorderRadius;

        /// <summary>
        /// Gets or sets the preview color.
        /// </summary>
        public RgbColor Color = RgbColor.White;

        /// <summary>
        /// Gets or sets the alternative border color used to improve line visibility.
        /// </summary>
        public RgbColor AltColor = RgbColor.Black;

        /// <summary>
        /// Gets or sets the line step size.
        /// </summary>
        public float StepPx = 10;

        /// <summary>
        /// Gets or sets the line width.
        /// </summary>
        public float WidthPx = 1;

        /// <summary>
        /// Gets or sets the box that will be used to calculate line bounds when producing PDF.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PdfBox? PdfBox = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="SafetyLine"/> class.
        /// </summary>
        public SafetyLine()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafetyLine"/> class.
        /// </summary>
        /// <param name="name">The safety line name.</param>
        /// <param name="margin">A bleed margin.</param>
        /// <param name="color">The preview color.</param>
        /// <param name="altColor">TThe alternative border color used to improve line visibility.</param>
        /// <param name="stepPx">The line step size.</param>
		/// <param name="widthPx">The line width in pixels.</param>
        /// <param name="leftRightMargin">Left/right margin.</param>
        /// <param name="topBottomMargin">Top/bottom margin.</param>
        /// <param name="borderRadius">The border radius of safety line bounds.</param>
        public SafetyLine([NotNull] string name, float margin, RgbColor color, RgbColor altColor, float stepPx, float widthPx, float? leftRightMargin = null, float? topBottomMargin = null, string borderRadius = null)
        {
            Name = name;
            // An axis override replaces the common margin only on its own axis. For example,
            // margin 3 with leftRightMargin 5 gives (5, 3, 5, 3). PdfBox is not set here and stays
            // null.
            Margin = new Margin(leftRightMargin ?? margin, topBottomMargin ?? margin);
            Color = color;
            AltColor = altColor;
            StepPx = stepPx;
            WidthPx = widthPx;
            BorderRadius = borderRadius;
        }

        /// <summary>
        /// Normalize entity fields.
        /// </summary>
        /// <remarks>Should be carefully implemented to prevent non-backward compatibility.</remarks>
        public void Normalize()
        {
            // Only fills a missing Margin and never changes one that is already set.
            if (Margin == null)
                Margin = _defaultMargin;
        }

        /// <summary>
        /// Merges two safety lines to one.
        /// </summary>
        /// <param name="other">The other safety line to merge with.</param>
        public void Merge([NotNull] SafetyLine other, bool mergeMargin = false)
        {
            // Margin is copied only when asked, and a null one from the other line becomes the
            // default instead of null. Both lines then hold the same Margin instance, so Inflate
            // on one shows in the other. Name is never copied.
            if (mergeMargin)
                Margin = other.Margin ?? _defaultMargin;

            Color = other.Color;
            AltColor = other.AltColor;
            StepPx = other.StepPx;
            WidthPx = other.WidthPx;
            BorderRadius = other.BorderRadius;
            PdfBox = other.PdfBox;
        }

        /// <summary>
        /// Gets the safety line rectangle.
        /// </summary>
        /// <param name="bounds">The base rectangle. Top-left corner of the rectangle is considered as zero point.</param>
        /// <returns>The safety line rectangle.</returns>
        internal RectangleF GetRectangle(RectangleF bounds)
        {
            // This call can assign the default Margin to this line. For example, bounds (0, 0,
            // 100, 50) with margin 10 give LTRB (10, 10, 90, 40).
            Normalize();
            return RectangleF.FromLTRB(
                bounds.Left + Margin.Left,
                bounds.Top + Margin.Top,
                bounds.Right - Margin.Right,
                bounds.Bottom - Margin.Bottom);
        }

        /// <summary>
        /// Returns null when no BorderRadius is given. Radii are converted against the inset safety
        /// rectangle, not the outer bounds.
        /// </summary>
        internal SizeF[] GetCornerRadiuses(RectangleF bounds, float dpi)
        {
            if (!String.IsNullOrEmpty(BorderRadius))
                return (new CornerRadiusConverter(GetRectangle(bounds), dpi)).Convert(BorderRadius);
            
            return null;
        }

        /// <summary>
        /// Name and BorderRadius are compared ordinally and case-sensitively, floats with the
        /// library tolerance, and colours through EqualsOfColor.
        /// </summary>
        protected bool Equals(SafetyLine other)
        {
            var equalsOfName = string.Equals(Name, other.Name);
            var equalsOfMargin = Equals(Margin, other.Margin);
            var equalsOfColor = Utils.EqualsOfColor(Color, other.Color);
            var equalsOfAltColor = Utils.EqualsOfColor(AltColor, other.AltColor);
            var equalsOfStepPx = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(StepPx, other.StepPx);
            var equalsOfWidthPx = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils.EqualsOfFloatNumbers(WidthPx, other.WidthPx);
            var equalsOfBorderRadius = String.Equals(BorderRadius, other.BorderRadius);
            var equalsOfPdfBox = Nullable.Equals(PdfBox, other.PdfBox);
            
            return equalsOfName && equalsOfMargin && equalsOfColor && equalsOfAltColor
                && equalsOfStepPx && equalsOfWidthPx && equalsOfBorderRadius && equalsOfPdfBox;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            
            // The runtime types must match exactly, so an instance of a derived type never equals
            // a plain SafetyLine.
            return obj.GetType() == GetType() && Equals((SafetyLine)obj);
        }

        public override int GetHashCode()
        {
            // Overflow from the 397 multiplications wraps instead of throwing in checked builds.
            unchecked
            {
                var hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (Margin != null ? (hashCode*397) ^ Margin.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Color.GetHashCode();
                hashCode = (hashCode*397) ^ AltColor.GetHashCode();
                hashCode = (hashCode*397) ^ StepPx.GetHashCode();
                hashCode = (hashCode*397) ^ WidthPx.GetHashCode();
                hashCode = (BorderRadius != null ? (hashCode * 397) ^ BorderRadius.GetHashCode() : 0);
                hashCode = (PdfBox != null ? (hashCode * 397) ^ PdfBox.GetHashCode() : 0);

                return hashCode;
            }
        }
    }
}
