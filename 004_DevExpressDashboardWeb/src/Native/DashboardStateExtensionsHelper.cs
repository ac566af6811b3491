/*
 * Turns a DashboardState into nested dictionaries of parameters and per-item state, and rebuilds a
 * DashboardState from a Hashtable of the same shape. Both directions use the keys Parameters and
 * Items and the same per-item keys, so one method's output is the other's input once serialized.
 * Empty parts are left out when saving and skipped on restore.
 */
using DevExpress.DashboardCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.DashboardWeb.Native {
	public class DashboardStateExtensionsHelper {
		const string jsonParameters = "Parameters";
		const string jsonItems = "Items";
		/// <summary>
		/// Returns an empty dictionary when the state has no parameters and no items; ToDictionary
		/// throws ArgumentException on a duplicate parameter or item name.
		/// </summary>
		public Dictionary<string, object> ConvertDashboardStateToDictionary(DashboardState dashboardState) {
			Dictionary<string, object> serializedState = new Dictionary<string, object>();
			if(dashboardState.Parameters != null) {
				Dictionary<string, object> parameters = dashboardState.Parameters.ToDictionary(key => key.Name, value => value.Value);
				if(parameters.Count() > 0)
					serializedState[jsonParameters] = parameters;
			}
			if(dashboardState.Items != null) {
				// Each item keeps its entry even when all its parts are omitted; for example, an
				// item with only SelectedLayerIndex 2 maps to a dictionary holding just
				// SelectedLayerIndex = 2.
				Dictionary<string, Dictionary<string, object>> items = dashboardState.Items.ToDictionary(itemState => itemState.ItemName, itemState => {
					Dictionary<string, object> stateItems = new Dictionary<string, object>();
					if(itemState.MasterFilterValues != null && ((List<object[]>)itemState.MasterFilterValues).Count() > 0) {
						stateItems.Add("MasterFilterValues", (List<object[]>)itemState.MasterFilterValues);
					}
					if(itemState.DrillDownValues != null && ((List<object>)itemState.DrillDownValues).Count() > 0) {
						stateItems.Add("DrillDownValues", (List<object>)itemState.DrillDownValues);
					}
					// A non-empty range state is written even if its PeriodName and Selection are
					// both omitted, giving an empty nested dictionary.
					if(itemState.RangeFilterState != null && !itemState.RangeFilterState.IsEmpty) {
						Dictionary<string, object> rangeFilterState = new Dictionary<string, object>();
						if(!string.IsNullOrEmpty(itemState.RangeFilterState.PeriodName)) {
							rangeFilterState.Add("PeriodName", itemState.RangeFilterState.PeriodName);
						}
						if(itemState.RangeFilterState.Selection != null && !itemState.RangeFilterState.Selection.IsEmpty) {
							rangeFilterState.Add("Selection", itemState.RangeFilterState.Selection);
						}
						stateItems.Add("RangeFilterState", rangeFilterState);
					}
					// Layer index 0 is treated as the default and left out.
					if(itemState.SelectedLayerIndex != 0) {
						stateItems.Add("SelectedLayerIndex", itemState.SelectedLayerIndex);
					}
					if(!string.IsNullOrEmpty(itemState.TabPageName)) {
						stateItems.Add("TabPageName", itemState.TabPageName);
					}
					return stateItems;
				});
				if(items.Count() > 0)
					serializedState[jsonItems] = items;
			}
			return serializedState;
		}
		/// <summary>
		/// Appends to dashboardState.Parameters and Items without clearing them, so both must be
		/// non-null and a second call adds duplicates. Nested objects must be Hashtables and value
		/// lists ArrayLists, or the casts throw InvalidCastException.
		/// </summary>
		public void RestoreDashboardState(DashboardState dashboardState, Hashtable serializedState) {
			if(serializedState.ContainsKey(jsonParameters)) {
				Hashtable parametersTable = (Hashtable)serializedState[jsonParameters];
				foreach(object key in parametersTable.Keys) {
					// Parameter values are stored as they arrive, without the parsing applied to
					// filter values below.
					dashboardState.Parameters.Add(new DashboardParameterState { Name = key.ToString(), Value = parametersTable[key] });
				}
			}
			if(serializedState.ContainsKey(jsonItems)) {
				Hashtable jsonItems = (Hashtable)serializedState[DashboardStateExtensionsHelper.jsonItems];
				foreach(object itemName in jsonItems.Keys) {
					DashboardItemState itemState = new DashboardItemState(itemName.ToString());
					Hashtable jsonItem = (Hashtable)jsonItems[itemName];
					if(jsonItem.ContainsKey("MasterFilterValues")) {
						// Each parsed list is cast to List<object> and turned into an object[],
						// giving the List<object[]> shape that the save method casts back to.
						itemState.MasterFilterValues = QueryParametersConverter.ParseValuesList((ArrayList)jsonItem["MasterFilterValues"]).Select(list => ((List<object>)list).ToArray()).ToList();
					}
					if(jsonItem.ContainsKey("DrillDownValues")) {
						itemState.DrillDownValues = QueryParametersConverter.ParseValuesList((ArrayList)jsonItem["DrillDownValues"]);
					}
					if(jsonItem.ContainsKey("TabPageName")) {
						itemState.TabPageName = (string)jsonItem["TabPageName"];
					}
					if(jsonItem.ContainsKey("RangeFilterState")) {
						Hashtable jsonRangeFilterState = (Hashtable)jsonItem["RangeFilterState"];
						RangeFilterState rangeFilterState = new RangeFilterState();
						if(jsonRangeFilterState.ContainsKey("PeriodName")) {
							rangeFilterState.PeriodName = (string)jsonRangeFilterState["PeriodName"];
						}
						if(jsonRangeFilterState.ContainsKey("Selection")) {
							Hashtable jsonRangeFilterSelection = (Hashtable)jsonRangeFilterState["Selection"];
							// A missing Minimum or Maximum key reads as null from the Hashtable
							// and is passed to ParseValue as null.
							RangeFilterSelection selection = new RangeFilterSelection {
								Minimum = QueryParametersConverter.ParseValue(jsonRangeFilterSelection["Minimum"]),
								Maximum = QueryParametersConverter.ParseValue(jsonRangeFilterSelection["Maximum"])
							};
							rangeFilterState.Selection = selection;
						}
						itemState.RangeFilterState = rangeFilterState;
					}
					if(jsonItem.ContainsKey("SelectedLayerIndex")) {
						// Convert.ToInt32 accepts the numeric or string forms a deserializer may
						// produce, such as a long 2 or the string "2".
						itemState.SelectedLayerIndex = Convert.ToInt32(jsonItem["SelectedLayerIndex"]);
					}
					dashboardState.Items.Add(itemState);
				}
			}
		}
	}
}
