using System.ComponentModel;
using System.Web.UI;

namespace DevExpress.Web.ASPxTreeList {
	public class TreeListPopupControlStyles : GridPopupControlStyles {
		public TreeListPopupControlStyles(ASPxTreeList treeList)
			: base(treeList) {
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlStylesTreeList"),
#endif
]
		public ASPxTreeList TreeList {
			get { return (ASPxTreeList)Owner; }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlStylesCommon"),
#endif
NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), AutoFormatEnable, DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new TreeListPopupControlStyle Common {
			get { return base.Common as TreeListPopupControlStyle; }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlStylesEditForm"),
#endif
NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), AutoFormatEnable, DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new TreeListEditFormPopupStyle EditForm {
			get { return base.EditForm as TreeListEditFormPopupStyle; }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlStylesCustomizationWindow"),
#endif
NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), AutoFormatEnable, DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new TreeListCustomizationWindowPopupStyle CustomizationWindow {
			get { return base.CustomizationWindow as TreeListCustomizationWindowPopupStyle; }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlStylesFilterBuilder"),
#endif
NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), AutoFormatEnable, DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new TreeListFilterBuilderPopupStyle FilterBuilder {
			get { return base.FilterBuilder as TreeListFilterBuilderPopupStyle; }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlStylesHeaderFilter"),
#endif
NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), AutoFormatEnable, DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public new TreeListHeaderFilterPopupStyle HeaderFilter {
			get { return base.HeaderFilter as TreeListHeaderFilterPopupStyle; }
		}
		protected override GridPopupControlStyle CreateCommonStyle() {
			return new TreeListPopupControlStyle(TreeList);
		}
		protected override GridPopupControlStyle CreateCustomizationWindowStyle() {
			return new TreeListCustomizationWindowPopupStyle(TreeList);
		}
		protected override GridPopupControlStyle CreateEditFormStyle() {
			return new TreeListEditFormPopupStyle(TreeList);
		}
		protected override GridFilterBuilderPopupStyle CreateFilterBuilderStyle() {
			return new TreeListFilterBuilderPopupStyle(TreeList);
		}
		protected override GridHeaderFilterPopupStyle CreateHeaderFilterStyle() {
			return new TreeListHeaderFilterPopupStyle(TreeList);
		}
	}
}
