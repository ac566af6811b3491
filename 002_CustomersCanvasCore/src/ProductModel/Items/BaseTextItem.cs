/*
 * Holds the text, font, styling and text-editing permissions of a text item, and keeps its
 * transform in step with a vector object. When the item's Transform changes, the part of the
 * change beyond the recorded ActualAngle is put on a vector object and passed to the subclass's
 * ApplyTransform. The transform that hook leaves on the vector object is copied back, with the
 * full angle restored. TextPermissions is hooked to the same OnPermissionsChanged handler as the
 * base permissions, through the constructor, the property setter and the subscribe/unsubscribe
 * overrides. Equality compares the styling fields with small float tolerances, and the hash
 * combines the same fields.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;
using TransformUtils = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils;
using Color = Aurigma.GraphicsMill.Color;

namespace CustomersCanvas.Core.ProductModel.Items
{
    using FontSettings = Aurigma.GraphicsMill.AjaxControls.VectorObjects.FontSettings;

    public abstract class BaseTextItem : ContentItem
    {
        /// <summary>
        /// A named piece of text. It defines no Equals override, so the SequenceEqual over Values
        /// in Equals compares these entries by reference.
        /// </summary>
        public class BaseTextValue
        {
            public string Name;
            public string Text;
        }

        /// <summary>
        /// Delegates to the full constructor with "ArialMT" at size 10.
        /// </summary>
        protected BaseTextItem(string text) : this(text, "ArialMT", 10)
        {
        }

        /// <summary>
        /// Starts at 1 and takes part in both Equals and GetHashCode like the other styling fields.
        /// </summary>
        public float PreviewScale { get; set; } = 1f;

        /// <summary>
        /// Backing field for OriginalText; the getter turns a stored null into "".
        /// </summary>
        private string _originalText = "";

        /// <summary>
        /// Sets the defaults: black color, horizontal and vertical scales of 1, and a fresh
        /// TextPermissions whose changes go to OnPermissionsChanged.
        /// </summary>
        protected BaseTextItem(string text, string fontPostScriptName, float fontSize)
        {
            Text = text;

            Font = new FontSettings
            {
                PostScriptName = fontPostScriptName,
                Size = fontSize
            };

            Color = RgbColor.Black;

            HorizontalScale = 1;
            VerticalScale = 1;

            _textPermissions = new TextPermissions();
            _textPermissions.PropertyChanged += OnPermissionsChanged;

            // The item-level defaults below are written while _ignorePermissionsChange is true,
            // and the flag is cleared right after, so only these constructor writes run with it
            // raised.
            _ignorePermissionsChange = true;
            ItemPermissions.AllowRemoveOnLayoutChange = true;
            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
            ShapePermissions.AllowChangeFillColor = false;
            _ignorePermissionsChange = false;
        }

        public string Text { get; set; }

        public FontSettings Font { get; set; }

        /// <summary>
        /// Gets or sets a value of text alignment. Default value is TextAlignment.left.
        /// </summary>
        public TextAlignment Alignment { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether text underlined or not. Default value is false.
        /// </summary>
        public bool Underline { get; set; }

        public Color Color { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates tracking of the text. Default value is 0.
        /// </summary>
        public float Tracking { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates leading of the text. Default value is 0.
        /// </summary>
        public float Leading { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates horizontal scale of the text. Default value is 1.
        /// </summary>
        public float HorizontalScale { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates vertical scale of the text. Default value is 1.
        /// </summary>
        public float VerticalScale { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether Text has rtf markup. 
        /// </summary>
        public bool IsRichText { get; set; }

        /// <summary>
        /// Rotation already applied to the text. Transform_TransformChanged subtracts it from the
        /// current Transform angle to tell a rotation-only change from one that must go through
        /// ApplyTransform.
        /// </summary>
        public double ActualAngle { get; set; }

        public bool CheckTextCrop { get; set; }

        public bool OverlapLinesEnabled { get; set; }

        [JsonConverter(typeof(StrokeSettingsConverter))]
        public BaseTextVObject.StrokeSettings? Stroke { get; set; }

        [JsonConverter(typeof(ShadowSettingsConverter))]
        public BaseTextVObject.ShadowSettings? Shadow { get; set; }

        [JsonIgnore]
        public override RectangleF SourceRectangle
        {
            // Reads return the transformed rectangle, not the value stored by the setter, which
            // only forwards to the base. Writing a rectangle and reading it back can therefore
            // give different values.
            get
            {
                return GetTransformedRectangle().ToRectangleF();
            }
            set
            {
                base.SourceRectangle = value;
            }
        }

        /// <summary>
        /// TypeNameHandling.None stops Json.NET from writing type names for the entries of this
        /// collection.
        /// </summary>
        [JsonPropertyAttribute(TypeNameHandling = TypeNameHandling.None)]
        public IEnumerable<InStringPlaceholder> Placeholders = Enumerable.Empty<InStringPlaceholder>();

        [JsonPropertyAttribute(TypeNameHandling = TypeNameHandling.None)]
        public IEnumerable<BaseTextValue> Values = Enumerable.Empty<BaseTextValue>();

        [JsonIgnore]
        public override Path SourcePath { get; set; }

        /// <summary>
        /// Subclass hook called by Transform_TransformChanged with a vector object that carries the
        /// pending transform. Whatever transform it leaves on vObject is copied back into this
        /// item's Transform.
        /// </summary>
        protected internal abstract void ApplyTransform(VObject vObject);

        TextPermissions _textPermissions;
        public TextPermissions TextPermissions
        {
            get { return _textPermissions; }
            set
            {
                // A null value throws. The handler is moved from the old object to the new one,
                // then OnPermissionsChanged(null, null) runs once so that the replacement is
                // handled like a change.
                if (value == null) throw new ArgumentNullException("TextPermissions cannot be null");
                _textPermissions.PropertyChanged -= OnPermissionsChanged;
                _textPermissions = value;
                _textPermissions.PropertyChanged += OnPermissionsChanged;
                OnPermissionsChanged(null, null);
            }
        }

        public override void ApplyPermissionsConstrain()
        {
            base.ApplyPermissionsConstrain();

            ItemPermissions.ItemToolbarPermissions.ShowSelectButton = false;
            // The edit-button constraint is forced to false when text may not be changed, and is
            // set to null otherwise.
            ItemPermissions.ItemToolbarPermissions.ShowEditButtonConstraint = !TextPermissions.AllowChangeText ? (bool?)false : null;
            // When the render type is not normal, font color, shadow and stroke edits are turned
            // off as well.
            if (IsRenderTypeIsNormal) return;
            TextPermissions.AllowChangeFontColor = false;
            TextPermissions.AllowChangeShadow = false;
            TextPermissions.AllowChangeStroke = false;
        }

        protected override void SubscribeToPermissionChanged()
        {
            base.SubscribeToPermissionChanged();
            // Pairs with UnsubscribeFromPermissionChanged, which removes the same handler. Calls
            // should stay paired so the handler is not attached twice.
            _textPermissions.PropertyChanged += OnPermissionsChanged;

        }

        protected override void UnsubscribeFromPermissionChanged()
        {
            base.UnsubscribeFromPermissionChanged();
            _textPermissions.PropertyChanged -= OnPermissionsChanged;
        }

        /// <summary>
        /// Gets or sets value indicates the TextItem was created from TextplaceholderItem 
        /// </summary>
        public bool IsTextPlaceholder { get; set; }

        /// <summary>
        /// Gets original text of the item
        /// </summary>
        public string OriginalText
        {
            get { return _originalText ?? ""; }
            set { _originalText = value; }
        }

        /// <summary>
        /// Runs the base handling first, then works only on the part of the transform that goes
        /// beyond the angle already recorded in ActualAngle.
        /// </summary>
        protected internal override void Transform_TransformChanged(object sender, EventArgs e)
        {
            base.Transform_TransformChanged(sender, e);
            // Save text rotation angle to avoid redundant transform on text rotating
            var transform = Transform.Clone();
            // Subtracting ActualAngle from the clone's angle leaves only what changed beyond the
            // recorded rotation.
            transform.Update(angle: transform.Angle - ActualAngle);
            // Example: with ActualAngle 30 and a Transform that is only rotated to 30, the
            // remainder is empty, so the method returns and ApplyTransform is not called.
            if (transform.IsEmpty) return;

            // The full angle is saved before Clear so that it can be put back on top of the
            // transform copied from vObject.
            var angle = Transform.Angle;
            Transform.Clear(false);
            var vObject = GetCorrespondingVObject(true);
            // The vector object gets the remainder only, not the whole transform.
            vObject.Transform = transform;
            ApplyTransform(vObject);
            Transform.Copy(vObject.Transform);
            Transform.Update(angle: angle);
            // Example: a rotation from 30 to 45 together with another change leaves a remainder
            // with angle 15. It is applied, the angle is reset to 45, and ActualAngle becomes 45,
            // so a later rotation-only change returns early.
            ActualAngle = Transform.Angle;
        }

        public override void SetColorProfile(ColorProfile colorProfile)
        {
            base.SetColorProfile(colorProfile);
            // A null Color skips all profile changes, including those for Stroke and Shadow.
            if (Color != null)
            {
                // The profile is applied only when it is being cleared (null) or its color space
                // matches Color. Stroke and Shadow colors follow inside this branch, so Color's
                // check decides for them too.
                if (colorProfile == null || Color.ColorSpace == colorProfile.ColorSpace)
                {
                    Color.Profile = colorProfile;
                    if (Stroke.HasValue)
                    {
                        Stroke.Value.Color.Profile = colorProfile;
                    }

                    if (Shadow.HasValue)
                    {
                        Shadow.Value.Color.Profile = colorProfile;
                    }
                }
            }
        }

        /// <summary>
        /// Every field must match. ActualAngle, Tracking, Leading, both scales and PreviewScale
        /// match within 0.0001, and Values and Placeholders must match element by element in the
        /// same order.
        /// </summary>
        protected bool Equals(BaseTextItem other)
        {
            var baseEqual = base.Equals(other);
            var angleEquals = TransformUtils.EqualsOfFloatNumbers(ActualAngle, other.ActualAngle, 0.0001);
            var transformEquals = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Transform.AreEqualValues(Transform, other.Transform);
            var underlineEquals = Underline.Equals(other.Underline);
            var textEquals = string.Equals(Text, other.Text);
            var fontEquals = Font.Equals(other.Font);
            var colorEquals = Utils.EqualsOfColor(Color, other.Color);
            var colorPermissionsEquals = Equals(TextPermissions, other.TextPermissions);
            var alignmentEquals = Alignment == other.Alignment;
            var isRichTextEquals = IsRichText == other.IsRichText;
            var valuesEquals = Values.SequenceEqual(other.Values);
            var originalTextEquals = string.Equals(OriginalText, other.OriginalText);
            var placeholdersEquals = Placeholders.SequenceEqual(other.Placeholders);
            var trackingEquals = TransformUtils.EqualsOfFloatNumbers(Tracking, other.Tracking, 0.0001);
            var leadingEquals = TransformUtils.EqualsOfFloatNumbers(Leading, other.Leading, 0.0001);
            var horizontalScaleEquals = TransformUtils.EqualsOfFloatNumbers(HorizontalScale, other.HorizontalScale, 0.0001);
            var verticalScaleEquals = TransformUtils.EqualsOfFloatNumbers(VerticalScale, other.VerticalScale, 0.0001);
            var previewScaleEquals = TransformUtils.EqualsOfFloatNumbers(PreviewScale, other.PreviewScale, 0.0001);
            var isTextPlaceholderEquals = IsTextPlaceholder == other.IsTextPlaceholder;
            var strokeEquals = Nullable.Equals(Stroke, other.Stroke);
            var shadowEquals = Nullable.Equals(Shadow, other.Shadow);
            return baseEqual && angleEquals && transformEquals && underlineEquals &&
                textEquals && fontEquals && colorEquals && colorPermissionsEquals && alignmentEquals &&
                isRichTextEquals && valuesEquals && originalTextEquals && placeholdersEquals && trackingEquals &&
                leadingEquals && horizontalScaleEquals && verticalScaleEquals &&
                previewScaleEquals && isTextPlaceholderEquals & strokeEquals & shadowEquals;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (this == obj) return true;
            // The runtime types must be identical, so an instance of one subclass never equals an
            // instance of another.
            if (obj.GetType() != GetType()) return false;
            return Equals((BaseTextItem)obj);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value by 397 and XORs in the next field's hash, and
            // unchecked lets the multiplication wrap on overflow instead of throwing.
            unchecked
            {
                var result = base.GetHashCode();
                result = (result * 397) ^ (Text != null ? Text.GetHashCode() : 0);
                result = (result * 397) ^ Font.GetHashCode();
                result = (result * 397) ^ (int)Alignment;
                result = (result * 397) ^ Underline.GetHashCode();
                result = (result * 397) ^ Color.GetHashCode();
                result = (result * 397) ^ Tracking.GetHashCode();
                result = (result * 397) ^ Leading.GetHashCode();
                result = (result * 397) ^ HorizontalScale.GetHashCode();
                result = (result * 397) ^ VerticalScale.GetHashCode();
                result = (result * 397) ^ PreviewScale.GetHashCode();
                result = (result * 397) ^ IsRichText.GetHashCode();
                result = (result * 397) ^ ActualAngle.GetHashCode();
                result = (result * 397) ^ (Stroke.HasValue ? Stroke.GetHashCode() : 0);
                result = (result * 397) ^ (Shadow.HasValue ? Shadow.GetHashCode() : 0);
                result = (result * 397) ^ (_textPermissions != null ? _textPermissions.GetHashCode() : 0);
                result = (result * 397) ^ IsTextPlaceholder.GetHashCode();
                result = (result * 397) ^ (OriginalText != null ? OriginalText.GetHashCode() : 0);
                // Values and then Placeholders are folded in, in order; null entries add 0.
                result = Values.Aggregate(result, (current, value) => (current * 397) ^ (value != null ? value.GetHashCode() : 0));
                result = Placeholders.Aggregate(result, (current, placeholder) => (current * 397) ^ (placeholder?.GetHashCode() ?? 0));
                return result;
            }
        }

        public int? MaxLineLength { get; set; }

        /// <summary>
        /// Virtual, so subclasses can replace this property.
        /// </summary>
        public virtual int? MaxLineCount { get; set; }
    }
}
