/*
 * Provides a read-only upgrade step for PlainTextItem JSON, supplied to
 * ModelComponentUpgradeConverter through UpgradeAlgorithms. Its one algorithm covers versions from
 * 3.1.1 through 3.2.x and has 4.0.0 as its target version. Version matching and applying the step
 * are done by the base class.
 */
using System.Collections.Generic;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class PlainTextItemUpgradeConverter : ModelComponentUpgradeConverter
    {
        private static readonly List<UpgradeAlgorithm> _upgradeAlgorithms = new List<UpgradeAlgorithm>
        {
            new UpgradeAlgorithm(new VersionPattern("3.1.1", "3.2.*"), "4.0.0", UpgradeVersion31),
        };

        protected override List<UpgradeAlgorithm> UpgradeAlgorithms
        {
            get
            {
                return _upgradeAlgorithms;
            }
        }

        /// <summary>
        /// Renames sourceBaselineLocation to baselineLocation and moves the token unchanged. An
        /// existing baselineLocation is overwritten, and items without the old key are returned as
        /// they are.
        /// </summary>
        private static JObject UpgradeVersion31(JObject itemJObject, JsonSerializer serializer)
        {
            var sourceBaselineLocationToken = itemJObject.GetValue("sourceBaselineLocation");
            if (sourceBaselineLocationToken != null)
            {
                itemJObject.Remove("sourceBaselineLocation");
                itemJObject["baselineLocation"] = sourceBaselineLocationToken;
            }

            return itemJObject;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // CanWrite is false, so the serializer never routes writing through this converter.
            throw new System.NotSupportedException();
        }

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(PlainTextItem);
        }

        public override bool CanRead => true;

        public override bool CanWrite => false;
    }
}
