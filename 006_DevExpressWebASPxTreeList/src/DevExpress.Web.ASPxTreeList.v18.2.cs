/*
 * Provides tree-list versions of shared grid settings and style classes, mostly by re-exposing
 * inherited members with designer, persistence and localized-description attributes and by
 * narrowing their types. The popup settings class overrides the base factory methods so that
 * nested settings are created as tree-list subclasses, and its typed properties cast those base
 * instances back. The boolean settings read and write through base property helpers, return early
 * when the value is unchanged, and otherwise call Changed; FileName and Enabled go straight to
 * view state. Each Assign or CopyFrom copies base state first, then copies the subclass-only
 * values when the source is the same type. Two popup style classes register a MainArea entry in
 * the style info list, giving the base a factory for that style.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web;
#pragma warning disable 756, 1591

namespace DevExpress.Web.ASPxTreeList {
	// DevExpress.Web.ASPxTreeList.TreeListFilterControlPopupSettings
	public class TreeListFilterControlPopupSettings : GridFilterControlPopupSettings {
		/// <summary>
		/// Adds no members of its own; the type exists so CreateFilterControlPopupSettings and the
		/// FilterControl property below can return a tree-list type.
		/// </summary>
		public TreeListFilterControlPopupSettings(IPropertiesOwner treeList) : base(treeList) {}
	}
	// DevExpress.Web.ASPxTreeList.TreeListPopupControlSettings
	public class TreeListPopupControlSettings : ASPxGridPopupControlSettings {
		public TreeListPopupControlSettings(IPropertiesOwner treeList) : base(treeList) {}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlSettingsEditForm")]
		[AutoFormatDisable]
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public TreeListSettingsPopupEditForm EditForm { get { return base.EditForm as TreeListSettingsPopupEditForm; } }
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlSettingsCustomizationWindow")]
		[AutoFormatDisable]
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public TreeListCustomizationWindowPopupSettings CustomizationWindow { get { return base.CustomizationWindow as TreeListCustomizationWindowPopupSettings; } }
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlSettingsHeaderFilter")]
		[AutoFormatDisable]
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public TreeListHeaderFilterPopupSettings HeaderFilter { get { return base.HeaderFilter as TreeListHeaderFilterPopupSettings; } }
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlSettingsFilterControl")]
		[AutoFormatDisable]
		[NotifyParentProperty(true)]
		[PersistenceMode(PersistenceMode.InnerProperty)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public TreeListFilterControlPopupSettings FilterControl { get { return base.FilterControl as TreeListFilterControlPopupSettings; } }
		/// <summary>
		/// Null when the owner passed to the constructor is not an ASPxTreeList, and that null is
		/// then handed to every factory below.
		/// </summary>
		protected DevExpress.Web.ASPxTreeList.ASPxTreeList TreeList { get { return base.Owner as DevExpress.Web.ASPxTreeList.ASPxTreeList; } }
		/// <summary>
		/// Each factory override swaps a grid settings type for its tree-list subclass, so the
		/// typed properties above can cast successfully.
		/// </summary>
		protected override GridEditFormPopupSettings CreateEditFormSettings() { return new TreeListSettingsPopupEditForm(TreeList); }
		protected override GridCustomizationWindowPopupSettings CreateCustomizationPopupSettings() { return new TreeListCustomizationWindowPopupSettings(TreeList); }
		protected override GridHeaderFilterPopupSettings CreateHeaderFilterPopupSettings() { return new TreeListHeaderFilterPopupSettings(TreeList); }
		protected override GridFilterControlPopupSettings CreateFilterControlPopupSettings() { return new TreeListFilterControlPopupSettings(TreeList); }
		/// <summary>
		/// Does no copying of its own beyond base.Assign, because this class declares no stored
		/// fields.
		/// </summary>
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
		}
	}
	// DevExpress.Web.ASPxTreeList.TreeListSettingsExport
	public class TreeListSettingsExport : DevExpress.Web.ASPxTreeList.ASPxTreeListPrintSettings {
		public TreeListSettingsExport(IPropertiesOwner owner) : base(owner) {}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsExportEnableClientSideExportAPI")]
		[NotifyParentProperty(true)][DefaultValue(false)]
		[AutoFormatDisable]
		public bool EnableClientSideExportAPI {
			// The stored value is looked up under this key, and false comes back when nothing has
			// been set.
			get { return GetBoolProperty("EnableClientSideExportAPI", false); }
			set {
				// Returning early on an equal value avoids calling Changed, so owners are notified
				// only on a real change.
				if(value == EnableClientSideExportAPI)
					return;
				SetBoolProperty("EnableClientSideExportAPI", false, value);
				Changed();
			}
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListSettingsExportFileName")]
		[NotifyParentProperty(true)][DefaultValue("")]
		[Localizable(false)]
		public string FileName {
			// An unset name reads back as an empty string.
			get { return DevExpress.Web.Internal.ViewStateUtils.GetStringProperty(ViewState, "FileName", string.Empty); }
			set {
				// Null is normalised to empty, so setting FileName = null and then reading it
				// gives "", never null.
				if(value == null)
					value = string.Empty;
				DevExpress.Web.Internal.ViewStateUtils.SetStringProperty(ViewState, "FileName", string.Empty, value);
			}
		}
		/// <summary>
		/// Copies the print settings through the base first; the export-only fields are copied only
		/// when the source is also a TreeListSettingsExport, so a plain print-settings source
		/// leaves them as they were.
		/// </summary>
		public override void Assign(DevExpress.Web.ASPxTreeList.ASPxTreeListPrintSettings source) {
			base.Assign(source);
			TreeListSettingsExport settings = source as TreeListSettingsExport;
			if(settings != null) {
				// Going through the setter means Changed fires only if the copied value differs.
				EnableClientSideExportAPI = settings.EnableClientSideExportAPI;
				FileName = settings.FileName;
			}
		}
	}
	// DevExpress.Web.ASPxTreeList.TreeListSettingsFilterControl
	public class TreeListSettingsFilterControl : ASPxGridFilterControlSettings {
		/// <summary>
		/// Sets the two private flags to false; HierarchicalColumnPopupHeight and MaxHierarchyDepth
		/// keep the int default of 0.
		/// </summary>
		public TreeListSettingsFilterControl(DevExpress.Web.ASPxTreeList.ASPxTreeList treeList) : base(treeList) {
			AllowHierarchicalColumns = false;
			ShowAllDataSourceColumns = false;
		}
		/// <summary>
		/// These are private auto-properties declared in this class, so the constructor's
		/// assignments bind to them and not to any base member with the same name.
		/// </summary>
		bool AllowHierarchicalColumns { get; set; }
		int HierarchicalColumnPopupHeight { get; set; }
		int MaxHierarchyDepth { get; set; }
		bool ShowAllDataSourceColumns { get; set; }
	}
	// DevExpress.Web.ASPxTreeList.TreeListBatchEditSettings
	public class TreeListBatchEditSettings : GridBatchEditSettings {
		public TreeListBatchEditSettings(IPropertiesOwner treeList) : base(treeList) {}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListBatchEditSettingsEditMode")]
		[DefaultValue(GridViewBatchEditMode.Cell)][NotifyParentProperty(true)]
		public GridViewBatchEditMode EditMode { get { return base.EditMode; } set { base.EditMode = value; } }
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListBatchEditSettingsConfirmDelete")]
		[DefaultValue(false)]
		[NotifyParentProperty(true)]
		public bool ConfirmDelete {
			// Follows the same pattern as EnableClientSideExportAPI: the default is false, and
			// Changed is raised only when the value differs.
			get { return GetBoolProperty("ConfirmDelete", false); }
			set {
				if(value == ConfirmDelete)
					return;
				SetBoolProperty("ConfirmDelete", false, value);
				Changed();
			}
		}
		/// <summary>
		/// Copies ConfirmDelete only when the source is a TreeListBatchEditSettings; any other
		/// PropertiesBase source goes through base.Assign alone.
		/// </summary>
		public override void Assign(PropertiesBase source) {
			base.Assign(source);
			TreeListBatchEditSettings settings = source as TreeListBatchEditSettings;
			if(settings != null)
				ConfirmDelete = settings.ConfirmDelete;
		}
	}
	// DevExpress.Web.ASPxTreeList.TreeListTreeLineStyle
	public class TreeListTreeLineStyle : DevExpress.Web.ASPxTreeList.TreeListIndentStyleBase {
		public TreeListTreeLineStyle() {}
	}
	// DevExpress.Web.ASPxTreeList.TreeListIndentStyle
	public class TreeListIndentStyle : DevExpress.Web.ASPxTreeList.TreeListIndentStyleBase {
		public TreeListIndentStyle() {}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListIndentStylePaddings")]
		[AutoFormatEnable]
		[NotifyParentProperty(true)][PersistenceMode(PersistenceMode.InnerProperty)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual Paddings Paddings { get { return base.Paddings; } }
	}
	// DevExpress.Web.ASPxTreeList.TreeListFooterStyle
	public class TreeListFooterStyle : DevExpress.Web.ASPxTreeList.TreeListNodeStyle {
		public TreeListFooterStyle() {}
	}
	// DevExpress.Web.ASPxTreeList.TreeListFilterRowStyle
	public class TreeListFilterRowStyle : DevExpress.Web.ASPxTreeList.TreeListNodeStyle {
		public TreeListFilterRowStyle() {}
	}
	// DevExpress.Web.ASPxTreeList.TreeListHeaderStyle
	public class TreeListHeaderStyle : AppearanceStyleBase {
		/// <summary>
		/// Holds a CSS class name as a constant, visible to this assembly and to derived types.
		/// </summary>
		protected internal const string MSTouchDraggableMarkerCssClassName = "dxtlHDR_MSDraggable";
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListHeaderStylePaddings")]
		[NotifyParentProperty(true)]
		[AutoFormatEnable]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public Paddings Paddings { get { return base.Paddings; } }
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListHeaderStyleSortImageSpacing")]
		[NotifyParentProperty(true)]
		[AutoFormatEnable]
		[DefaultValue(typeof(Unit), "")]
		public Unit SortImageSpacing { get { return ImageSpacing; } set { ImageSpacing = value; } }
		public TreeListHeaderStyle() {}
	}
	// DevExpress.Web.ASPxTreeList.TreeListAlternatingNodeStyle
	public class TreeListAlternatingNodeStyle : DevExpress.Web.ASPxTreeList.TreeListNodeStyle {
		/// <summary>
		/// Null when the style is built with the parameterless constructor; in that case Enabled
		/// changes notify nobody.
		/// </summary>
		IPropertiesOwner owner;
		public TreeListAlternatingNodeStyle() : this(null) {}
		public TreeListAlternatingNodeStyle(IPropertiesOwner owner) {
			this.owner = owner;
		}
		protected IPropertiesOwner Owner { get { return owner; } }
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListAlternatingNodeStyleEnabled")]
		[DefaultValue(DevExpress.Utils.DefaultBoolean.Default)]
		[NotifyParentProperty(true)]
		[AutoFormatEnable]
		public DevExpress.Utils.DefaultBoolean Enabled {
			// Stored as a tri-state value in view state, and it reads back as Default until it is
			// set.
			get { return (DevExpress.Utils.DefaultBoolean)DevExpress.Web.Internal.ViewStateUtils.GetEnumProperty(ViewState, "Enabled", DevExpress.Utils.DefaultBoolean.Default); }
			set {
				// The value is written and the owner notified on every set, even when it is
				// unchanged, unlike the boolean settings above.
				DevExpress.Web.Internal.ViewStateUtils.SetEnumProperty(ViewState, "Enabled", DevExpress.Utils.DefaultBoolean.Default, value);
				if(Owner != null)
					Owner.Changed(null);
			}
		}
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListAlternatingNodeStyleIsEmpty")]
		public override bool IsEmpty { get { return base.IsEmpty && Enabled == DevExpress.Utils.DefaultBoolean.Default; } }
		/// <summary>
		/// Copies base style values first; Enabled is copied only when the source is an alternating
		/// node style, so copying from a plain Style leaves Enabled untouched.
		/// </summary>
		public override void CopyFrom(System.Web.UI.WebControls.Style style) {
			base.CopyFrom(style);
			TreeListAlternatingNodeStyle nodeStyle = style as TreeListAlternatingNodeStyle;
			if(nodeStyle == null)
				return;
			Enabled = nodeStyle.Enabled;
		}
	}
	// DevExpress.Web.ASPxTreeList.TreeListPagerPanelStyle
	public class TreeListPagerPanelStyle : AppearanceStyleBase {
		[DefaultValue(typeof(Unit), "")]
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListPagerPanelStyleSpacing")]
		[NotifyParentProperty(true)]
		[AutoFormatEnable]
		public Unit Spacing { get { return base.Spacing; } set { base.Spacing = value; } }
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListPagerPanelStylePaddings")]
		[NotifyParentProperty(true)]
		[AutoFormatEnable]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public Paddings Paddings { get { return base.Paddings; } }
		/// <summary>
		/// Overridden only to hide the property from the designer, property grid and IntelliSense;
		/// get and set still go to the base.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override System.Web.UI.WebControls.VerticalAlign VerticalAlign { get { return base.VerticalAlign; } set { base.VerticalAlign = value; } }
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override DevExpress.Utils.DefaultBoolean Wrap { get { return base.Wrap; } set { base.Wrap = value; } }
		public TreeListPagerPanelStyle() {}
	}
	// DevExpress.Web.ASPxTreeList.TreeListCustomizationWindowPopupStyle
	public class TreeListCustomizationWindowPopupStyle : GridPopupControlStyle {
		/// <summary>
		/// Re-exposes PopupControl for the designer, while Footer and ModalBackground below are
		/// hidden from it.
		/// </summary>
		public TreeListCustomizationWindowPopupStyle(DevExpress.Web.ASPxTreeList.ASPxTreeList treeList) : base(treeList) {}
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[AutoFormatEnable]
		[NotifyParentProperty(true)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListCustomizationWindowPopupStylePopupControl")]
		public AppearanceStyle PopupControl { get { return base.PopupControl; } }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PopupWindowFooterStyle Footer { get { return base.Footer; } }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PopupControlModalBackgroundStyle ModalBackground { get { return base.ModalBackground; } }
	}
	// DevExpress.Web.ASPxTreeList.TreeListEditFormPopupStyle
	public class TreeListEditFormPopupStyle : GridPopupControlStyle {
		public TreeListEditFormPopupStyle(DevExpress.Web.ASPxTreeList.ASPxTreeList treeList) : base(treeList) {}
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[AutoFormatEnable]
		[NotifyParentProperty(true)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public AppearanceStyle PopupControl { get { return base.PopupControl; } }
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[AutoFormatEnable]
		[NotifyParentProperty(true)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public GridViewPopupMainAreaStyle MainArea { get { return base.MainArea as GridViewPopupMainAreaStyle; } }
		/// <summary>
		/// Base entries are added first, then a MainArea entry whose factory builds a
		/// GridViewPopupMainAreaStyle, which matches the type the MainArea property casts to.
		/// </summary>
		protected override void PopulateStyleInfoList(List<DevExpress.Web.Internal.StyleInfo> list) {
			base.PopulateStyleInfoList(list);
			list.Add(new DevExpress.Web.Internal.StyleInfo("MainArea", new DevExpress.Web.Internal.CreateStyleHandler(() => new GridViewPopupMainAreaStyle())));
		}
	}
	// DevExpress.Web.ASPxTreeList.TreeListFilterBuilderPopupStyle
	public class TreeListFilterBuilderPopupStyle : GridFilterBuilderPopupStyle {
		public TreeListFilterBuilderPopupStyle(DevExpress.Web.ASPxTreeList.ASPxTreeList treeList) : base(treeList) {}
		[NotifyParentProperty(true)][AutoFormatEnable]
		[PersistenceMode(PersistenceMode.InnerProperty)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListFilterBuilderPopupStylePopupControl")]
		public AppearanceStyle PopupControl { get { return base.PopupControl; } }
		[NotifyParentProperty(true)][AutoFormatEnable]
		[PersistenceMode(PersistenceMode.InnerProperty)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListFilterBuilderPopupStyleMainArea")]
		public GridViewPopupMainAreaStyle MainArea { get { return base.MainArea as GridViewPopupMainAreaStyle; } }
		[NotifyParentProperty(true)][AutoFormatEnable]
		[PersistenceMode(PersistenceMode.InnerProperty)][DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[DevExpressWebASPxTreeListLocalizedDescription("TreeListFilterBuilderPopupStyleButtonPanel")]
		public AppearanceStyle ButtonPanel { get { return base.ButtonPanel; } }
		/// <summary>
		/// Repeats the edit form popup style's registration so the base can create MainArea as a
		/// GridViewPopupMainAreaStyle.
		/// </summary>
		protected override void PopulateStyleInfoList(List<DevExpress.Web.Internal.StyleInfo> list) {
			base.PopulateStyleInfoList(list);
			list.Add(new DevExpress.Web.Internal.StyleInfo("MainArea", new DevExpress.Web.Internal.CreateStyleHandler(() => new GridViewPopupMainAreaStyle())));
		}
	}
}
