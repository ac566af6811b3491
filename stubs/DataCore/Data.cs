// Stand-in for the base data library: column enums, criteria and column info (called members only).
using System;
using System.ComponentModel;

namespace DevExpress.Data {
	public enum ColumnSortOrder { None, Ascending, Descending }
	public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
	public enum ColumnFilterMode { Value, DisplayText }
	public enum AutoFilterCondition { Default, BeginsWith, EndsWith, Contains, DoesNotContain, Equals, Less, LessOrEqual, Greater, GreaterOrEqual, NotEqual, Like }
}
namespace DevExpress.Data.Helpers {
	public class DataColumnInfo {
		readonly PropertyDescriptor descriptor;
		/// <summary>
		/// The visible argument is ignored in this stub, while the library's column info keeps it.
		/// </summary>
		public DataColumnInfo(PropertyDescriptor descriptor, bool visible) { this.descriptor = descriptor; }
		public object ConvertValue(object value) {
			if(value == null || descriptor.PropertyType.IsInstanceOfType(value)) return value;
			Type type = Nullable.GetUnderlyingType(descriptor.PropertyType) ?? descriptor.PropertyType;
			return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
namespace DevExpress.Data.Filtering {
	public abstract class CriteriaOperator { }
}
namespace DevExpress.Data.Filtering.Helpers {
	public enum FilterColumnClauseClass { Generic, String, DateTime, Lookup, Blob }
}
namespace DevExpress.Data {
	public interface IParameter {
		string Name { get; }
		object Value { get; set; }
		System.Type Type { get; }
	}
	public interface IDataSessionConsumer { string GetDataSessionId(); }
	public class EmptyDataSessionConsumer : IDataSessionConsumer { public string GetDataSessionId() { return string.Empty; } }
}
namespace DevExpress.Data { public class ResFinder { } }
