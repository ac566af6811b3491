using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using DevExpress.Utils.Design;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxTreeList {
	public class TreeListPopupControlStyle : GridPopupControlStyle {
		public TreeListPopupControlStyle(ASPxTreeList treeList)
			: base(treeList) {
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListPopupControlStylePopupControl"),
#endif
 NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), AutoFormatEnable, DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public new AppearanceStyle PopupControl {
			get { return base.PopupControl; }
		}
		protected override void PopulateStyleInfoList(List<StyleInfo> list) {
			base.PopulateStyleInfoList(list);
			list.Add(new StyleInfo("MainArea", () => new GridViewPopupMainAreaStyle()));
		}
	}
}
