/*
 * Exposes a list of JSON property descriptions for an object.
 */
using System.Collections.Generic;

namespace DevExpress.DashboardWeb.Native {
    public interface IDashboardJsonObject {
        List<JSONPropertyInfo> JsonPropertyInfo { get; }
    }
}
