using System;
using System.Text;
using System.ComponentModel;
using DevExpress.Data;
using DevExpress.Web;
using DevExpress.Web.ASPxTreeList.Internal;
using DevExpress.Web.ASPxTreeList.Localization;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxTreeList {
	public class TreeListSettingsText : ASPxGridTextSettingsBase {
		public TreeListSettingsText(ASPxTreeList treeList)
			: base(treeList) {
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextTreeList")]
		public ASPxTreeList TreeList {
			get { return (ASPxTreeList)Owner; }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextConfirmDelete"),
#endif
		NotifyParentProperty(true),
		DefaultValue("Confirm Delete?"),
		Localizable(true)
		]
		public string ConfirmDelete {
			get { return GetStringProperty("ConfirmDelete", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.ConfirmDelete)); }
			set { SetStringProperty("ConfirmDelete", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.ConfirmDelete), value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextConfirmOnLosingBatchChanges"),
		DefaultValue("Are you sure you want to perform the action? All unsaved grid data will be lost."),
		NotifyParentProperty(true),
		Localizable(true)
		]
		public string ConfirmOnLosingBatchChanges {
			get { return GetStringProperty("ConfirmOnLosingBatchChanges", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.ConfirmOnLosingBatchChanges)); }
			set { SetStringProperty("ConfirmOnLosingBatchChanges", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.ConfirmOnLosingBatchChanges), value); }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCommandEdit"),
#endif
		NotifyParentProperty(true),
		DefaultValue("Edit"),
		Localizable(true)
		]
		public string CommandEdit {
			get { return GetStringProperty("CommandEdit", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandEdit)); }
			set { SetStringProperty("CommandEdit", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandEdit), value); }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCommandNew"),
#endif
		NotifyParentProperty(true),
		DefaultValue("New"),
		Localizable(true)
		]
		public string CommandNew {
			get { return GetStringProperty("CommandNew", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandNew)); }
			set { SetStringProperty("CommandNew", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandNew), value); }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCommandDelete"),
#endif
		NotifyParentProperty(true),
		DefaultValue("Delete"),
		Localizable(true)
		]
		public string CommandDelete {
			get { return GetStringProperty("CommandDelete", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandDelete)); }
			set { SetStringProperty("CommandDelete", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandDelete), value); }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCommandRecover"),
#endif
		NotifyParentProperty(true),
		DefaultValue("Recover"),
		Localizable(true)
		]
		public string CommandRecover {
			get { return GetStringProperty("CommandRecover", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandRecover)); }
			set { SetStringProperty("CommandRecover", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandRecover), value); }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCommandUpdate"),
#endif
		NotifyParentProperty(true),
		DefaultValue("Update"),
		Localizable(true)
		]
		public string CommandUpdate {
			get { return GetStringProperty("CommandUpdate", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandUpdate)); }
			set { SetStringProperty("CommandUpdate", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandUpdate), value); }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCommandCancel"),
#endif
		NotifyParentProperty(true),
		DefaultValue("Cancel"),
		Localizable(true)
		]
		public string CommandCancel {
			get { return GetStringProperty("CommandCancel", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandCancel)); }
			set { SetStringProperty("CommandCancel", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.CommandCancel), value); }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCommandClearFilter"),
		DefaultValue(""),
		NotifyParentProperty(true),
		Localizable(true)]
		public string CommandClearFilter {
			get { return base.CommandClearFilter; }
			set { base.CommandClearFilter = value; }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCommandApplyFilter"),
		DefaultValue(""),
		NotifyParentProperty(true), Localizable(true)]
		public string CommandApplyFilter {
			get { return base.CommandApplyFilter; }
			set { base.CommandApplyFilter = value; }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextRecursiveDeleteError"),
		NotifyParentProperty(true),
		DefaultValue("The node has descendant nodes."),
		Localizable(true)
		]
		public string RecursiveDeleteError {
			get { return GetStringProperty("RecursiveDeleteError", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.RecursiveDeleteError)); }
			set { SetStringProperty("RecursiveDeleteError", ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.RecursiveDeleteError), value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarFullExpand"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarFullExpand {
			get { return GetStringProperty("ToolbarFullExpand", string.Empty); }
			set { SetStringProperty("ToolbarFullExpand", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarFullCollapse"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarFullCollapse {
			get { return GetStringProperty("ToolbarFullCollapse", string.Empty); }
			set { SetStringProperty("ToolbarFullCollapse", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarClearSorting"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarClearSorting {
			get { return GetStringProperty("ToolbarClearSorting", string.Empty); }
			set { SetStringProperty("ToolbarClearSorting", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarShowFooter"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarShowFooter {
			get { return GetStringProperty("ToolbarShowFooter", string.Empty); }
			set { SetStringProperty("ToolbarShowFooter", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarShowFilterRow"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarShowFilterRow {
			get { return GetStringProperty("ToolbarShowFilterRow", string.Empty); }
			set { SetStringProperty("ToolbarShowFilterRow", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarShowFilterRowMenu"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarShowFilterRowMenu {
			get { return GetStringProperty("ToolbarShowFilterRowMenu", string.Empty); }
			set { SetStringProperty("ToolbarShowFilterRowMenu", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarClearFilter"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarClearFilter {
			get { return GetStringProperty("ToolbarClearFilter", string.Empty); }
			set { SetStringProperty("ToolbarClearFilter", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarShowCustomizationWindow"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarShowCustomizationWindow {
			get { return GetStringProperty("ToolbarShowCustomizationWindow", string.Empty); }
			set { SetStringProperty("ToolbarShowCustomizationWindow", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarExpandNode"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarExpandNode {
			get { return GetStringProperty("ToolbarExpandNode", string.Empty); }
			set { SetStringProperty("ToolbarExpandNode", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarCollapseNode"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarCollapseNode {
			get { return GetStringProperty("ToolbarCollapseNode", string.Empty); }
			set { SetStringProperty("ToolbarCollapseNode", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarRefresh"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarRefresh {
			get { return GetStringProperty("ToolbarRefresh", string.Empty); }
			set { SetStringProperty("ToolbarRefresh", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarNewRoot"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarNewRoot {
			get { return GetStringProperty("ToolbarNewRoot", string.Empty); }
			set { SetStringProperty("ToolbarNewRoot", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarNew"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarNew {
			get { return GetStringProperty("ToolbarNew", string.Empty); }
			set { SetStringProperty("ToolbarNew", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarEdit"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarEdit {
			get { return GetStringProperty("ToolbarEdit", string.Empty); }
			set { SetStringProperty("ToolbarEdit", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarDelete"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarDelete {
			get { return GetStringProperty("ToolbarDelete", string.Empty); }
			set { SetStringProperty("ToolbarDelete", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarUpdate"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarUpdate {
			get { return GetStringProperty("ToolbarUpdate", string.Empty); }
			set { SetStringProperty("ToolbarUpdate", string.Empty, value); }
		}
		[
		DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarCancel"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)
		]
		public string ToolbarCancel {
			get { return GetStringProperty("ToolbarCancel", string.Empty); }
			set { SetStringProperty("ToolbarCancel", string.Empty, value); }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextToolbarExportTo"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(true)]
		public string ToolbarExportTo {
			get { return GetStringProperty("ToolbarExportTo", string.Empty); }
			set { SetStringProperty("ToolbarExportTo", string.Empty, value); }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCustomizationWindowCaption"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(false)]
		public string CustomizationWindowCaption {
			get { return GetStringProperty("CustomizationWindowCaption", string.Empty); }
			set { SetStringProperty("CustomizationWindowCaption", string.Empty, value); }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextCustomizationWindowFooterText"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Localizable(false)]
		public string CustomizationWindowFooterText {
			get { return GetStringProperty("CustomizationWindowFooterText", string.Empty); }
			set { SetStringProperty("CustomizationWindowFooterText", string.Empty, value); }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsTextLoadingPanelText"),
		NotifyParentProperty(true),
		DefaultValue("Loading&hellip;"),
		Localizable(false)]
		public string LoadingPanelText {
			get { return TreeList != null ? TreeList.SettingsLoadingPanel.Text : null; }
			set { if(TreeList != null) TreeList.SettingsLoadingPanel.Text = value; }
		}
		#region Getter
		protected internal string GetToolbarFullExpand() {
			if(!String.IsNullOrEmpty(ToolbarFullExpand))
				return ToolbarFullExpand;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_FullExpand);
		}
		protected internal string GetToolbarFullCollapse() {
			if(!String.IsNullOrEmpty(ToolbarFullCollapse))
				return ToolbarFullCollapse;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_FullCollapse);
		}
		protected internal string GetToolbarClearSorting() {
			if(!String.IsNullOrEmpty(ToolbarClearSorting))
				return ToolbarClearSorting;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_ClearSorting);
		}
		protected internal string GetToolbarShowFooter() {
			if(!String.IsNullOrEmpty(ToolbarShowFooter))
				return ToolbarShowFooter;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_ShowFooter);
		}
		protected internal string GetToolbarShowFilterRow() {
			if(!String.IsNullOrEmpty(ToolbarShowFilterRow))
				return ToolbarShowFilterRow;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_ShowFilterRow);
		}
		protected internal string GetToolbarShowFilterRowMenu() {
			if(!String.IsNullOrEmpty(ToolbarShowFilterRowMenu))
				return ToolbarShowFilterRowMenu;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_ShowFilterRowMenu);
		}
		protected internal string GetToolbarClearFilter() {
			if(!String.IsNullOrEmpty(ToolbarClearFilter))
				return ToolbarClearFilter;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_ClearFilter);
		}
		protected internal string GetToolbarShowCustomizationWindow() {
			if(!String.IsNullOrEmpty(ToolbarShowCustomizationWindow))
				return ToolbarShowCustomizationWindow;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_ShowCustomizationWindow);
		}
		protected internal string GetToolbarExpandNode() {
			if(!String.IsNullOrEmpty(ToolbarExpandNode))
				return ToolbarExpandNode;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_ExpandNode);
		}
		protected internal string GetToolbarCollapseNode() {
			if(!String.IsNullOrEmpty(ToolbarCollapseNode))
				return ToolbarCollapseNode;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_CollapseNode);
		}
		protected internal string GetToolbarRefresh() {
			if(!String.IsNullOrEmpty(ToolbarRefresh))
				return ToolbarRefresh;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_Refresh);
		}
		protected internal string GetToolbarNewRoot() {
			if(!String.IsNullOrEmpty(ToolbarNewRoot))
				return ToolbarNewRoot;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_NewRoot);
		}
		protected internal string GetToolbarNew() {
			if(!String.IsNullOrEmpty(ToolbarNew))
				return ToolbarNew;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_New);
		}
		protected internal string GetToolbarEdit() {
			if(!String.IsNullOrEmpty(ToolbarEdit))
				return ToolbarEdit;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_Edit);
		}
		protected internal string GetToolbarDelete() {
			if(!String.IsNullOrEmpty(ToolbarDelete))
				return ToolbarDelete;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_Delete);
		}
		protected internal string GetToolbarUpdate() {
			if(!String.IsNullOrEmpty(ToolbarUpdate))
				return ToolbarUpdate;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_Update);
		}
		protected internal string GetToolbarCancel() {
			if(!String.IsNullOrEmpty(ToolbarCancel))
				return ToolbarCancel;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_Cancel);
		}
		protected internal string GetToolbarExport() {
			if(!String.IsNullOrEmpty(ToolbarExportTo))
				return ToolbarExportTo;
			return ASPxTreeListLocalizer.GetString(ASPxTreeListStringId.Toolbar_ExportTo);
		}
		protected internal virtual string GetCommandButtonText(TreeListCommandColumnButtonType buttonType) {
			return GetCommandButtonText(ConvertCommandColumnButtonType(buttonType), false);
		}
		protected internal GridCommandButtonType ConvertCommandColumnButtonType(TreeListCommandColumnButtonType buttonType) {
			switch(buttonType) {
				case TreeListCommandColumnButtonType.ApplySearchPanelFilter:
					return GridCommandButtonType.ApplySearchPanelFilter;
				case TreeListCommandColumnButtonType.ClearSearchPanelFilter:
					return GridCommandButtonType.ClearSearchPanelFilter;
				case TreeListCommandColumnButtonType.ApplyFilter:
					return GridCommandButtonType.ApplyFilter;
				case TreeListCommandColumnButtonType.ClearFilter:
					return GridCommandButtonType.ClearFilter;
				default:
					throw new ArgumentException();
			}
		}
		#endregion
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			TreeListSettingsText textSource = source as TreeListSettingsText;
			if(textSource != null) {
				CommandCancel = textSource.CommandCancel;
				CommandDelete = textSource.CommandDelete;
				CommandEdit = textSource.CommandEdit;
				CommandNew = textSource.CommandNew;
				CommandUpdate = textSource.CommandUpdate;
				ConfirmDelete = textSource.ConfirmDelete;
				CommandRecover = textSource.CommandRecover;
				RecursiveDeleteError = textSource.RecursiveDeleteError;
				ToolbarFullExpand = textSource.ToolbarFullExpand;
				ToolbarFullCollapse = textSource.ToolbarFullCollapse;
				ToolbarClearSorting = textSource.ToolbarClearSorting;
				ToolbarShowCustomizationWindow = textSource.ToolbarShowCustomizationWindow;
				ToolbarExpandNode = textSource.ToolbarExpandNode;
				ToolbarCollapseNode = textSource.ToolbarCollapseNode;
				ToolbarRefresh = textSource.ToolbarRefresh;
				ToolbarNewRoot = textSource.ToolbarNewRoot;
				ToolbarNew = textSource.ToolbarNew;
				ToolbarEdit = textSource.ToolbarEdit;
				ToolbarDelete = textSource.ToolbarDelete;
				ToolbarShowFooter = textSource.ToolbarShowFooter;
				ToolbarShowFilterRow = textSource.ToolbarShowFilterRow;
				ToolbarShowFilterRowMenu = textSource.ToolbarShowFilterRowMenu;
				ToolbarClearFilter = textSource.ToolbarClearFilter;
				ToolbarUpdate = textSource.ToolbarUpdate;
				ToolbarCancel = textSource.ToolbarCancel;
				ToolbarExportTo = textSource.ToolbarExportTo;
				CustomizationWindowCaption = textSource.CustomizationWindowCaption;
				CustomizationWindowFooterText = textSource.CustomizationWindowFooterText;
				ConfirmOnLosingBatchChanges = textSource.ConfirmOnLosingBatchChanges;
			}
		}
	}
	public class TreeListSettingsSearchPanel : ASPxGridSearchPanelSettings {
		public TreeListSettingsSearchPanel(IPropertiesOwner treeList)
			: base(treeList) {
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsSearchPanelColumnNames"),
		DefaultValue("*"),
		NotifyParentProperty(true),
		Localizable(false)]
		public string ColumnNames {
			get { return base.ColumnNames; }
			set { base.ColumnNames = value; }
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsSearchPanelSearchInPreview"),
		DefaultValue(true),
		NotifyParentProperty(true),
		]
		public bool SearchInPreview {
			get { return base.SearchInPreview; }
			set { base.SearchInPreview = value; }
		}
	}
	public class TreeListCustomizationWindowPopupSettings : GridCustomizationWindowPopupSettings {
		public TreeListCustomizationWindowPopupSettings(IPropertiesOwner treeList)
			: base(treeList) {
		}
	}
	public class TreeListHeaderFilterPopupSettings : GridHeaderFilterPopupSettings {
		public TreeListHeaderFilterPopupSettings(IPropertiesOwner treeList)
			: base(treeList) {
		}
	}
}
