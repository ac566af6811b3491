// Stand-in for the tree list control and its helpers, which 006's columns, settings and styles call; compiled into 006's assembly.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxTreeList {
	public enum TreeListCommandColumnButtonType { Edit, New, Delete, Update, Cancel, ApplySearchPanelFilter, ClearSearchPanelFilter, ApplyFilter, ClearFilter }
	public enum TreeListColumnSortMode { Default, Value, DisplayText }
	public enum TreeListColumnEditCaptionLocation { Near, Top, None }
	public class TreeListCellStyle : AppearanceStyle { }
	public class TreeListNodeStyle : AppearanceStyle { }
	public class TreeListIndentStyleBase : AppearanceStyle { }
	public class TreeListFilterCellStyle : AppearanceStyle { }
	public class TreeListHeaderTemplateContainer : System.Web.UI.Control { }
	public class TreeListFooterCellTemplateContainer : System.Web.UI.Control { }
	public class TreeListDataCellTemplateContainer : System.Web.UI.Control { }
	public class TreeListEditCellTemplateContainer : System.Web.UI.Control { }
	public class TreeListSettingsPopupEditForm(IPropertiesOwner owner) : GridEditFormPopupSettings(owner);
	public class ASPxTreeListPrintSettings(IPropertiesOwner owner) : PropertiesBase(owner) {
		public virtual void Assign(ASPxTreeListPrintSettings source) { base.Assign(source); }
	}
	public class ASPxTreeListEditorCreateEventArgs(TreeListDataColumn column, EditPropertiesBase prop, object value) : ASPxGridEditorCreateEventArgs(prop, value) {
		public TreeListDataColumn Column { get; } = column;
	}
	public class ASPxTreeListEditorEventArgs(TreeListDataColumn column, ASPxEditBase editor, object nodeKey, object value) : ASPxGridEditorEventArgs(editor, value) {
		public TreeListDataColumn Column { get; } = column;
	}
	public class ASPxTreeListAutoFilterEventArgs(TreeListDataColumn column, Data.Filtering.CriteriaOperator criteria, GridViewAutoFilterEventKind kind, string value) : GridAutoFilterEventArgs(criteria, kind, value) {
		public TreeListDataColumn Column { get; } = column;
	}
	public class ASPxTreeListOnClickRowFilterEventArgs(GridViewAutoFilterEventKind kind) : GridOnClickRowFilterEventArgs(kind);

	/// <summary>The column's adapter: its filter text and filter description come from the column.</summary>
	public class TreeListColumnAdapter(TreeListDataColumn column) : IDataColumnAdapter, IFilterColumn, IFilterablePropertyInfo {
		public string FilterExpression { get; set; } = string.Empty;
		public bool HasHeaderFilter { get { return column.AllowHeaderFilter == Utils.DefaultBoolean.True; } }
		Data.Filtering.Helpers.FilterColumnClauseClass IFilterColumn.ClauseClass { get { return Data.Filtering.Helpers.FilterColumnClauseClass.Generic; } }
		int IFilterColumn.Index { get { return column.Index; } }
		EditPropertiesBase IFilterColumn.PropertiesEdit { get { return column.PropertiesEdit; } }
		string IFilterablePropertyInfo.DisplayName { get { return column.ToString(); } }
		string IFilterablePropertyInfo.PropertyName { get { return column.FieldName; } }
		Type IFilterablePropertyInfo.PropertyType { get { return column.GetColumnType(); } }
	}

	public class TreeListSettingsLoadingPanel {
		public string Text { get; set; } = "Loading&hellip;";
	}
	public class TreeListSettings {
		public bool ShowFilterRowMenu { get; set; }
		public AutoFilterCondition AutoFilterCondition { get; set; } = AutoFilterCondition.BeginsWith;
	}
	/// <summary>Field types of the bound data, read from the data source's item properties.</summary>
	public class TreeListDataHelper(ASPxTreeList treeList) {
		public PropertyDescriptor FindPropertyDescriptor(string fieldName) {
			return treeList.DataSource == null ? null : ListBindingHelper.GetListItemProperties(treeList.DataSource).Find(fieldName, false);
		}
		public Type GetFieldType(string fieldName) {
			PropertyDescriptor descriptor = FindPropertyDescriptor(fieldName);
			return descriptor != null ? descriptor.PropertyType : typeof(object);
		}
	}
	public class TreeListRenderHelper(ASPxTreeList treeList) {
		public bool AllowMultiColumnAutoFilter { get { return true; } }
		public bool InplaceAllowEditorSizeRecalc { get { return false; } }
		public bool IsPreviewSearchEnabled { get { return false; } }
		public EditPropertiesBase CreatePropertiesByDataType(Type type) {
			if(type == typeof(DateTime)) return new DateEditProperties();
			if(type == typeof(bool)) return new CheckBoxProperties();
			return new TextBoxProperties();
		}
		public string GetEditorId(TreeListDataColumn column) { return treeList.ClientID + "_DXFREditorcol" + column.Index; }
		public string GetFilterOnChangedFunction() { return "ASPx.TLAutoFilterEditorChanged"; }
		public string GetFilterOnKeyPressFunction() { return "ASPx.TLAutoFilterEditorKeyPress"; }
		public string GetFilterOnSpecKeyPressFunction() { return "ASPx.TLAutoFilterEditorSpecKeyPress"; }
		public string GetFilterOnUserInputFunction() { return "ASPx.TLAutoFilterEditorUserInput"; }
	}

	/// <summary>The tree list control: holds its columns and settings; rendering and data processing are not part of the stand-in.</summary>
	public class ASPxTreeList : ASPxWebControl, IWebColumnsOwner, IPropertiesOwner {
		public ASPxTreeList() {
			Columns = new TreeListColumnCollection(this);
			RenderHelper = new TreeListRenderHelper(this);
			TreeDataHelper = new TreeListDataHelper(this);
		}
		public TreeListColumnCollection Columns { get; private set; }
		public TreeListSettings Settings { get; } = new TreeListSettings();
		public TreeListSettingsLoadingPanel SettingsLoadingPanel { get; } = new TreeListSettingsLoadingPanel();
		public TreeListRenderHelper RenderHelper { get; private set; }
		public TreeListDataHelper TreeDataHelper { get; private set; }
		public object DataSource { get; set; }
		public bool AutoGenerateColumns { get; set; } = true;
		/// <summary>
		/// ImagesEditors and StylesEditors always give null in this stub, unlike ASPxTreeList,
		/// where they give the image and style settings that the control applies to its editors.
		/// </summary>
		public object ImagesEditors { get { return null; } }
		public object StylesEditors { get { return null; } }
		public event EventHandler<ASPxTreeListEditorCreateEventArgs> AutoFilterCellEditorCreate;
		public event EventHandler<ASPxTreeListEditorEventArgs> AutoFilterCellEditorInitialize;
		public event EventHandler<ASPxTreeListAutoFilterEventArgs> ProcessColumnAutoFilter;
		public event EventHandler<ASPxTreeListOnClickRowFilterEventArgs> ProcessOnClickRowFilter;
		internal void RaiseAutoFilterEditorCreate(ASPxTreeListEditorCreateEventArgs e) { AutoFilterCellEditorCreate?.Invoke(this, e); }
		internal void RaiseAutoFilterEditorInitialize(ASPxTreeListEditorEventArgs e) { AutoFilterCellEditorInitialize?.Invoke(this, e); }
		internal void RaiseProcessColumnAutoFilter(ASPxTreeListAutoFilterEventArgs e) { ProcessColumnAutoFilter?.Invoke(this, e); }
		internal void RaiseProcessOnClickRowFilter(ASPxTreeListOnClickRowFilterEventArgs e) { ProcessOnClickRowFilter?.Invoke(this, e); }
		IEnumerable<TreeListDataColumn> DataColumns { get { return Columns.OfType<TreeListDataColumn>(); } }
		internal TreeListDataColumn FindDataColumn(string fieldName) { return DataColumns.FirstOrDefault(c => c.FieldName == fieldName); }
		internal void UpdateDataColumnSortIndex(TreeListDataColumn column, int index) { column.SetSortIndex(index); OnSortChanged(); }
		internal void UpdateDataColumnSortOrder(TreeListDataColumn column, ColumnSortOrder order) {
			column.SetSortOrder(order);
			if(order != ColumnSortOrder.None && column.SortIndex < 0) column.SetSortIndex(DataColumns.Count(c => c.SortIndex > -1));
			OnSortChanged();
		}
		internal void OnSortChanged() { }
		internal void AutoFilterByColumn(TreeListDataColumn column, string value) {
			((TreeListColumnAdapter)column.ColumnAdapter).FilterExpression = string.IsNullOrEmpty(value) ? string.Empty : "[" + column.FieldName + "] = '" + value.Replace("'", "''") + "'";
		}
		void IWebColumnsOwner.OnColumnCollectionChanged() { }
		void IPropertiesOwner.Changed(PropertiesBase properties) { }
	}
}
namespace DevExpress.Web.ASPxTreeList.Internal {
	public class SearchPanelPreviewColumnInfoWrapper(ASPxTreeList treeList) : SearchPanelColumnInfoWrapperBase;
}
namespace DevExpress.Web.ASPxTreeList.Localization {
	public enum ASPxTreeListStringId {
		CustomizationWindowCaption, PopupEditFormCaption, CommandEdit, CommandNew, CommandDelete, CommandRecover, CommandUpdate, CommandCancel,
		ConfirmDelete, RecursiveDeleteError, Alt_Expand, Alt_Collapse, Alt_SortedAscending, Alt_SortedDescending, Alt_DragAndDropHideColumnIcon,
		Toolbar_FullExpand, Toolbar_FullCollapse, Toolbar_ClearSorting, Toolbar_ShowFooter, Toolbar_ShowFilterRow, Toolbar_ShowFilterRowMenu,
		Toolbar_ClearFilter, Toolbar_ShowCustomizationWindow, Toolbar_NewRoot, Toolbar_New, Toolbar_Edit, Toolbar_Delete, Toolbar_Update,
		Toolbar_Cancel, Toolbar_ExpandNode, Toolbar_CollapseNode, Toolbar_Refresh, Toolbar_ExportTo, ConfirmOnLosingBatchChanges
	}
}
