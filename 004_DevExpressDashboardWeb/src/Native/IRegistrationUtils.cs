/*
 * Registers client scripts and styles on a page of generic type T, covering Globalize, the Ace
 * editor, DevExtreme, the designer and the query builder. The CSS methods take a color scheme
 * name, the Ace theme takes a light flag, and GetHtmlResource returns a resource's text as a
 * string.
 */
using System;

namespace DevExpress.DashboardWeb.Native {
	public interface IRegistrationUtils<T> {
		void RegisterGlobalizeScript(T page);
		void RegisterAceEditorScript(T page);
		void RegisterAceEditorTheme(T page, bool isLight);
		void RegisterDevExtremeBaseScript(T page, Type type);
		void RegisterDevExtremeWebWidgetsScript(T page, Type type);
		void RegisterDevExtremeVizWidgetsScript(T page, Type type);
		void RegisterDevExtremeCss(T page, Type type, string colorScheme);
		void RegisterDxDesignerScripts(T page);
		void RegisterDxDesignerCss(T page, string colorScheme);
		void RegisterDxQueryBuilderScripts(T page);
		void RegisterDxQueryBuilderCss(T page, string colorScheme);
		string GetHtmlResource(Type type, string resourceName);
	}
}
