// Stand-in for the web control framework: styles and grid popup styles (called members only).
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.Internal;

namespace DevExpress.Web {
	/// <summary>
	/// Paddings has no members in this stub, whereas the framework's Paddings holds padding values
	/// such as PaddingLeft and PaddingTop.
	/// </summary>
	public class Paddings { }
	public class AppearanceStyleBase : Style {
		readonly Paddings paddings = new Paddings();
		public Paddings Paddings { get { return paddings; } }
		public Unit ImageSpacing { get { return (Unit)ViewStateUtils.GetProperty(ViewState, "ImageSpacing", Unit.Empty); } set { ViewState["ImageSpacing"] = value; } }
		public Unit Spacing { get { return (Unit)ViewStateUtils.GetProperty(ViewState, "Spacing", Unit.Empty); } set { ViewState["Spacing"] = value; } }
		public virtual VerticalAlign VerticalAlign { get { return (VerticalAlign)ViewStateUtils.GetProperty(ViewState, "VerticalAlign", VerticalAlign.NotSet); } set { ViewState["VerticalAlign"] = value; } }
		public virtual DefaultBoolean Wrap { get { return (DefaultBoolean)ViewStateUtils.GetProperty(ViewState, "Wrap", DefaultBoolean.Default); } set { ViewState["Wrap"] = value; } }
		public new virtual bool IsEmpty { get { return base.IsEmpty; } }
		public virtual void Assign(Style source) { CopyFrom(source); }
	}
	public class AppearanceStyle : AppearanceStyleBase { }
	public class PopupWindowFooterStyle : AppearanceStyleBase { }
	public class PopupControlModalBackgroundStyle : AppearanceStyleBase { }
	public class GridViewPopupMainAreaStyle : AppearanceStyleBase { }
	public class HeaderFilterButtonPanelStyles : PropertiesBase { }

	public class GridPopupControlStyle : PropertiesBase {
		readonly Dictionary<string, AppearanceStyleBase> styles = new Dictionary<string, AppearanceStyleBase>();
		public GridPopupControlStyle(IPropertiesOwner owner) : base(owner) {
			List<StyleInfo> list = new List<StyleInfo>();
			PopulateStyleInfoList(list);
			foreach(StyleInfo info in list) styles[info.Name] = info.Create();
		}
		protected virtual void PopulateStyleInfoList(List<StyleInfo> list) {
			list.Add(new StyleInfo("PopupControl", () => new AppearanceStyle()));
			list.Add(new StyleInfo("Footer", () => new PopupWindowFooterStyle()));
			list.Add(new StyleInfo("ModalBackground", () => new PopupControlModalBackgroundStyle()));
		}
		AppearanceStyleBase GetStyle(string name) { AppearanceStyleBase style; return styles.TryGetValue(name, out style) ? style : null; }
		public AppearanceStyle PopupControl { get { return (AppearanceStyle)GetStyle("PopupControl"); } }
		public PopupWindowFooterStyle Footer { get { return (PopupWindowFooterStyle)GetStyle("Footer"); } }
		public PopupControlModalBackgroundStyle ModalBackground { get { return (PopupControlModalBackgroundStyle)GetStyle("ModalBackground"); } }
		public AppearanceStyleBase MainArea { get { return GetStyle("MainArea"); } }
	}
	public class GridFilterBuilderPopupStyle : GridPopupControlStyle {
		readonly AppearanceStyle buttonPanel = new AppearanceStyle();
		public GridFilterBuilderPopupStyle(IPropertiesOwner owner) : base(owner) { }
		public AppearanceStyle ButtonPanel { get { return buttonPanel; } }
	}
	public class GridHeaderFilterPopupStyle : GridPopupControlStyle {
		readonly HeaderFilterButtonPanelStyles buttonPanel = new HeaderFilterButtonPanelStyles();
		public GridHeaderFilterPopupStyle(IPropertiesOwner owner) : base(owner) { }
		public HeaderFilterButtonPanelStyles ButtonPanel { get { return buttonPanel; } }
	}
	public abstract class GridPopupControlStyles : PropertiesBase {
		GridPopupControlStyle common, editForm, customizationWindow;
		GridFilterBuilderPopupStyle filterBuilder;
		GridHeaderFilterPopupStyle headerFilter;
		protected GridPopupControlStyles(IPropertiesOwner owner) : base(owner) { }
		public GridPopupControlStyle Common { get { return common ?? (common = CreateCommonStyle()); } }
		public GridPopupControlStyle EditForm { get { return editForm ?? (editForm = CreateEditFormStyle()); } }
		public GridPopupControlStyle CustomizationWindow { get { return customizationWindow ?? (customizationWindow = CreateCustomizationWindowStyle()); } }
		public GridFilterBuilderPopupStyle FilterBuilder { get { return filterBuilder ?? (filterBuilder = CreateFilterBuilderStyle()); } }
		public GridHeaderFilterPopupStyle HeaderFilter { get { return headerFilter ?? (headerFilter = CreateHeaderFilterStyle()); } }
		protected abstract GridPopupControlStyle CreateCommonStyle();
		protected abstract GridPopupControlStyle CreateEditFormStyle();
		protected abstract GridPopupControlStyle CreateCustomizationWindowStyle();
		protected abstract GridFilterBuilderPopupStyle CreateFilterBuilderStyle();
		protected abstract GridHeaderFilterPopupStyle CreateHeaderFilterStyle();
	}
}
namespace DevExpress.Web.Internal {
	public delegate AppearanceStyleBase CreateStyleHandler();
	public class StyleInfo {
		public StyleInfo(string name, CreateStyleHandler create) { Name = name; Create = create; }
		public string Name { get; private set; }
		public CreateStyleHandler Create { get; private set; }
	}
}
