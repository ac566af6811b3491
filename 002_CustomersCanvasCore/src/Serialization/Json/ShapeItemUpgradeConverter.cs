/*
 * Upgrades stored shape item JSON from the 3.1 format to 3.2.0 during deserialization. The single
 * upgrade step renames the permissions key and turns string colors into color objects. Version
 * matching and the calls to the step come from ModelComponentUpgradeConverter. The converter is
 * read-only.
 */
using System.Collections.Generic;
using System.Globalization;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CustomersCanvas.Core.Serialization.Json
{
   public class ShapeItemUpgradeConverter : ModelComponentUpgradeConverter
   {
       /// <summary>
       /// This is one step: documents matching "3.1.*" are turned into "3.2.0" by UpgradeVersion31.
       /// </summary>
       private static readonly List<UpgradeAlgorithm> _upgradeAlgorithms = new List<UpgradeAlgorithm>()
       {
            new UpgradeAlgorithm("3.1.*", "3.2.0", UpgradeVersion31)
       };

       protected override List<UpgradeAlgorithm> UpgradeAlgorithms
       {
           get { return _upgradeAlgorithms; }
       }

       private static JObject UpgradeVersion31(JObject itemJObject, JsonSerializer serializer)
       {
           var rectanglePermissions = itemJObject.GetValue("rectanglePermissions");
           if (rectanglePermissions != null)
           {
               itemJObject.Remove("rectanglePermissions");
               // The old value is moved unchanged under the new key; when the old key is absent,
               // nothing is touched.
               itemJObject["shapePermissions"] = rectanglePermissions;
           }

           var borderColor = itemJObject.GetValue("borderColor") as JValue;
           // Only string colors are parsed, so values that are already objects are left as they
           // are.
           if (borderColor != null && borderColor.Type == JTokenType.String)
           {
               var color = Common.ParseWebColor(borderColor.ToString(CultureInfo.InvariantCulture));
               // The parsed color is serialized with the given serializer, so its registered
               // converters decide the object's shape.
               itemJObject["borderColor"] = JObject.FromObject(color, serializer);
           }

           var fillColor = itemJObject.GetValue("fillColor") as JValue;
           if (fillColor != null && fillColor.Type == JTokenType.String)
           {
               var color = Common.ParseWebColor(fillColor.ToString(CultureInfo.InvariantCulture));
               itemJObject["fillColor"] = JObject.FromObject(color, serializer);
           }

           return itemJObject;
       }

       public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
       {
           throw new NotSupportedException();
       }

       public override bool CanConvert(Type objectType)
       {
           // Unlike the exact-type checks elsewhere, this also accepts subclasses of ShapeItem.
           return typeof (ShapeItem).IsAssignableFrom(objectType);
       }

       public override bool CanRead
       {
           get { return true; }
       }

       public override bool CanWrite
       {
           get { return false; }
       }
   }
}
