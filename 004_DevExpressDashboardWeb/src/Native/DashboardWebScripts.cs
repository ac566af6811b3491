/*
 * Converts between the dashboard web client's wire formats and server-side models.
 * DataSourceStorageAdapter reads data source XML from an IDataSourceStorage and validates each
 * document by loading it with the serializer registered for its root and saving it again.
 * JsonHelper then combines the validated documents into one JSON object. QueryParametersConverter
 * turns the Hashtable/ArrayList trees decoded from client JSON into export, state and parameter
 * models, and parses ISO-like date strings into UTC DateTime values along the way. Its casts and
 * Enum.Parse calls assume the client sent the expected keys and types, so a mismatch raises an
 * exception rather than yielding a default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.Service;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.DataAccess.Native;
using DevExpress.DataAccess.Native.Sql;
using DevExpress.Utils;
using DevExpress.XtraPrinting.Native.WebClientUIControl;

namespace DevExpress.DashboardWeb.Native {
	/// <summary>
	/// Holds the data source storage and the protection service that PrepareDataSourcesJSON uses to
	/// patch the combined XML; neither is null-checked here.
	/// </summary>
	public class DataSourceStorageAdapter {
		readonly IDataSourceStorage storage;
		readonly IDataProtectionService dataProtectionService;

		/// <summary>
		/// Returns false for any source that does not implement ISensitiveInfoContainer, so only
		/// containers that report HasSensitiveInfo count as sensitive.
		/// </summary>
		public static bool DataSourceHasSensitiveInfo(IDashboardDataSource dataSource) {
			ISensitiveInfoContainer sensitiveInfoContainer = dataSource as ISensitiveInfoContainer;
			return sensitiveInfoContainer != null && sensitiveInfoContainer.HasSensitiveInfo;
		}

		public DataSourceStorageAdapter(IDataSourceStorage storage, IDataProtectionService dataProtectionService) {
			this.storage = storage;
			this.dataProtectionService = dataProtectionService;
		}
		public string GetDataSources() {
			// A storage that returns null is treated as having no sources, which makes
			// PrepareDataSourcesJSON return the literal "{}".
			var dataSourcesID = storage.GetDataSourcesID() ?? new string[0];
			// Select is lazy, so each source is loaded and validated only as
			// PrepareDataSourcesJSON enumerates it, and the first missing or broken source throws
			// out of that enumeration.
			return JsonHelper.PrepareDataSourcesJSON(dataSourcesID.Select(dataSourceID => GetDataSource(dataSourceID)), dataProtectionService);
		}
		/// <summary>
		/// Separates a missing source (404) from one that fails validation (400); a
		/// DataSourceUnsafeConnectionException raised during validation propagates instead of
		/// becoming a 400.
		/// </summary>
		XDocument GetDataSource(string dataSourceID) {
			XDocument dataSource = storage.GetDataSource(dataSourceID);
			if(dataSource == null) {
				throw new HttpException(404, string.Format("The data source \"{0}\" is not found", dataSourceID));
			}
			// The returned document is a freshly serialized XDocument, not the instance the
			// storage handed back.
			dataSource = ValidateDataSource(dataSource);
			if(dataSource == null) {
				throw new HttpException(400, string.Format("The dataSource \"{0}\" is broken.", dataSourceID));
			}
			return dataSource;
		}
		/// <summary>
		/// Loads the document with the serializer registered for its root element's local name and
		/// then re-serializes it, so only content that serializer understands survives. A null
		/// Root, an unusable serializer or a load failure all end in the catch-all and yield null.
		/// </summary>
		XDocument ValidateDataSource(XDocument document) {
			IDashboardDataSource dataSource = null;
			try {
				XElement documentRoot = document.Root;
				XmlSerializer<IDashboardDataSource> xmlSerializer = XmlRepository.DataSourceRepository.GetSerializer(documentRoot.Name.LocalName);
				dataSource = xmlSerializer.LoadFromXml(documentRoot);

				// When credentials are not passed to the client, a source that carries sensitive
				// connection info is rejected with its own exception instead of being reported as
				// broken.
				if(!DashboardConfigurator.PassCredentials && DataSourceHasSensitiveInfo(dataSource)) {
					throw new DataSourceUnsafeConnectionException(dataSource.Name);
				}
				return new XDocument(xmlSerializer.SaveToXml(dataSource));
			} catch(DataSourceUnsafeConnectionException e) {
				throw e;
			} catch {
				return null;
			} finally {
				// The loaded object is disposed on every path, including after its XML has been
				// saved for the return value.
				dataSource?.Dispose();
			}
		}
	}

	public class ExportUriResolver : IExportUriResolver {
		/// <summary>
		/// Resolves the string against an empty base with the shared UrlResolver and maps a null
		/// Uri to a null string.
		/// </summary>
		public string ResolveUri(string uriString) {
			Uri uriResult = UrlResolver.CreateUri(uriString, string.Empty, UrlResolver.Instance);
			return uriResult == null ? null : uriResult.ToString();
		}
	}

	public static class QueryParametersConverter {
		/// <summary>
		/// Recursively copies the list, turning each nested IList into a nested List&lt;object&gt;
		/// and passing each leaf through ParseValue; a null list returns null. Example: ["a", [1,
		/// "b"]] becomes a List holding "a" and a List holding 1 and "b".
		/// </summary>
		public static List<object> ParseValuesList(IList values) {
			if(values == null)
				return null;
			List<object> result = new List<object>(values.Count);
			for(int i = 0; i < values.Count; i++) {
				var value = values[i];
				var list = value as IList;
				if(list != null) {
					result.Add(ParseValuesList(list));
				} else {
					result.Add(ParseValue(value));
				}
			}
			return result;
		}
		public static object ParseValue(object value) {
			var strValue = value as string;
			if(strValue != null) {
				DateTime dateTimeValue;
				// The pattern only gates the parse: the string must begin with four year digits,
				// two-digit month and day, a T, and time to the seconds, followed by anything. A
				// value with fractional seconds and a Z suffix is parsed and adjusted to UTC,
				// while a date-only string stays a string.
				var regex = new Regex(@"^\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2}.*$");
				if(regex.Match(strValue).Success && DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dateTimeValue))
					return dateTimeValue;
			}
			// Non-strings, strings that miss the pattern and strings that match it but fail
			// TryParse are all returned unchanged.
			return value;
		}
		/// <summary>
		/// Typed conversion for parameter values: Guid and DateTime strings get dedicated parsers
		/// (DateTime in invariant culture, adjusted to UTC), and every other case goes through
		/// Convert.ChangeType, which throws when it cannot convert.
		/// </summary>
		static object ParseValue(object value, Type type) {
			var strValue = value as string;
			if(strValue != null) {
				if(type == typeof(Guid))
					return Guid.Parse(strValue);
				if(type == typeof(DateTime))
					return DateTime.Parse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
			}
			return Convert.ChangeType(value, type);
		}
		/// <summary>
		/// The "query" section is read without a ContainsKey check, so if it is absent StateModel
		/// is left unset. The other sections are assigned only when their keys are present.
		/// </summary>
		public static DashboardRestfulService.ExportModel ToExportModel(Hashtable model) {
			DashboardRestfulService.ExportModel result = new DashboardRestfulService.ExportModel();
			var stateModel = (Hashtable)model["query"];
			if(stateModel != null) {
				result.StateModel = ToStateModel(stateModel);
			}
			if(model.ContainsKey("drillDownFormattableValues")) {
				var values = (ArrayList)model["drillDownFormattableValues"];
				result.DrillDownFormattableValues = new List<DimensionFilterValues>();
				foreach(Hashtable value in values) {
					result.DrillDownFormattableValues.Add(GetDimensionFilterValues(value));
				}
			}
			if(model.ContainsKey("filterFormattableValues")) {
				var values = (ArrayList)model["filterFormattableValues"];
				result.FilterValues = new List<DimensionFilterValues>();
				foreach(Hashtable value in values) {
					result.FilterValues.Add(GetDimensionFilterValues(value));
				}
			}
			if(model.ContainsKey("selectedValues")) {
				result.SelectedValues = ParseValuesList((ArrayList)model["selectedValues"]);
			}
			return result;
		}
		/// <summary>
		/// Expects Name, Truncated and a Values array whose entries each hold Value, RangeLeft,
		/// RangeRight, Type and Format; a missing Truncated, Type or Format throws on its cast,
		/// Enum.Parse or dereference.
		/// </summary>
		static DimensionFilterValues GetDimensionFilterValues(Hashtable value) {
			var numberValuesArray = (ArrayList)value["Values"];
			var numberValues = new DimensionFilterValues();
			numberValues.Name = (string)value["Name"];
			numberValues.Truncated = (bool)value["Truncated"];
			numberValues.Values = new List<FormattableValue>();
			foreach(Hashtable numberValue in numberValuesArray) {
				numberValues.Values.Add(new FormattableValue {
					Value = ParseValue(numberValue["Value"]),
					RangeLeft = ParseValue(numberValue["RangeLeft"]),
					RangeRight = ParseValue(numberValue["RangeRight"]),
					Type = (MasterFilterValueType)Enum.Parse(typeof(MasterFilterValueType), (string)numberValue["Type"]),
					Format = GetFormatViewModel((Hashtable)numberValue["Format"])
				});
			}
			return numberValues;
		}
		/// <summary>
		/// DateTimeFormat takes precedence when both sections are present, and with neither a
		/// default ValueFormatViewModel is returned. Inside a section every listed key must hold a
		/// valid enum name or number, because Enum.Parse throws otherwise.
		/// </summary>
		static ValueFormatViewModel GetFormatViewModel(Hashtable format) {
			var numericFormat = (Hashtable)format["NumericFormat"];
			var dateTimeFormat = (Hashtable)format["DateTimeFormat"];
			ValueFormatViewModel result = null;
			if(dateTimeFormat != null) {
				var dateTimeFormatViewModel = new DateTimeFormatViewModel();
				dateTimeFormatViewModel.GroupInterval = (DateTimeGroupInterval)Enum.Parse(typeof(DateTimeGroupInterval), (string)dateTimeFormat["GroupInterval"]);
				dateTimeFormatViewModel.DateTimeFormat = (DateTimeFormat)Enum.Parse(typeof(DateTimeFormat), (string)dateTimeFormat["DateTimeFormat"]);
				dateTimeFormatViewModel.DateFormat = (DateFormat)Enum.Parse(typeof(DateFormat), (string)dateTimeFormat["DateFormat"]);
				dateTimeFormatViewModel.DayOfWeekFormat = (DayOfWeekFormat)Enum.Parse(typeof(DayOfWeekFormat), (string)dateTimeFormat["DayOfWeekFormat"]);
				dateTimeFormatViewModel.DateHourMinuteFormat = (DateTimeFormat)Enum.Parse(typeof(DateTimeFormat), (string)dateTimeFormat["DateHourMinuteFormat"]);
				dateTimeFormatViewModel.DateHourFormat = (DateTimeFormat)Enum.Parse(typeof(DateTimeFormat), (string)dateTimeFormat["DateHourFormat"]);
				dateTimeFormatViewModel.ExactDateFormat = (ExactDateFormat)Enum.Parse(typeof(ExactDateFormat), (string)dateTimeFormat["ExactDateFormat"]);
				dateTimeFormatViewModel.HourFormat = (HourFormat)Enum.Parse(typeof(HourFormat), (string)dateTimeFormat["HourFormat"]);
				dateTimeFormatViewModel.QuarterFormat = (QuarterFormat)Enum.Parse(typeof(QuarterFormat), (string)dateTimeFormat["QuarterFormat"]);
				dateTimeFormatViewModel.MonthFormat = (MonthFormat)Enum.Parse(typeof(MonthFormat), (string)dateTimeFormat["MonthFormat"]);
				dateTimeFormatViewModel.YearFormat = (YearFormat)Enum.Parse(typeof(YearFormat), (string)dateTimeFormat["YearFormat"]);
				result = new ValueFormatViewModel(dateTimeFormatViewModel);
			} else if(numericFormat != null) {
				NumericFormatViewModel numericFormatViewModel = new NumericFormatViewModel();
				// Convert.ToInt32 accepts whatever numeric type the JSON decoder produced, such as
				// a double or long, whereas the bool casts require the value to be boxed as a
				// bool.
				numericFormatViewModel.Precision = Convert.ToInt32(numericFormat["Precision"]);
				numericFormatViewModel.IncludeGroupSeparator = (bool)numericFormat["IncludeGroupSeparator"];
				numericFormatViewModel.SignificantDigits = Convert.ToInt32(numericFormat["SignificantDigits"]);
				numericFormatViewModel.Unit = (DataItemNumericUnit)Enum.Parse(typeof(DataItemNumericUnit), (string)numericFormat["Unit"]);
				numericFormatViewModel.CurrencyCulture = (string)numericFormat["CurrencyCulture"];
				numericFormatViewModel.FormatType = (NumericFormatType)Enum.Parse(typeof(NumericFormatType), (string)numericFormat["FormatType"]);
				numericFormatViewModel.ForcePlusSign = (bool)numericFormat["ForcePlusSign"];
				result = new ValueFormatViewModel(numericFormatViewModel);
			} else {
				result = new ValueFormatViewModel();
			}
			return result;
		}
		/// <summary>
		/// Builds the item state from optional sections keyed Filter, DrillDown, Parameters,
		/// ClientState, SelectedElementIndex, ExpandingState and LimitVisibleData; each section is
		/// parsed only when its key is present.
		/// </summary>
		public static DashboardRestfulService.StateModel ToStateModel(Hashtable requestParams) {
			DashboardRestfulService.StateModel result = new DashboardRestfulService.StateModel();
			if(requestParams.ContainsKey("Filter")) {
				IList<DashboardRestfulService.ItemFilterModel> itemFilters = new List<DashboardRestfulService.ItemFilterModel>();
				var filters = (ArrayList)requestParams["Filter"];
				foreach(Hashtable filter in filters) {
					IList<DashboardRestfulService.DimensionFilterModel> dimensionFilters = new List<DashboardRestfulService.DimensionFilterModel>();
					ArrayList dimensions = (ArrayList)filter["dimensions"];
					ArrayList values = (ArrayList)filter["values"];
					ArrayList ranges = (ArrayList)filter["range"];
					object isExcludingAllFilterValue = filter["isExcludingAllFilter"];
					// A range filter uses only the first dimension and the first two range entries
					// as its bounds. Otherwise each value row is a tuple across the dimensions and
					// is transposed into one list per dimension: dimensions [A, B] with values
					// [[1, x], [2, y]] give A -> [1, 2] and B -> [x, y], so every row needs at
					// least as many entries as there are dimensions.
					if(ranges != null) {
						DashboardRestfulService.DimensionFilterModel filterModel = CreateDimensionFilterModel((Hashtable)dimensions[0], null,
							new MasterFilterRange { Left = ParseValue(ranges[0]), Right = ParseValue(ranges[1]) });
						dimensionFilters.Add(filterModel);
					} else if(dimensions != null) {
						for(int i = 0; i < dimensions.Count; i++) {
							List<object> filterValues = new List<object>();
							foreach(ArrayList value in values) {
								filterValues.Add(ParseValue(value[i]));
							}
							DashboardRestfulService.DimensionFilterModel filterModel = CreateDimensionFilterModel((Hashtable)dimensions[i], filterValues);
							dimensionFilters.Add(filterModel);
						}
					}
					// An item that has neither range nor dimensions still gets an entry, with an
					// empty dimension filter list; isExcludingAllFilter defaults to false.
					itemFilters.Add(new DashboardRestfulService.ItemFilterModel {
						DimensionFilters = dimensionFilters,
						IsExcludingAllFilter = isExcludingAllFilterValue != null ? (bool)isExcludingAllFilterValue : false
					});
				}
				result.Filters = itemFilters;
			}
			if(requestParams.ContainsKey("DrillDown")) {
				var drillDowns = ParseValuesList((ArrayList)requestParams["DrillDown"]);
				result.DrilldownValues = drillDowns.Cast<object>();
			}
			if(requestParams.ContainsKey("Parameters")) {
				result.Parameters = ToParametersModel((ArrayList)requestParams["Parameters"]);
			}
			if(requestParams.ContainsKey("ClientState")) {
				var clientState = (Hashtable)requestParams["ClientState"];
				// Once ClientState is present, clientSize and viewport are required;
				// unclusteredSelection is optional, and each of its rows must itself be an array.
				var clientSizeValue = (Hashtable)clientState["clientSize"];
				var viewport = (Hashtable)clientState["viewport"];
				var clientSize = new Size { Width = Convert.ToInt32(clientSizeValue["width"]), Height = Convert.ToInt32(clientSizeValue["height"]) };
				var mapViewportState = new MapViewportState {
					TopLatitude = Convert.ToDouble(viewport["TopLatitude"]),
					BottomLatitude = Convert.ToDouble(viewport["BottomLatitude"]),
					LeftLongitude = Convert.ToDouble(viewport["LeftLongitude"]),
					RightLongitude = Convert.ToDouble(viewport["RightLongitude"]),
					CenterPointLatitude = Convert.ToDouble(viewport["CenterPointLatitude"]),
					CenterPointLongitude = Convert.ToDouble(viewport["CenterPointLongitude"])
				};
				var unclusteredSelectionArray = (ArrayList)clientState["unclusteredSelection"];
				IValuesSet unclusteredSelection = null;
				if(unclusteredSelectionArray != null) {
					unclusteredSelection = ValuesSetHelper.AsValuesSet(unclusteredSelectionArray.ToArray().Select(row => ValuesSetHelper.AsSelectionRow(((ArrayList)row).ToArray())));
				}
				result.ClusterizationInfo = new DashboardRestfulService.MapClusterizationStateModel {
					ClientSize = clientSize,
					Viewport = mapViewportState,
					SelectionPoints = unclusteredSelection
				};
			}
			if(requestParams.ContainsKey("SelectedElementIndex")) {
				result.SelectedElementIndex = Convert.ToInt32(requestParams["SelectedElementIndex"]);
			}
			if(requestParams.ContainsKey("ExpandingState")) {
				// Converts each row of an expand-state array into an object[] path; a missing
				// columns or rows array makes the foreach throw.
				Func<ArrayList, IList<object[]>> toExpandState = (arrayList) => {
					IList<object[]> res = new List<object[]>();
					foreach(ArrayList ar in arrayList)
						res.Add(ar.ToArray());
					return res;
				};
				var expandingModel = (Hashtable)requestParams["ExpandingState"];
				IList<object[]> columnState = toExpandState((ArrayList)expandingModel["columns"]);
				IList<object[]> rowState = toExpandState((ArrayList)expandingModel["rows"]);
				// A missing values array gives a null Expand through the null-conditional, and a
				// missing isColumn defaults to false.
				result.ExpandingModel = new DashboardRestfulService.ExpandingModel {
					Expand = ((ArrayList)expandingModel["values"])?.ToArray(),
					IsColumn = expandingModel["isColumn"] != null ? (bool)expandingModel["isColumn"] : false,
					PivotExpandCollapseState = new PivotDashboardItemExpandCollapseState(new PivotAreaExpandCollapseState(columnState, null), new PivotAreaExpandCollapseState(rowState, null))
				};
			}
			if(requestParams.ContainsKey("LimitVisibleData")) {
				// Convert.ToBoolean accepts a boxed bool as well as the strings "True" and "False"
				// in any case.
				result.ReduceHugeData = Convert.ToBoolean(requestParams["LimitVisibleData"]);
			}
			return result;
		}
		/// <summary>
		/// A parameter with a null value keeps a null value whatever its type. Multiselect values
		/// become an object[] of converted entries, or a SelectAllValues marker when selectAll is
		/// true, in which case the sent list is not read.
		/// </summary>
		public static IEnumerable<DashboardRestfulService.DashboardParameterModel> ToParametersModel(ArrayList parameters) {
			var result = new List<DashboardRestfulService.DashboardParameterModel>();
			foreach(Hashtable hashtable in parameters) {
				// Casting a missing "type" entry gives null, so the ?? falls back to
				// System.String, which Type.GetType resolves from the core library.
				var type = (string)hashtable["type"] ?? "System.String";
				var allowMultiselect = hashtable["allowMultiselect"];
				var selectAll = hashtable["selectAll"];
				var systemType = Type.GetType(type);
				object value = null;
				if(hashtable["value"] != null) {
					if(allowMultiselect != null && (bool)allowMultiselect) {
						if(selectAll != null && (bool)selectAll) {
							value = new SelectAllValues();
						} else {
							value = ((ArrayList)hashtable["value"]).ToArray().Select(value1 => ParseValue(value1, systemType)).ToArray();
						}
					} else {
						value = ParseValue(hashtable["value"], systemType);
					}
				}
				result.Add(new DashboardRestfulService.DashboardParameterModel((string)hashtable["name"], value, systemType));
			}
			return result;
		}
		enum DimensionFilterType {
			MasterFilter,
			Range
		}
		/// <summary>
		/// Each call generates a new random ID for the dimension model, so repeated calls for the
		/// same dimension never share an ID. DataMember is required, the grouping intervals are
		/// optional, and a given range replaces the value list.
		/// </summary>
		static DashboardRestfulService.DimensionFilterModel CreateDimensionFilterModel(Hashtable dimension, IList<object> values, MasterFilterRange range = null) {
			DashboardRestfulService.DimensionFilterModel filter = new DashboardRestfulService.DimensionFilterModel {
				Model = new DashboardRestfulService.DimensionModel {
					ID = Guid.NewGuid().ToString(),
					DataMember = dimension["@DataMember"].ToString()
				}
			};
			if(dimension["@DateTimeGroupInterval"] != null)
				filter.Model.DateTimeGroupInterval = (DateTimeGroupInterval)Enum.Parse(typeof(DateTimeGroupInterval),
					dimension["@DateTimeGroupInterval"].ToString());
			if(dimension["@TextGroupInterval"] != null)
				filter.Model.TextGroupInterval = (TextGroupInterval)Enum.Parse(typeof(TextGroupInterval),
					dimension["@TextGroupInterval"].ToString());
			if(range != null)
				filter.Range = range;
			else filter.FilterValues = values;
			return filter;
		}
	}

	public static class JsonHelper {
		public static string XmlToJson(XElement xml) {
			return JsonConverter.XmlToJson(xml);
		}
		public static XElement JsonToXml(string json) {
			// JsonConverter returns the XML as bytes; the reader skips to the first element and
			// materializes just that element.
			byte[] bytes = JsonConverter.JsonToXml(json, false);
			using(var memoryStream = new MemoryStream(bytes))
			using(var xmlReader = XmlReader.Create(memoryStream)) {
				xmlReader.MoveToContent();
				return (XElement)XNode.ReadFrom(xmlReader);
			}
		}
		/// <summary>
		/// Adds each source's root under one DataSources element and has the protection service
		/// patch that element in place before conversion; with no children the result is the
		/// literal empty JSON object.
		/// </summary>
		public static string PrepareDataSourcesJSON(IEnumerable<XDocument> dataSourcesXML, IDataProtectionService dataProtectionService) {
			XElement dataSources = new XElement("DataSources");
			foreach(XDocument ds in dataSourcesXML) {
				dataSources.Add(ds.Root);
			}
			DashboardClientXmlAdapter.PatchElement(dataSources, dataProtectionService);
			if(dataSources.Elements().Count() > 0)
				return JsonConverter.XmlToJson(dataSources);
			return "{}";
		}
	}

	public class ServerResourceInfo {
		public string id { get; set; }
		public string name { get; set; }
	}

	/// <summary>
	/// Each line reads a type's full name and discards the Contains result, so running the
	/// constructor requires every one of these types to load from its assembly.
	/// </summary>
	public class ReferenceInclude {
		public ReferenceInclude() {
			typeof(DevExpress.Charts.Native.SeriesController).FullName.Contains("c");
			typeof(DevExpress.Xpo.XPView).FullName.Contains("c");
			typeof(DevExpress.XtraPrinting.Native.ExportOptionsLocalizer).FullName.Contains("c");
			typeof(DevExpress.XtraRichEdit.Localization.XtraRichEditLocalizer).FullName.Contains("c");
			typeof(DevExpress.Pdf.Localization.PdfCoreLocalizer).FullName.Contains("c");
		}
	}

	/// <summary>
	/// Pairs a property name with its value getter; both are fixed by the constructor because the
	/// setters are private.
	/// </summary>
	public class JSONPropertyInfo {
		public string Name { get; private set; }
		public JSONPropertyValueGetter Getter { get; private set; }
		public JSONPropertyInfo(string name, JSONPropertyValueGetter getter) {
			Name = name;
			Getter = getter;
		}
	}
}
