/*
 * Adapts the shared grid auto-filter logic to the tree list. The base-class hooks are overridden
 * to build tree-list event args, raise the matching events on the owning tree list, and take
 * editor properties, column lookup and client script function names from its render helper. Values
 * typed into filter cells are converted to the field's type through a property descriptor found by
 * the tree's data helper, with float text normalized first. The search panel column list gains a
 * preview entry when preview search is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using System.Linq;
using System.Collections;
using DevExpress.Web;
using DevExpress.Web.ASPxTreeList;
using DevExpress.Web.ASPxTreeList.Internal;
using DevExpress.Utils;
using DevExpress.Data.Filtering;
using DevExpress.Web.Internal;
using DevExpress.Data;
using DevExpress.Data.Helpers;

namespace DevExpress.Web.ASPxTreeList {
	public class TreeListFilterHelper : GridAutoFilterHelper {
		public const string PreviewUnboundColumnName = "_DXUnboundPreviewColumn_";
		public TreeListFilterHelper(ASPxTreeList owner) : base(owner) {
		}
		public ASPxTreeList TreeList { get { return (ASPxTreeList)Owner; } }
		public TreeListRenderHelper RenderHelper { get { return TreeList.RenderHelper; } }
		protected override bool ShowFilterRowMenu { get { return TreeList.Settings.ShowFilterRowMenu; } }
		protected override bool AllowMultiColumnAutoFilter { get { return RenderHelper.AllowMultiColumnAutoFilter; } }
		/// <summary>
		/// Each key is upcast to IWebGridDataColumnBase so that the base overload can do the work.
		/// </summary>
		public Dictionary<string, CriteriaOperator> CreateMultiColumnAutoFilter(Dictionary<TreeListDataColumn, string> values) {
			return CreateMultiColumnAutoFilter(values.ToDictionary(item => (IWebGridDataColumnBase)item.Key, item => item.Value));
		}
		/// <summary>
		/// The column is passed with as, so a column that is not a TreeListDataColumn reaches the
		/// args as null, whereas CreateCriteriaArgs uses a direct cast, which throws instead.
		/// </summary>
		protected override ASPxGridEditorCreateEventArgs CreateEditorCreateArgs(IWebGridDataColumnBase column, EditPropertiesBase prop, object value) {
			return new ASPxTreeListEditorCreateEventArgs(column as TreeListDataColumn, prop, value);
		}
		protected override ASPxGridEditorEventArgs CreateEditorEventArgs(IWebGridDataColumnBase column, ASPxEditBase editor, object value) {
			return new ASPxTreeListEditorEventArgs(column as TreeListDataColumn, editor, null, value);
		}
		protected override GridAutoFilterEventArgs CreateCriteriaArgs(IWebGridDataColumnBase column, CriteriaOperator criteria, string value, GridViewAutoFilterEventKind kind) {
			return new ASPxTreeListAutoFilterEventArgs((TreeListDataColumn)column, criteria, kind, value);
		}
		protected override GridOnClickRowFilterEventArgs CreateOnClickRowFilterArgs(GridViewAutoFilterEventKind editKind) {
			return new ASPxTreeListOnClickRowFilterEventArgs(editKind);
		}
		protected override CreateEditControlArgs CreateCreateEditControlArgs(object value, Type dataType, EditorInplaceMode mode) {
			return new CreateEditControlArgs(value, dataType, TreeList.ImagesEditors, TreeList.StylesEditors, TreeList, mode, RenderHelper.InplaceAllowEditorSizeRecalc);
		}
		/// <summary>
		/// These casts depend on the args having been built by the matching Create override above;
		/// args of any other type would throw InvalidCastException.
		/// </summary>
		protected override void RaiseAutoFilterEditorCreate(ASPxGridEditorCreateEventArgs args) {
			TreeList.RaiseAutoFilterEditorCreate((ASPxTreeListEditorCreateEventArgs)args);
		}
		protected override void RaiseAutoFilterEditorInitialize(ASPxGridEditorEventArgs args) {
			TreeList.RaiseAutoFilterEditorInitialize((ASPxTreeListEditorEventArgs)args);
		}
		protected override void RaiseProcessColumnAutoFilter(GridAutoFilterEventArgs e) {
			TreeList.RaiseProcessColumnAutoFilter((ASPxTreeListAutoFilterEventArgs)e);
		}
		protected override void RaiseProcessOnClickRowFilter(GridOnClickRowFilterEventArgs args) {
			TreeList.RaiseProcessOnClickRowFilter((ASPxTreeListOnClickRowFilterEventArgs)args);
		}
		protected override EditPropertiesBase CreatePropertiesByDataType(Type type) {
			return RenderHelper.CreatePropertiesByDataType(type);
		}
		protected override IWebGridDataColumnBase FindDataColumn(string fieldName) {
			return TreeList.FindDataColumn(fieldName);
		}
		protected override string GetFilterOnChangedFunction() {
			return RenderHelper.GetFilterOnChangedFunction();
		}
		protected override string GetFilterOnKeyPressFunction() {
			return RenderHelper.GetFilterOnKeyPressFunction();
		}
		protected override string GetFilterOnSpecKeyPressFunction() {
			return RenderHelper.GetFilterOnSpecKeyPressFunction();
		}
		protected override string GetFilterOnUserInputFunction() {
			return RenderHelper.GetFilterOnUserInputFunction();
		}
		/// <summary>
		/// The caption is whatever the column's ToString returns.
		/// </summary>
		protected override string GetHeaderCaption(IWebGridDataColumnBase column) {
			return column.ToString();
		}
		/// <summary>
		/// Null is returned as is, and a field with no property descriptor yields null. A string
		/// bound for a float-typed field is first normalized with the invariant culture, then
		/// converted to the column's type.
		/// </summary>
		protected internal override object ConvertValue(string fieldName, object value) {
			if(value == null) return value;
			if(value is string && DataUtils.IsFloatType(TreeList.TreeDataHelper.GetFieldType(fieldName))) {
				value = DataUtils.FixFloatingPoint(value.ToString(), CultureInfo.InvariantCulture);
			}
			DataColumnInfo col = CreateDataColumnInfo(fieldName);
			if(col == null) return null;
			try {
				return ConvertColumnValue(col, value);
			} catch {
				return value;
			}
		}
		/// <summary>
		/// Override point that lets a subclass change how a single value is converted.
		/// </summary>
		protected virtual object ConvertColumnValue(DataColumnInfo column, object value) {
			return column.ConvertValue(value);
		}
		/// <summary>
		/// Returns null when the tree's data helper finds no property descriptor for the field
		/// name.
		/// </summary>
		protected internal DataColumnInfo CreateDataColumnInfo(string fieldName) {
			PropertyDescriptor prop = TreeList.TreeDataHelper.FindPropertyDescriptor(fieldName);
			if(prop != null)
				return new DataColumnInfo(prop, true);
			return null;
		}
		protected override ICollection CreateSearchPanelColumnInfoList() {
			// OfType keeps only the wrapper items from the base list, so entries of any other type
			// are dropped.
			List<SearchPanelColumnInfoWrapperBase> wrappers = base.CreateSearchPanelColumnInfoList().OfType<SearchPanelColumnInfoWrapperBase>().ToList();
			if(RenderHelper.IsPreviewSearchEnabled) {
				// The preview wrapper is appended after all the base entries.
				wrappers.Add(new SearchPanelPreviewColumnInfoWrapper(TreeList));
			}
			return wrappers;
		}
	}
}
