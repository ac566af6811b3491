/*
 * Registers script and CSS resources, each located by a type and a resource name, on a page of
 * type T, and also registers named inline script blocks. Two overloads add a standard-registration
 * flag.
 */
using System;

namespace DevExpress.DashboardWeb.Native {
	public interface IResourceManager<T> {
		void RegisterScriptResource(T page, Type type, string resourceName);
		void RegisterScriptResource(T page, Type type, string resourceName, bool useStandardRegistration);
		void RegisterCssResource(T page, Type type, string resourceName);
		void RegisterCssResource(T page, Type type, string resourceName, bool useStandardRegistration);
		void RegisterScriptBlock(T page, string name, string script);
	}
}
