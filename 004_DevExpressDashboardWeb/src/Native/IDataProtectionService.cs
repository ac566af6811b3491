/*
 * Changes an XML element in place, with Protect and Unprotect as paired operations.
 */
using System.Xml.Linq;

namespace DevExpress.DashboardWeb.Native {
	public interface IDataProtectionService {
		void Protect(XElement element);
		void Unprotect(XElement element);
	}
}
