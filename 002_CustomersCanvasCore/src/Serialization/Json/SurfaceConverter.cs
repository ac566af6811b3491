/*
 * Upgrades stored surface JSON to the 4.1.0 format during deserialization. Some mockup containers
 * are moved out of the surface's mockup into a new previewMockups array. The upgrade step is
 * registered for versions from 3.1 through 4.0.99; the base class matches versions and applies it.
 * The converter is read-only.
 */
using System;
using System.Collections.Generic;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class SurfaceConverter : ModelComponentUpgradeConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This moves each matching down or up container into its own preview entry. For example,
        /// with two matching down containers and one matching up container, two previews are built.
        /// The first holds one down and one up container, the second holds one down container and
        /// an empty up list.
        /// </summary>
        private static JObject UpgradeVersionPrior410(JObject itemObject, JsonSerializer jsonSerializer)
        {
            // An existing previewMockups marks the object as already in the new form, so it is
            // returned unchanged.
            if (itemObject["previewMockups"] != null)
            {
                return itemObject;
            }

            var mockupObject = itemObject["mockup"] as JObject;
            if(mockupObject == null)
            {
                return itemObject;
            }

            var downContainers = mockupObject["downContainers"] as JArray;
            var upContainers = mockupObject["upContainers"] as JArray;

            var containersToConvert = new LinkedList<JToken>();
            if (downContainers != null)
            {
                foreach (var downContainer in downContainers)
                {
                    // Missing flags count as false. A container matches only with the name
                    // Utils.MockupContainerName, noPrint false and noShow true.
                    var noPrint = downContainer["noPrint"] != null ? downContainer["noPrint"].Value<bool>() : false;
                    var noShow = downContainer["noShow"] != null ? downContainer["noShow"].Value<bool>() : false;
                    if ((downContainer["name"].Value<string>() == Utils.MockupContainerName) && !noPrint && noShow)
                    {
                        containersToConvert.AddLast(downContainer);
                    }
                }

                // Removal runs after the scan, because removing from the JArray during enumeration
                // would change the collection being enumerated.
                foreach (var container in containersToConvert)
                {
                    container.Remove();
                }
            }
            
            var containersToConvert2 = new LinkedList<JToken>();
            if (upContainers != null)
            {
                foreach (var downContainer in upContainers)
                {
                    var noPrint = downContainer["noPrint"] != null ? downContainer["noPrint"].Value<bool>() : false;
                    var noShow = downContainer["noShow"] != null ? downContainer["noShow"].Value<bool>() : false;
                    if ((downContainer["name"].Value<string>() == Utils.MockupContainerName) && !noPrint && noShow)
                    {
                        containersToConvert2.AddLast(downContainer);
                    }
                }

                foreach (var container in containersToConvert2)
                {
                    container.Remove();
                }
            }

            var mockupPreviewList = new JArray();
            // This is set even when nothing matched, leaving an empty array that the first check
            // then treats as already upgraded.
            itemObject["previewMockups"] = mockupPreviewList;

            // The list of matched containers from each side is paired by position, and the shorter
            // side yields empty arrays for the extra entries.
            var count = Math.Max(containersToConvert.Count, containersToConvert2.Count);
            for (var i = 0; i < count; i++)
            {
                var mockupPreview = new JObject();
                var downAtI = new JArray();
                mockupPreview["downContainers"] = downAtI;
                if (containersToConvert.ElementAtOrDefault(i) != null)
                    downAtI.Add(containersToConvert.ElementAt(i));
                var upAtI = new JArray();
                mockupPreview["upContainers"] = upAtI;
                if (containersToConvert2.ElementAtOrDefault(i) != null)
                    upAtI.Add(containersToConvert2.ElementAt(i));
                mockupPreviewList.Add(mockupPreview);
            }

            return itemObject;
        }

        private static readonly List<UpgradeAlgorithm> _upgradeAlgorithms = new List<UpgradeAlgorithm>()
        {
            new UpgradeAlgorithm(new VersionPattern("3.1.*", "4.0.99"), "4.1.0", UpgradeVersionPrior410)
        };

        protected override List<UpgradeAlgorithm> UpgradeAlgorithms
        {
            get { return _upgradeAlgorithms; }
        }

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof (Surface);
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
