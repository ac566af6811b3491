/*
 * Publishes named URLs to the client as JSON properties. Each subclass lists action names, and
 * UrlContainer turns every name into a JSONPropertyInfo whose value comes from the resolver
 * function given at construction. The list is built on first access and then cached. Each URL is
 * resolved when its value getter runs, not when the list is built.
 */
namespace DevExpress.DashboardWeb.Native {
    using System.Collections.Generic;
    using System.Linq;

    public abstract class UrlContainer : IDashboardJsonObject {
        readonly System.Func<string, string> urlResolver;

        List<JSONPropertyInfo> jsonPropertyInfo;

        protected UrlContainer(System.Func<string, string> urlResolver) {
            this.urlResolver = urlResolver;
        }

        protected abstract IEnumerable<string> GetUrlInfo();

        /// <summary>
        /// GetUrlInfo is called only on the first read per instance; the cached list is reused
        /// after that.
        /// </summary>
        List<JSONPropertyInfo> JSonPropertyInfo {
            get {
                if (jsonPropertyInfo == null)
                    jsonPropertyInfo = GetUrlInfo().Select(action => new JSONPropertyInfo(action, new JSONPropertyValueGetter(() => urlResolver(action)))).ToList();
                return jsonPropertyInfo;
            }
        }

        /// <summary>
        /// The property list is exposed only through the explicit IDashboardJsonObject
        /// implementation.
        /// </summary>
        List<JSONPropertyInfo> IDashboardJsonObject.JsonPropertyInfo { get { return JSonPropertyInfo; } }
    }
    public class DashboardUrls : UrlContainer {
        public DashboardUrls(System.Func<string, string> urlResolver) : base(urlResolver) {
        }

        protected override IEnumerable<string> GetUrlInfo() {
            return new[] { "GetDashboardsAction", "DashboardAction"};
        }
    }
    public class DataSourcesUrls : UrlContainer {
        public DataSourcesUrls(System.Func<string, string> urlResolver) : base(urlResolver) {
        }

        protected override IEnumerable<string> GetUrlInfo() {
            return new[] { "GetDataSourcesAction" };
        }
    }
    public class DataServiceUrls : UrlContainer {
          public DataServiceUrls(System.Func<string, string> urlResolver) : base(urlResolver) {
        }

        protected override IEnumerable<string> GetUrlInfo() {
            // Fourteen action names, each becoming one JSON property named after the action.
            return new[] { "ConvertItemAction", "FieldListAction",
                           "ParameterValuesAction", "DimensionUniqueValuesAction",
                           "DimensionFilterItemsAction", "DimensionFilterStringAction",
                           "DashboardItemGetAction", "DashboardItemPostAction", "PerformExportAction",
                           "GetColoringSchemeAction", "GetDashboardPaletteAction", "GetUnderlyingDataAction",
                           "GetMapShapeFileAction", "MarkDataSourcesForReloadAction" };
        }
    }
    public class DataSourceWizardUrls : UrlContainer {

        public DataSourceWizardUrls(System.Func<string, string> urlResolver) : base(urlResolver) {
        }

        protected override IEnumerable<string> GetUrlInfo() {
            return new[] { "DataSourceWizardAction", "GetConnectionStringsAction" };
        }
    }
}
