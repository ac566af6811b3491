/*
 * Exposes a dashboard JSON object's property list to the DevExpress JSON writer as a custom
 * object, accessed by index.
 */
using DevExpress.Web.Internal;
using System.Collections.Generic;
namespace DevExpress.DashboardWeb.Native {
    public class UrlContainerAdapter : IJSONCustomObject {
        readonly List<JSONPropertyInfo> jsonPropertyInfo;
        public UrlContainerAdapter(IDashboardJsonObject jsonObject) {
            jsonPropertyInfo = jsonObject.JsonPropertyInfo;
        }
        int IJSONCustomObject.PropertiesCount { get { return jsonPropertyInfo.Count; } }
        string IJSONCustomObject.GetPropertyName(int index) { return jsonPropertyInfo[index].Name; }
        /// <summary>
        /// The getter runs on each call, so the value is read when it is serialized, not when the
        /// adapter is built.
        /// </summary>
        object IJSONCustomObject.GetPropertyValue(int index) { return jsonPropertyInfo[index].Getter.Invoke(); }
    }
}
