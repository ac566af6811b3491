// Stand-in for the dashboard state model (parameters and item states that the web back end reads and fills).
using System.Collections.Generic;

namespace DevExpress.DashboardCommon {
	public class DashboardState {
		public List<DashboardParameterState> Parameters { get; } = new List<DashboardParameterState>();
		public List<DashboardItemState> Items { get; } = new List<DashboardItemState>();
	}
	public class DashboardParameterState {
		public string Name { get; set; }
		public object Value { get; set; }
	}
	public class DashboardItemState {
		public DashboardItemState() { }
		public DashboardItemState(string itemName) { ItemName = itemName; }
		public string ItemName { get; set; }
		public IList<object[]> MasterFilterValues { get; set; }
		public IList<object> DrillDownValues { get; set; }
		public RangeFilterState RangeFilterState { get; set; }
		public int SelectedLayerIndex { get; set; }
		public string TabPageName { get; set; }
	}
	public class RangeFilterState {
		public string PeriodName { get; set; }
		public RangeFilterSelection Selection { get; set; }
		public bool IsEmpty { get { return string.IsNullOrEmpty(PeriodName) && (Selection == null || Selection.IsEmpty); } }
	}
	public class RangeFilterSelection {
		public object Minimum { get; set; }
		public object Maximum { get; set; }
		public bool IsEmpty { get { return Minimum == null && Maximum == null; } }
	}
}
