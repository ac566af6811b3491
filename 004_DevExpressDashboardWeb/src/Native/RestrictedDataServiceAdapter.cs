/*
 * Serves dashboard data requests that arrive as JSON. Each public method parses the request into a
 * Hashtable with the injected serializer and reads ids and options from it. It then loads the
 * dashboard XML through the getDashboardXML delegate, directly or via the virtual
 * GetDashboardFromJson, calls the matching DataService method and serializes the result back to
 * JSON. Export returns a stream together with its file name, format and content type in
 * ExportResponseInfo. Building an adapter also sets the URL access security level to web URLs
 * only.
 */
namespace DevExpress.DashboardWeb.Native {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;
    using DevExpress.Utils;
    using DevExpress.DashboardCommon;
    using DevExpress.DashboardCommon.Native;
    using DevExpress.DashboardCommon.Native.DashboardRestfulService;
    using DevExpress.DashboardCommon.Service;
    using DevExpress.DashboardExport;
    using DevExpress.DashboardWeb.Native.Serialization;

    public class RestrictedDataServiceAdapter {
        readonly IJsonSerializer jsonSerializer;
        readonly DataService dataService;
        readonly Func<string, XDocument> getDashboardXML;

        protected DataService DataService { get { return dataService; } }
        protected IJsonSerializer JsonSerializer { get { return jsonSerializer; } }

        /// <summary>
        /// Falls back to the raw string when the value is not valid JSON, because any exception
        /// from JsonToObject is swallowed: "[1,2]" yields the parsed object, while "abc" stays the
        /// string "abc".
        /// </summary>
        object TryParseValue(string value) {
            object result = value;
            try {
                result = JsonSerializer.JsonToObject(value);
            } catch { }

            return result;
        }

        public RestrictedDataServiceAdapter(Func<string, XDocument> getDashboardXML, DataService dataService, IJsonSerializer jsonSerializer) {
            this.getDashboardXML = getDashboardXML;
            this.dataService = dataService;
            this.jsonSerializer = jsonSerializer;
            // This is a static call, so it is repeated each time an adapter is constructed.
            UrlAccessSecurityLevelSetting.SafeSetSecurityLevel(UrlAccessSecurityLevel.WebUrlsOnly);
        }

        /// <summary>
        /// The base version reads only dashboardId from the parsed table; a missing dashboardId
        /// makes ToString throw NullReferenceException.
        /// </summary>
        protected virtual XDocument GetDashboardFromJson(string requestJson, Hashtable requestHashtable) {
            string dashboardId = requestHashtable["dashboardId"].ToString();
            return getDashboardXML(dashboardId);
        }
        protected virtual XElement GetDataSourceFromJson(string requestJson, Hashtable requestHashtable) {            
            string dashboardId = requestHashtable["dashboardId"].ToString();
            string dataSourceId = requestHashtable["dataSourceId"].ToString();
            
            XDocument xml = getDashboardXML(dashboardId);
            // The data source is created from the loaded dashboard XML, and its saved XML is what
            // GetParameterValues passes to the data service.
            IDataSourceFactory designerService = new OnSpotDashboardFactory(xml, null);
            return designerService.CreateDataSource(dashboardId, dataSourceId).SaveToXml();
        }

        public string GetItemData(string requestJson) {
            // dashboardId is required because ToString on a missing value throws; itemId may be
            // null; a missing query yields an empty StateModel.
            Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);

            string dashboardId = requestHashtable["dashboardId"].ToString();
            string itemId = (string)requestHashtable["itemId"];

            Hashtable queryHashtable = (Hashtable)requestHashtable["query"];
            StateModel query = queryHashtable == null ? new StateModel() : QueryParametersConverter.ToStateModel(queryHashtable);
            // GetDashboardFromJson is virtual, so a subclass can change how the XML is obtained
            // for this request.
            XDocument dashboardXML = GetDashboardFromJson(requestJson, requestHashtable);
            var paneData = dataService.GetItemData(dashboardXML, dashboardId, itemId, query);
            return JsonSerializer.ObjectToJson(paneData);
        }
        /// <summary>
        /// Takes separate arguments instead of one JSON request, and each query value is itself a
        /// JSON string run through TryParseValue. The XML comes from getDashboardXML directly,
        /// bypassing the virtual GetDashboardFromJson. An empty dictionary still goes through
        /// ToStateModel, with an empty table.
        /// </summary>
        public string GetItemData(string dashboardId, string itemId, IDictionary<string, string> queryParamsJson) {

            var objDictionary = new Hashtable();

            foreach(var kvp in queryParamsJson) {
                objDictionary.Add(kvp.Key, TryParseValue(kvp.Value));
            }

            var query = QueryParametersConverter.ToStateModel(objDictionary);

            var xml = getDashboardXML(dashboardId);
            var paneData = dataService.GetItemData(xml, dashboardId, itemId, query);
            return JsonSerializer.ObjectToJson(paneData);
        }

        public ExportResponseInfo GetExportData(string requestJson) {
            var requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
            var exportInfo = ExportRequestArgsParser.ParseExportInfo(requestHashtable);

            var args = new ExportArgs();
            args.ExportInfo = exportInfo;
            // DataService.GetExportData fills this MemoryStream, which is then handed to the
            // caller inside ExportResponseInfo and is not disposed here.
            args.Stream = new MemoryStream();
            args.Exporter = DashboardExporter.Instance;
            args.UriResolver = new ExportUriResolver();

            XDocument dashboardXML = GetDashboardFromJson(requestJson, requestHashtable);
            string dashboardId = requestHashtable["dashboardId"].ToString();
            var exportedItems = (ArrayList)requestHashtable["model"];
            IDictionary<string, ExportModel> exportedItemModels = new Dictionary<string, ExportModel>();
            // model must be an array of objects, each carrying a name. A repeated name makes
            // Dictionary.Add throw ArgumentException, and a missing model makes the foreach throw
            // NullReferenceException.
            foreach (Hashtable item in exportedItems) {
                var exportModel = QueryParametersConverter.ToExportModel(item);
                exportedItemModels.Add((string)item["name"], exportModel);
            }

            this.dataService.GetExportData(dashboardXML, dashboardId, exportedItemModels, args);
            // Rewinds after writing so the caller reads the export from its first byte; otherwise
            // the position would sit at the end of the data.
            args.Stream.Seek(0, SeekOrigin.Begin);
            // The file format comes from the format options, and the content type is chosen from
            // that file format together with the requested format.
            var fileFormat = ExportRequestArgsParser.GetFileFormat(exportInfo.ExportOptions.FormatOptions);
            var contentType = ExportRequestArgsParser.GetContentType(fileFormat, exportInfo.ExportOptions.FormatOptions.Format);
            return new ExportResponseInfo(args.Stream, args.ExportInfo.ExportOptions.FileName, fileFormat, contentType);
        }

        public string GetUnderlyingData(string requestJson) {
            var requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
            var dashboardId = (string)requestHashtable["dashboardId"];
            var itemId = (string)requestHashtable["itemId"];
            var dashboardXml = GetDashboardFromJson(requestJson, requestHashtable);

            var stateHashtable = (Hashtable)requestHashtable["query"];
            StateModel state = stateHashtable == null ? new StateModel() : QueryParametersConverter.ToStateModel(stateHashtable);
            // A missing columnValues, rowValues or columnNames key gives null, which is passed on
            // as is.
            var columnValues = QueryParametersConverter.ParseValuesList((ArrayList)requestHashtable["columnValues"]);
            var rowValues = QueryParametersConverter.ParseValuesList((ArrayList)requestHashtable["rowValues"]);
            var columnNames = (ArrayList)requestHashtable["columnNames"];

            var underlyingData = dataService.GetUnderlyingData(dashboardXml, dashboardId, itemId, state, columnValues, rowValues, columnNames);
            return JsonSerializer.ObjectToJson(underlyingData);
        }

        public string GetMapShapeFile(string requestJson) {
            Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
            string dashboardId = requestHashtable["dashboardId"].ToString();
            string itemId = (string)requestHashtable["itemId"];

            var dashboardXML = GetDashboardFromJson(requestJson, requestHashtable);
            var shapeFileModel = dataService.GetMapShapeFileModel(dashboardXML, dashboardId, itemId);
            return JsonSerializer.ObjectToJson(shapeFileModel);
        }
        public string MarkDataSourcesForReload(string requestJson) {
            Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
            string dashboardId = requestHashtable["dashboardId"].ToString();
            // Only dashboardId is read and no dashboard XML is loaded; the value returned by the
            // data service is serialized as the response.
            var lastDataLoadTime = dataService.MarkDataSourcesForReload(dashboardId);
            return JsonSerializer.ObjectToJson(lastDataLoadTime);
        }
        public string GetParameterValues(string requestJson) {
            Hashtable requestHashtable = JsonSerializer.JsonToHashtable(requestJson);
            string dashboardId = requestHashtable["dashboardId"].ToString();
            string dataSourceId = (string)requestHashtable["dataSourceId"];
            string dataMember = (string)requestHashtable["dataMember"] ?? string.Empty;
            string valueMember = (string)requestHashtable["valueMember"] ?? string.Empty;
            string displayMember = (string)requestHashtable["displayMember"] ?? string.Empty;
            string sortByMember = (string)requestHashtable["sortByMember"] ?? string.Empty;
            // parameterType defaults to "System.String" when absent, and the name is resolved with
            // Type.GetType.
            Type parameterType = Type.GetType((string)requestHashtable["parameterType"] ?? "System.String");
            string sortOrderString = (string)requestHashtable["sortOrder"];
            // The sort order is parsed case-insensitively, so "none" and "None" both give None. An
            // empty or missing value also means None, and an unknown name makes Enum.Parse throw
            // ArgumentException.
            DimensionSortOrder sortOrder = string.IsNullOrEmpty(sortOrderString) ? DimensionSortOrder.None : (DimensionSortOrder)Enum.Parse(typeof(DimensionSortOrder), sortOrderString, true);
            ArrayList parameters = (ArrayList)requestHashtable["parameters"];
            IEnumerable<DashboardParameterModel> parameterModels = QueryParametersConverter.ToParametersModel(parameters);
            var lookUpSettings = new DynamicListLookUpSettings {
                DataMember = dataMember,
                ValueMember = valueMember,
                DisplayMember = displayMember,
                SortByMember = sortByMember,
                SortOrder = sortOrder
            };
            
            // The data source XML comes from the virtual GetDataSourceFromJson, so a subclass can
            // supply it another way.
            XElement xElem = GetDataSourceFromJson(requestJson, requestHashtable);
            IEnumerable parameterValues = dataService.GetParameterValues(dashboardId, dataSourceId, xElem, parameterType, lookUpSettings, parameterModels);
            return JsonSerializer.ObjectToJson(parameterValues);
        }

    }
    /// <summary>
    /// Result of GetExportData; the constructor is internal and the setters are private, so callers
    /// outside the assembly only read it.
    /// </summary>
    public class ExportResponseInfo {

        internal ExportResponseInfo(Stream stream, string fileName, string fileFormat, string contentType) {
            this.Stream = stream;
            this.FileName = fileName;
            this.FileFormat = fileFormat;
            this.ContentType = contentType;
        }
        public Stream Stream { get; private set; }
        public string FileFormat { get; private set; }
        public string ContentType { get; private set; }
        public string FileName { get; private set; }
    }
}
