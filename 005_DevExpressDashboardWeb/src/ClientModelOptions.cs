/*
 * Defines web-side export settings for map, treemap and range filter items and for export fonts,
 * all marked obsolete. Each class keeps its own field values and, when its internal
 * PdfExportOptions (or, for fonts, ImageExportOptions) reference is set, copies every value
 * assigned through a setter into that target, translating web enum values to the common enums on
 * the way. OptionsBase supplies serialization: each subclass lists name/getter pairs once, lazily,
 * and IJSONCustomObject reads names and current values by index. Assign copies from another
 * instance of the same class through the public setters, so copied values are forwarded to any
 * attached target as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Web;
using DevExpress.Utils;
using DevExpress.Utils.Controls;
using DevExpress.DataAccess.Sql;
using DevExpress.DashboardWeb.Native;
using DevExpress.Web.Internal;
using DevExpress.DashboardCommon;

namespace DevExpress.DashboardWeb {
	[Obsolete("The MapExportOptions class is obsolete now. Use properties with the 'Map' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://support.example/Question/Details/T488764")]
	public class MapExportOptions : OptionsBase {
		const MapExportSizeMode DefaultSizeMode = MapExportSizeMode.Zoom;
		const bool DefaultAutomaticPageLayout = true;
		/// <summary>
		/// Backing field starts at Zoom, matching the DefaultValue attribute on SizeMode, so a
		/// fresh instance reports the designer default.
		/// </summary>
		MapExportSizeMode sizeMode = MapExportSizeMode.Zoom;
		bool automaticPageLayout = true;
		/// <summary>
		/// Forwarding target for the setters; while null, values are only kept locally. Setting
		/// this property pushes nothing by itself, so values assigned before it was set reach the
		/// target only when a setter runs again.
		/// </summary>
		internal DevExpress.DashboardCommon.DashboardPdfExportOptions PdfExportOptions { get; set; }
		/// <summary>
		/// Translates the web enum to the common enum of the same name. None and Zoom map one to
		/// one; any other numeric value cast to the enum falls to the default branch and becomes
		/// Zoom.
		/// </summary>
		DevExpress.DashboardCommon.MapExportSizeMode ConvertMapSizeMode(MapExportSizeMode webSizeMode) {
			switch (webSizeMode) {
				case MapExportSizeMode.None: return DevExpress.DashboardCommon.MapExportSizeMode.None;
				case MapExportSizeMode.Zoom: return DevExpress.DashboardCommon.MapExportSizeMode.Zoom;
				default: return DevExpress.DashboardCommon.MapExportSizeMode.Zoom;
			}
		}
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.MapSizeMode property instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.MapSizeMode property instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("MapExportOptionsSizeMode"),
		DefaultValue(MapExportSizeMode.Zoom),
		NotifyParentProperty(true)]
		public MapExportSizeMode SizeMode {
			get { return sizeMode; }
			set {
				// The local field is written first, so the getter and JSON output reflect the
				// value whether or not a target is attached.
				sizeMode = value;
				if(PdfExportOptions != null)
					PdfExportOptions.MapSizeMode = ConvertMapSizeMode(value);
			}
		}
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.MapAutomaticPageLayout property instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.MapAutomaticPageLayout property instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("MapExportOptionsAutomaticPageLayout"),
		DefaultValue(true),
		NotifyParentProperty(true)]
		public bool AutomaticPageLayout {
			get { return automaticPageLayout; }
			set {
				automaticPageLayout = value;
				if(PdfExportOptions != null)
					PdfExportOptions.MapAutomaticPageLayout = value;
			}
		}
		protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
			// Getters are lambdas, so the value is read at serialization time rather than captured
			// when the list is built.
			jSonPropertyInfo.Add(new JSONPropertyInfo("sizeMode", () => SizeMode));
			jSonPropertyInfo.Add(new JSONPropertyInfo("automaticPageLayout", () => AutomaticPageLayout));
		}
		public override void Assign(OptionsBase options) {
			// A null argument or an instance of another OptionsBase subclass fails the cast and
			// the method returns without changing anything.
			MapExportOptions info = options as MapExportOptions;
			if(info == null) return;
			// Copies go through the setters rather than the fields, so an attached
			// PdfExportOptions receives the copied values too.
			SizeMode = info.SizeMode;
			AutomaticPageLayout = info.AutomaticPageLayout;
		}
	}
	[Obsolete("The TreemapExportOptions class is obsolete now. Use properties with the 'Treemap' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://support.example/Question/Details/T488764")]
	public class TreemapExportOptions : OptionsBase {
		const TreemapExportSizeMode DefaultSizeMode = TreemapExportSizeMode.Zoom;
		const bool DefaultAutomaticPageLayout = true;
		TreemapExportSizeMode sizeMode = TreemapExportSizeMode.Zoom;
		bool automaticPageLayout = true;
		/// <summary>
		/// Same forwarding contract as the map options: null means local storage only, and values
		/// are forwarded only on later setter calls.
		/// </summary>
		internal DevExpress.DashboardCommon.DashboardPdfExportOptions PdfExportOptions { get; set; }
		/// <summary>
		/// None and Zoom map directly; any unnamed value defaults to Zoom.
		/// </summary>
		DevExpress.DashboardCommon.TreemapExportSizeMode ConvertTreemapSizeMode(TreemapExportSizeMode webSizeMode) {
			switch (webSizeMode) {
				case TreemapExportSizeMode.None: return DevExpress.DashboardCommon.TreemapExportSizeMode.None;
				case TreemapExportSizeMode.Zoom: return DevExpress.DashboardCommon.TreemapExportSizeMode.Zoom;
				default: return DevExpress.DashboardCommon.TreemapExportSizeMode.Zoom;
			}
		}
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.TreemapSizeMode property instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.TreemapSizeMode property instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("TreemapExportOptionsSizeMode"),
		DefaultValue(TreemapExportSizeMode.Zoom),
		NotifyParentProperty(true)]
		public TreemapExportSizeMode SizeMode {
			get { return sizeMode; }
			set {
				sizeMode = value;
				// Only the treemap-specific properties of the shared PDF options are touched, so
				// map and range filter settings on the same target stay as they were.
				if(PdfExportOptions != null)
					PdfExportOptions.TreemapSizeMode = ConvertTreemapSizeMode(value);
			}
		}
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.TreemapAutomaticPageLayout property instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.TreemapAutomaticPageLayout property instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("TreemapExportOptionsAutomaticPageLayout"),
		DefaultValue(true),
		NotifyParentProperty(true)]
		public bool AutomaticPageLayout {
			get { return automaticPageLayout; }
			set {
				automaticPageLayout = value;
				if(PdfExportOptions != null)
					PdfExportOptions.TreemapAutomaticPageLayout = value;
			}
		}
		protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
			jSonPropertyInfo.Add(new JSONPropertyInfo("sizeMode", () => SizeMode));
			jSonPropertyInfo.Add(new JSONPropertyInfo("automaticPageLayout", () => AutomaticPageLayout));
		}
		public override void Assign(OptionsBase options) {
			// Silently ignores null and mismatched types, like the other Assign overrides.
			TreemapExportOptions info = options as TreemapExportOptions;
			if(info == null) return;
			SizeMode = info.SizeMode;
			AutomaticPageLayout = info.AutomaticPageLayout;
		}
	}
	[Obsolete("The RangeFilterExportOptions class is obsolete now. Use properties with the 'RangeFilter' prefix exposed by the DashboardPdfExportOptions class. To learn more, see the following KB article: https://support.example/Question/Details/T488764")]
	public class RangeFilterExportOptions : OptionsBase {
		const RangeFilterExportSizeMode DefaultSizeMode = RangeFilterExportSizeMode.Stretch;
		const bool DefaultAutomaticPageLayout = true;
		/// <summary>
		/// Unlike map and treemap, this item defaults to Stretch, both here and in the DefaultValue
		/// attribute.
		/// </summary>
		RangeFilterExportSizeMode sizeMode = RangeFilterExportSizeMode.Stretch;
		bool automaticPageLayout = true;
		internal DevExpress.DashboardCommon.DashboardPdfExportOptions PdfExportOptions { get; set; }
		/// <summary>
		/// Three named values map directly (None, Stretch, Zoom); anything else falls back to
		/// Stretch, this class's default.
		/// </summary>
		DevExpress.DashboardCommon.RangeFilterExportSizeMode ConvertRangeFilterExportSizeMode(RangeFilterExportSizeMode webSizeMode) {
			switch (webSizeMode) {
				case RangeFilterExportSizeMode.None: return DevExpress.DashboardCommon.RangeFilterExportSizeMode.None;
				case RangeFilterExportSizeMode.Stretch: return DevExpress.DashboardCommon.RangeFilterExportSizeMode.Stretch;
				case RangeFilterExportSizeMode.Zoom: return DevExpress.DashboardCommon.RangeFilterExportSizeMode.Zoom;
				default: return DevExpress.DashboardCommon.RangeFilterExportSizeMode.Stretch;
			}
		}
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.RangeFilterSizeMode property instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.RangeFilterSizeMode property instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("RangeFilterExportOptionsSizeMode"),
		DefaultValue(RangeFilterExportSizeMode.Stretch),
		NotifyParentProperty(true)
		]
		public RangeFilterExportSizeMode SizeMode {
			get { return sizeMode; }
			set {
				sizeMode = value;
				// Forwarding here writes RangeFilterSizeMode only when a target is attached.
				if(PdfExportOptions != null)
					PdfExportOptions.RangeFilterSizeMode = ConvertRangeFilterExportSizeMode(value);
			}
		}
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.RangeFilterAutomaticPageLayout property instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.RangeFilterAutomaticPageLayout property instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("RangeFilterExportOptionsAutomaticPageLayout"),
		DefaultValue(true),
		NotifyParentProperty(true)]
		public bool AutomaticPageLayout {
			get { return automaticPageLayout; }
			set {
				automaticPageLayout = value;
				if(PdfExportOptions != null)
					PdfExportOptions.RangeFilterAutomaticPageLayout = value;
			}
		}
		protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
			jSonPropertyInfo.Add(new JSONPropertyInfo("sizeMode", () => SizeMode));
			jSonPropertyInfo.Add(new JSONPropertyInfo("automaticPageLayout", () => AutomaticPageLayout));
		}
		public override void Assign(OptionsBase options) {
			RangeFilterExportOptions info = options as RangeFilterExportOptions;
			if(info == null) return;
			SizeMode = info.SizeMode;
			AutomaticPageLayout = info.AutomaticPageLayout;
		}
	}
	[Obsolete("The ExportFontInfo class is obsolete now. Use the ExportFontInfo class from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764")]
	public class ExportFontInfo : OptionsBase {
		string name;
		byte? gdiCharSet;
		/// <summary>
		/// Defaults to false, so GetDashboardFontInfo ignores Name and GdiCharSet until this is
		/// turned on.
		/// </summary>
		bool useCustomFontInfo;
		internal DevExpress.DashboardCommon.DashboardPdfExportOptions PdfExportOptions { get; set; }
		/// <summary>
		/// A second, independent target; either, both or neither of the two targets may be set.
		/// </summary>
		internal DevExpress.DashboardCommon.DashboardImageExportOptions ImageExportOptions { get; set; }
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.FontInfo.UseCustomFontInfo/DashboardImageExportOptions.FontInfo.UseCustomFontInfo properties instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.FontInfo.UseCustomFontInfo/DashboardImageExportOptions.FontInfo.UseCustomFontInfo properties instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("ExportFontInfoUseCustomFontInfo"),
		DefaultValue(false),
		NotifyParentProperty(true)]
		public bool UseCustomFontInfo {
			get { return useCustomFontInfo; }
			set {
				useCustomFontInfo = value;
				// Each target is checked and updated separately, so setting a value with only the
				// image target attached still updates it.
				if(PdfExportOptions != null)
					PdfExportOptions.FontInfo.UseCustomFontInfo = value;
				if(ImageExportOptions != null)
					ImageExportOptions.FontInfo.UseCustomFontInfo = value;
			}
		}
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.FontInfo.Name/DashboardImageExportOptions.FontInfo.Name properties instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.FontInfo.Name/DashboardImageExportOptions.FontInfo.Name properties instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("ExportFontInfoName"),
		DefaultValue(null),
		NotifyParentProperty(true)]
		public string Name {
			get { return name; }
			set {
				name = value;
				// A null Name is forwarded as null to each attached target, unlike GdiCharSet
				// below.
				if(PdfExportOptions != null)
					PdfExportOptions.FontInfo.Name = value;
				if(ImageExportOptions != null)
					ImageExportOptions.FontInfo.Name = value;
			}
		}
		/// <summary>
		/// This property is obsolete now. Use the DashboardPdfExportOptions.FontInfo.GdiCharSet/DashboardImageExportOptions.FontInfo.GdiCharSet properties instead.
		/// </summary>
		[Obsolete("This property is obsolete now. Use the DashboardPdfExportOptions.FontInfo.GdiCharSet/DashboardImageExportOptions.FontInfo.GdiCharSet properties instead. To learn more, see the following KB article: https://support.example/Question/Details/T488764"),
		DevExpressDashboardWebWebFormsLocalizedDescription("ExportFontInfoGdiCharSet"),
		DefaultValue(null),
		NotifyParentProperty(true)]
		public byte? GdiCharSet {
			get { return gdiCharSet; }
			set { 
				gdiCharSet = value;
				// A null value is stored locally but not forwarded, so targets keep their previous
				// charset. For example, setting 1 and then null leaves this getter returning null
				// while both targets still hold 1.
				if(PdfExportOptions != null && value.HasValue)
					PdfExportOptions.FontInfo.GdiCharSet = value.Value;
				if(ImageExportOptions != null && value.HasValue)
					ImageExportOptions.FontInfo.GdiCharSet = value.Value;
			}
		}
		public override void Assign(OptionsBase options) {
			ExportFontInfo info = options as ExportFontInfo;
			if(info == null) return;
			// Order matches the property list; each assignment goes through its setter and
			// forwards to attached targets.
			UseCustomFontInfo = info.UseCustomFontInfo;
			Name = info.Name;
			// A null source charset leaves this instance's GdiCharSet unchanged, whereas Name is
			// copied even when null.
			if (info.GdiCharSet.HasValue)
				GdiCharSet = info.GdiCharSet.Value;
		}
		/// <summary>
		/// Builds a new font info object on each call instead of reading the attached targets.
		/// </summary>
		internal DevExpress.DashboardCommon.Printing.DashboardFontInfo GetDashboardFontInfo() {
			var info = new DevExpress.DashboardCommon.Printing.DashboardFontInfo();
			// When custom font info is off, the object is returned with its own defaults. When on,
			// only non-null values override them, so a null Name keeps the default name.
			if (UseCustomFontInfo) {
				if (Name != null) info.Name = Name;
				if (GdiCharSet.HasValue) info.GdiCharSet = GdiCharSet.Value;
			}
			return info;
		}
		protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
			jSonPropertyInfo.Add(new JSONPropertyInfo("useCustomFontInfo", () => UseCustomFontInfo));
			jSonPropertyInfo.Add(new JSONPropertyInfo("name", () => Name));
			// GdiCharSet is nullable, so the serialized value may be null when no charset was set.
			jSonPropertyInfo.Add(new JSONPropertyInfo("gdiCharSet", () => GdiCharSet));
		}
	}
	/// <summary>
	/// Base for option objects exposed to the JSON writer through IJSONCustomObject. Subclasses
	/// describe their properties by overriding PrepareJSonPropertyInfo and support copying through
	/// Assign.
	/// </summary>
	public abstract class OptionsBase : IJSONCustomObject {
		/// <summary>
		/// Stays null until first read through JSonPropertyInfo, then holds the cached descriptor
		/// list for the instance's lifetime.
		/// </summary>
		List<JSONPropertyInfo> jSonPropertyInfo;
		public abstract void Assign(OptionsBase options);
		/// <summary>
		/// Builds the list on first access by calling the virtual PrepareJSonPropertyInfo once,
		/// then returns the cached list. Because the getters are lambdas, caching the descriptors
		/// does not freeze the values.
		/// </summary>
		List<JSONPropertyInfo> JSonPropertyInfo {
			get {
				if(jSonPropertyInfo == null) {
					jSonPropertyInfo = new List<JSONPropertyInfo>();
					PrepareJSonPropertyInfo(jSonPropertyInfo);
				}
				return jSonPropertyInfo;
			}
		}
		public override string ToString() {
			// Text form comes from OptionsHelper.GetObjectText applied to this instance.
			return OptionsHelper.GetObjectText(this);
		}
		/// <summary>
		/// Adds nothing by default, so a subclass that does not override it reports zero
		/// properties, as long as it inherits this empty body.
		/// </summary>
		protected virtual void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
		}
		/// <summary>
		/// Reading the count is what usually triggers the lazy list build.
		/// </summary>
		int IJSONCustomObject.PropertiesCount { get { return JSonPropertyInfo.Count; } }
		/// <summary>
		/// Valid indexes run from 0 to PropertiesCount minus one; others make the List indexer
		/// throw ArgumentOutOfRangeException.
		/// </summary>
		string IJSONCustomObject.GetPropertyName(int index) {
			return JSonPropertyInfo[index].Name;
		}
		object IJSONCustomObject.GetPropertyValue(int index) {
			// Invokes the stored getter on each call, so repeated reads return the property's
			// value at that moment, including values changed after the list was built.
			return JSonPropertyInfo[index].Getter.Invoke();
		}
	}
}
