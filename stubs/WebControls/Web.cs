// Stand-in for the web control framework: control bases, attributes and localizer bases (called members only).
using System;
using System.Web.UI.WebControls;
using DevExpress.Utils.Localization;

namespace DevExpress.Web {
	[AttributeUsage(AttributeTargets.All)]
	public sealed class AutoFormatDisableAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.All)]
	public sealed class AutoFormatEnableAttribute : Attribute { }

}
namespace DevExpress.Web.Localization {
	public abstract class ASPxResLocalizerBase<T> : XtraLocalizer<T> where T : struct {
		readonly XtraLocalizer<T> defaults;
		protected ASPxResLocalizerBase(XtraLocalizer<T> defaults) { this.defaults = defaults; }
		protected abstract string GlobalResourceAssemblyName { get; }
		protected abstract string ResxName { get; }
		public override XtraLocalizer<T> CreateResXLocalizer() { return this; }
		protected override void PopulateStringTable() { }
		public override string GetLocalizedString(T id) {
			string text = System.Web.HttpContext.Current != null ? System.Web.HttpContext.GetGlobalResourceObject(ResxName, id.ToString()) as string : null;
			return text ?? defaults.GetLocalizedString(id);
		}
	}
	public class ASPxActiveLocalizerProvider<T>(Func<XtraLocalizer<T>> create) : ActiveLocalizerProvider<T>(create) where T : struct;
}
