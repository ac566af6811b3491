/*
 * Two integer-valued dictionaries, keyed by data column or by integer; GetColumns returns a new
 * list copied from the keys.
 */
namespace DevExpress.Web.ASPxTreeList.Export {
    using System.Collections.Generic;

    public class ColumnWidthsType : Dictionary<TreeListDataColumn, int> {
        public List<TreeListDataColumn> GetColumns() {
            return new List<TreeListDataColumn>(Keys);
        }
    }

    public class RowHeightsType : Dictionary<int, int> { }
}
