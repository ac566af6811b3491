// Stand-in for the web control framework: grid settings, editor properties and the auto-filter helper (called members only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Web.ASPxTreeList")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DashboardWeb.WebForms")]

namespace DevExpress.Web {
	public interface IDataColumnAdapter { string FilterExpression { get; } bool HasHeaderFilter { get; } }
	public interface IWebGridColumn {
		string Name { get; set; }
		string Caption { get; set; }
		int VisibleIndex { get; set; }
		bool Visible { get; set; }
		GridExportAppearanceBase ExportCellStyle { get; }
	}
	public interface IWebGridDataColumnBase {
		string FieldName { get; set; }
		UnboundColumnType UnboundType { get; set; }
		string UnboundExpression { get; set; }
		int SortIndex { get; set; }
		ColumnSortOrder SortOrder { get; set; }
		bool ReadOnly { get; set; }
		EditPropertiesBase PropertiesEdit { get; set; }
		IDataColumnAdapter BaseAdapter { get; }
	}
	public interface IFilterColumn { FilterColumnClauseClass ClauseClass { get; } int Index { get; } EditPropertiesBase PropertiesEdit { get; } }
	public interface IFilterablePropertyInfo { string DisplayName { get; } string PropertyName { get; } Type PropertyType { get; } }
	public interface IDateEditIDResolver { string GetDateEditIdByDataItemName(string dataItemName); string[] GetPossibleDataItemNames(); }
	public class GridExportAppearanceBase : AppearanceStyleBase { }

	public class EditPropertiesBase : PropertiesBase {
		public EditPropertiesBase(IPropertiesOwner owner = null) : base(owner) { }
		public string DisplayFormatString { get { return GetStringProperty("DisplayFormatString", string.Empty); } set { SetStringProperty("DisplayFormatString", string.Empty, value); } }
	}
	public class TextBoxProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class DateEditProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class CheckBoxProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class MemoProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class SpinEditProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class ComboBoxProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class TokenBoxProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class DropDownEditProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class ButtonEditProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class HyperLinkProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class ImageEditProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class BinaryImageEditProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class ProgressBarProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class ColorEditProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);
	public class TimeEditProperties(IPropertiesOwner owner = null) : EditPropertiesBase(owner);

	public class GridEditFormPopupSettings(IPropertiesOwner owner) : PropertiesBase(owner);
	public class GridCustomizationWindowPopupSettings(IPropertiesOwner owner) : PropertiesBase(owner);
	public class GridHeaderFilterPopupSettings(IPropertiesOwner owner) : PropertiesBase(owner);
	public class GridFilterControlPopupSettings(IPropertiesOwner owner) : PropertiesBase(owner);
	public class ASPxGridFilterControlSettings(IPropertiesOwner owner) : PropertiesBase(owner);
	public abstract class ASPxGridPopupControlSettings : PropertiesBase {
		GridEditFormPopupSettings editForm;
		GridCustomizationWindowPopupSettings customizationWindow;
		GridHeaderFilterPopupSettings headerFilter;
		GridFilterControlPopupSettings filterControl;
		protected ASPxGridPopupControlSettings(IPropertiesOwner owner) : base(owner) { }
		public GridEditFormPopupSettings EditForm { get { return editForm ?? (editForm = CreateEditFormSettings()); } }
		public GridCustomizationWindowPopupSettings CustomizationWindow { get { return customizationWindow ?? (customizationWindow = CreateCustomizationPopupSettings()); } }
		public GridHeaderFilterPopupSettings HeaderFilter { get { return headerFilter ?? (headerFilter = CreateHeaderFilterPopupSettings()); } }
		public GridFilterControlPopupSettings FilterControl { get { return filterControl ?? (filterControl = CreateFilterControlPopupSettings()); } }
		protected abstract GridEditFormPopupSettings CreateEditFormSettings();
		protected abstract GridCustomizationWindowPopupSettings CreateCustomizationPopupSettings();
		protected abstract GridHeaderFilterPopupSettings CreateHeaderFilterPopupSettings();
		protected abstract GridFilterControlPopupSettings CreateFilterControlPopupSettings();
	}
	public enum GridViewBatchEditMode { Cell, Row }
	public class GridBatchEditSettings(IPropertiesOwner owner) : PropertiesBase(owner) {
		public GridViewBatchEditMode EditMode { get { return (GridViewBatchEditMode)GetEnumProperty("EditMode", GridViewBatchEditMode.Cell); } set { SetEnumProperty("EditMode", GridViewBatchEditMode.Cell, value); } }
	}
	public class ASPxGridSearchPanelSettings(IPropertiesOwner owner) : PropertiesBase(owner) {
		public string ColumnNames { get { return GetStringProperty("ColumnNames", "*"); } set { SetStringProperty("ColumnNames", "*", value); } }
		public bool SearchInPreview { get { return GetBoolProperty("SearchInPreview", false); } set { SetBoolProperty("SearchInPreview", false, value); } }
	}
	public enum GridCommandButtonType { Edit, New, Delete, Update, Cancel, ApplyFilter, ClearFilter, ApplySearchPanelFilter, ClearSearchPanelFilter }
	public class ASPxGridTextSettingsBase(IPropertiesOwner owner) : PropertiesBase(owner) {
		public string CommandClearFilter { get { return GetStringProperty("CommandClearFilter", string.Empty); } set { SetStringProperty("CommandClearFilter", string.Empty, value); } }
		public string CommandApplyFilter { get { return GetStringProperty("CommandApplyFilter", string.Empty); } set { SetStringProperty("CommandApplyFilter", string.Empty, value); } }
		public string SearchPanelEditorNullText { get { return GetStringProperty("SearchPanelEditorNullText", string.Empty); } set { SetStringProperty("SearchPanelEditorNullText", string.Empty, value); } }
		protected internal virtual string GetCommandButtonText(GridCommandButtonType type, bool isBatchEdit) {
			if(type == GridCommandButtonType.ClearFilter || type == GridCommandButtonType.ClearSearchPanelFilter) return CommandClearFilter;
			if(type == GridCommandButtonType.ApplyFilter || type == GridCommandButtonType.ApplySearchPanelFilter) return CommandApplyFilter;
			// The clear and apply types return the stored text even when it is empty, and every
			// other type returns its enum name, such as "Edit"; the library falls back to
			// localized default captions.
			return type.ToString();
		}
	}
	public class GridColumnDateRangeCalendarSettings : PropertiesBase { }
	public class GridColumnDateRangePickerSettings : PropertiesBase { }
	public class GridColumnDateRangePeriodsSettings : PropertiesBase { }
	public abstract class GridDataColumnHeaderFilterSettings : PropertiesBase {
		GridColumnDateRangeCalendarSettings calendar;
		GridColumnDateRangePickerSettings picker;
		GridColumnDateRangePeriodsSettings periods;
		protected GridDataColumnHeaderFilterSettings(IDataColumnAdapter columnAdapter) { }
		public GridColumnDateRangeCalendarSettings DateRangeCalendarSettings { get { return calendar ?? (calendar = CreateCalendarSettings()); } }
		public GridColumnDateRangePickerSettings DateRangePickerSettings { get { return picker ?? (picker = CreateDateRangePickerSettings()); } }
		public GridColumnDateRangePeriodsSettings DateRangePeriodsSettings { get { return periods ?? (periods = CreateDateRangePeriodsSettings()); } }
		protected abstract GridColumnDateRangeCalendarSettings CreateCalendarSettings();
		protected abstract GridColumnDateRangePickerSettings CreateDateRangePickerSettings();
		protected abstract GridColumnDateRangePeriodsSettings CreateDateRangePeriodsSettings();
	}

	public class ASPxEditBase : WebControl { }
	public enum EditorInplaceMode { StandAlone, Inplace, EditForm }
	public enum GridViewAutoFilterEventKind { CreateCriteria, ExtractDisplayText }
	public class ASPxGridEditorCreateEventArgs(EditPropertiesBase editorProperties, object value) : EventArgs {
		public EditPropertiesBase EditorProperties { get; set; } = editorProperties;
		public object Value { get; set; } = value;
	}
	public class ASPxGridEditorEventArgs(ASPxEditBase editor, object value) : EventArgs {
		public ASPxEditBase Editor { get; } = editor;
		public object Value { get; } = value;
	}
	public class GridAutoFilterEventArgs(CriteriaOperator criteria, GridViewAutoFilterEventKind kind, string value) : EventArgs {
		public CriteriaOperator Criteria { get; set; } = criteria;
		public GridViewAutoFilterEventKind Kind { get; } = kind;
		public string Value { get; set; } = value;
	}
	public class GridOnClickRowFilterEventArgs(GridViewAutoFilterEventKind kind) : EventArgs {
		public GridViewAutoFilterEventKind Kind { get; } = kind;
	}
	/// <summary>
	/// In this stub the images, styles, owner and allowSizeRecalc arguments are ignored, and only
	/// the edit value, data type and mode are kept; the library's arguments also expose the others
	/// to the editor being created.
	/// </summary>
	public class CreateEditControlArgs(object editValue, Type dataType, object images, object styles, object owner, EditorInplaceMode mode, bool allowSizeRecalc) {
		public object EditValue { get; } = editValue;
		public Type DataType { get; } = dataType;
		public EditorInplaceMode InplaceMode { get; } = mode;
	}

	public abstract class GridAutoFilterHelper {
		protected GridAutoFilterHelper(ASPxWebControl owner) { Owner = owner; }
		public ASPxWebControl Owner { get; private set; }
		protected abstract bool ShowFilterRowMenu { get; }
		protected abstract bool AllowMultiColumnAutoFilter { get; }
		public Dictionary<string, CriteriaOperator> CreateMultiColumnAutoFilter(Dictionary<IWebGridDataColumnBase, string> values) {
			Dictionary<string, CriteriaOperator> result = new Dictionary<string, CriteriaOperator>();
			foreach(KeyValuePair<IWebGridDataColumnBase, string> pair in values) {
				GridAutoFilterEventArgs args = CreateCriteriaArgs(pair.Key, null, pair.Value, GridViewAutoFilterEventKind.CreateCriteria);
				RaiseProcessColumnAutoFilter(args);
				result[pair.Key.FieldName] = args.Criteria;
				if(!AllowMultiColumnAutoFilter) break;
			}
			return result;
		}
		protected abstract ASPxGridEditorCreateEventArgs CreateEditorCreateArgs(IWebGridDataColumnBase column, EditPropertiesBase prop, object value);
		protected abstract ASPxGridEditorEventArgs CreateEditorEventArgs(IWebGridDataColumnBase column, ASPxEditBase editor, object value);
		protected abstract GridAutoFilterEventArgs CreateCriteriaArgs(IWebGridDataColumnBase column, CriteriaOperator criteria, string value, GridViewAutoFilterEventKind kind);
		protected abstract GridOnClickRowFilterEventArgs CreateOnClickRowFilterArgs(GridViewAutoFilterEventKind editKind);
		protected abstract CreateEditControlArgs CreateCreateEditControlArgs(object value, Type dataType, EditorInplaceMode mode);
		protected abstract void RaiseAutoFilterEditorCreate(ASPxGridEditorCreateEventArgs args);
		protected abstract void RaiseAutoFilterEditorInitialize(ASPxGridEditorEventArgs args);
		protected abstract void RaiseProcessColumnAutoFilter(GridAutoFilterEventArgs e);
		protected abstract void RaiseProcessOnClickRowFilter(GridOnClickRowFilterEventArgs args);
		protected abstract EditPropertiesBase CreatePropertiesByDataType(Type type);
		protected abstract IWebGridDataColumnBase FindDataColumn(string fieldName);
		protected abstract string GetFilterOnChangedFunction();
		protected abstract string GetFilterOnKeyPressFunction();
		protected abstract string GetFilterOnSpecKeyPressFunction();
		protected abstract string GetFilterOnUserInputFunction();
		protected abstract string GetHeaderCaption(IWebGridDataColumnBase column);
		protected internal abstract object ConvertValue(string fieldName, object value);
		protected virtual ICollection CreateSearchPanelColumnInfoList() { return new List<Internal.SearchPanelColumnInfoWrapperBase>(); }
	}
}
namespace DevExpress.Web.Internal {
	public abstract class SearchPanelColumnInfoWrapperBase { }
}
