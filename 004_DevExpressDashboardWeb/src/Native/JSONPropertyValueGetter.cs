/*
 * A delegate that takes no arguments and returns a property value as an object.
 */
namespace DevExpress.DashboardWeb.Native {
	public delegate object JSONPropertyValueGetter();
}
