/*
 * Provides a read-only chain of upgrade steps for older PlaceholderItem JSON, supplied to
 * ModelComponentUpgradeConverter through UpgradeAlgorithms. Each entry pairs a source version or
 * version range with a target version and a function. The function edits the item JObject in place
 * and returns it. Matching, ordering and applying the steps belong to the base class, and writing
 * is disabled.
 */
using System.Collections.Generic;
using System.Drawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class PlaceholderItemUpgradeConverter : ModelComponentUpgradeConverter
    {
        private static readonly List<UpgradeAlgorithm> _upgradeAlgorithms = new List<UpgradeAlgorithm>
        {
            new UpgradeAlgorithm("3.1.*", "3.2.0", UpgradeVersion31),
            new UpgradeAlgorithm(new VersionPattern("3.2.*", "4.0.*"), "4.1.0", UpgradeVersion32),
            new UpgradeAlgorithm(new VersionPattern("4.1.0", "4.2.11"), "4.2.12", UpgradeVersion41),
            new UpgradeAlgorithm(new VersionPattern("4.3.0", "4.3.1"), "4.3.2", UpgradeVersion43),
        };

        protected override List<UpgradeAlgorithm> UpgradeAlgorithms => _upgradeAlgorithms;

        /// <summary>
        /// Wraps the old contentPermissions value as the showLocationEditor member of a new object.
        /// For example, "contentPermissions": true becomes {"showLocationEditor": true}. Items
        /// without the key are unchanged.
        /// </summary>
        private static JObject UpgradeVersion43(JObject itemJObject, JsonSerializer serializer)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (itemJObject["contentPermissions"] != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                itemJObject["contentPermissions"] = JToken.FromObject(new {showLocationEditor = itemJObject["contentPermissions"]});
            }

            return itemJObject;
        }

        /// <summary>
        /// Replaces sourceRectangle with sourcePath. The rectangle is read as a RectangleF and
        /// turned into a rectangle Path. That Path is serialized through the given serializer and
        /// its converters. Items without sourceRectangle are returned unchanged.
        /// </summary>
        private static JObject UpgradeVersion31(JObject itemJObject, JsonSerializer serializer)
        {
            var sourceRectangleToken = itemJObject.GetValue("sourceRectangle");
            if (sourceRectangleToken == null)
                return itemJObject;

            itemJObject.Remove("sourceRectangle");
            var sourceRectangle = sourceRectangleToken.ToObject<RectangleF>(serializer);
            var sourcePathJObject = JToken.FromObject(Path.CreateRectanglePath(sourceRectangle), serializer);
            itemJObject["sourcePath"] = sourcePathJObject;
            return itemJObject;
        }

        /// <summary>
        /// Copies allowedPublicSubfolder into allowedSubfolder and leaves the old key in place.
        /// </summary>
        private static JObject UpgradeVersion41(JObject itemJObject, JsonSerializer serializer)
        {
            itemJObject["allowedSubfolder"] = itemJObject["allowedPublicSubfolder"];
            return itemJObject;
        }

        /// <summary>
        /// Works inside placeholderPermissions. When that object or its showEditButton is absent,
        /// nothing changes. A false showEditButton is copied to allowEditContent, and
        /// showHandleButton is then set to true in every remaining case. For example,
        /// {"showEditButton": false} gains "allowEditContent": false and "showHandleButton": true.
        /// </summary>
        private static JObject UpgradeVersion32(JObject itemJObject, JsonSerializer serializer)
        {
            var contentPermissionsToken = itemJObject.GetValue("placeholderPermissions");
            var allowEditContentToken = contentPermissionsToken?["showEditButton"];

            if (allowEditContentToken == null)
                return itemJObject;

            if (!allowEditContentToken.ToObject<bool>())
            {
                contentPermissionsToken["allowEditContent"] = allowEditContentToken;
            }

            contentPermissionsToken["showHandleButton"] = JToken.FromObject(true);

            return itemJObject;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(PlaceholderItem);
        }

        public override bool CanRead => true;

        public override bool CanWrite => false;
    }
}
