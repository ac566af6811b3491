using System.ComponentModel;
using System.Web.UI;
using System.Collections.Generic;
using DevExpress.Web.Internal;

namespace DevExpress.Web.ASPxTreeList {
	public class TreeListHeaderFilterPopupStyle : GridHeaderFilterPopupStyle {
		public TreeListHeaderFilterPopupStyle(ASPxTreeList grid)
			: base(grid) {
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListHeaderFilterPopupStylePopupControl"),
#endif
 NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), AutoFormatEnable, DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public new AppearanceStyle PopupControl {
			get { return base.PopupControl; }
		}
		[
#if !SL
	DevExpressWebASPxTreeListLocalizedDescription("TreeListHeaderFilterPopupStyleButtonPanel"),
#endif
 NotifyParentProperty(true), PersistenceMode(PersistenceMode.InnerProperty), AutoFormatEnable, DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public new HeaderFilterButtonPanelStyles ButtonPanel {
			get { return base.ButtonPanel; }
		}
		protected override void PopulateStyleInfoList(List<StyleInfo> list) {
			base.PopulateStyleInfoList(list);
			list.Add(new StyleInfo("MainArea", () => new GridViewPopupMainAreaStyle()));
		}
	}
}
