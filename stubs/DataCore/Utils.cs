// Stand-in for the base utility library: shared enums, the localizer base and attributes (called members only).
using System;
using System.Collections.Generic;

namespace DevExpress {
	public static class Guard {
		public static void ArgumentNotNull(object value, string name) {
			if(value == null) throw new ArgumentNullException(name);
		}
	}
	public static class AssemblyInfo {
		public const string SRAssemblyWebDesign = "Web.Design";
	}
}
namespace DevExpress.Utils {
	public enum DefaultBoolean { True, False, Default }
	public enum UrlAccessSecurityLevel { Unrestricted, WebUrlsOnly, FilesOnly }
	public static class UrlAccessSecurityLevelSetting {
		public static UrlAccessSecurityLevel SecurityLevel { get; private set; }
		public static void SafeSetSecurityLevel(UrlAccessSecurityLevel level) { SecurityLevel = level; }
	}
	[AttributeUsage(AttributeTargets.All)]
	public sealed class DXDocumentationProviderAttribute(string name, string url) : Attribute { public string Url { get; } = url; }
	public static class ObsoleteText {
		public const string SRMobileLayoutModeAuto = "The Auto mode is obsolete. Use the Always or Never mode.";
	}
	public abstract class XmlSerializer<T> {
		public abstract T LoadFromXml(System.Xml.Linq.XElement element);
		public abstract System.Xml.Linq.XElement SaveToXml(T value);
	}
}
namespace DevExpress.Utils.Localization {
	public abstract class XtraLocalizer<T> where T : struct {
		static ActiveLocalizerProvider<T> provider;
		readonly Dictionary<T, string> table = new Dictionary<T, string>();
		bool populated;
		public static XtraLocalizer<T> Active {
			// With no provider set, Active gives null in this stub rather than a default localizer
			// as in the library, so SetActiveLocalizerProvider must run before Active is read.
			get { return provider != null ? provider.GetActiveLocalizer() : null; }
		}
		public static void SetActiveLocalizerProvider(ActiveLocalizerProvider<T> value) { provider = value; }
		public abstract XtraLocalizer<T> CreateResXLocalizer();
		protected abstract void PopulateStringTable();
		protected virtual void AddString(T id, string value) { table[id] = value; }
		public virtual string GetLocalizedString(T id) {
			if(!populated) { populated = true; PopulateStringTable(); }
			string value;
			return table.TryGetValue(id, out value) ? value : string.Empty;
		}
	}
	public class ActiveLocalizerProvider<T> where T : struct {
		readonly Func<XtraLocalizer<T>> create;
		XtraLocalizer<T> active;
		public ActiveLocalizerProvider(Func<XtraLocalizer<T>> create) { this.create = create; }
		public virtual XtraLocalizer<T> GetActiveLocalizer() { return active ?? (active = create()); }
	}
}
namespace DevExpress.Utils.Serializing {
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class XtraSerializablePropertyAttribute : Attribute { }
}
namespace DevExpress.Utils.Controls {
	public static class OptionsHelper {
		/// <summary>The object's browsable properties as "Name = value" pairs.</summary>
		public static string GetObjectText(object options) {
			System.Collections.Generic.List<string> parts = new System.Collections.Generic.List<string>();
			foreach(System.ComponentModel.PropertyDescriptor property in System.ComponentModel.TypeDescriptor.GetProperties(options))
				if(property.IsBrowsable) parts.Add(property.Name + " = " + property.GetValue(options));
			return string.Join(", ", parts);
		}
	}
}
