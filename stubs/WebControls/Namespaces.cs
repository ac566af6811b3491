// Stand-in: namespaces of the web control framework that the parts import without using a type from them.
namespace DevExpress.Web.Design { internal static class Namespace { } }
namespace DevExpress.Web.FilterControl { internal static class Namespace { } }
namespace DevExpress.Compatibility.System.Web.UI { internal static class Namespace { } }
namespace DevExpress.Web.Client { internal static class Namespace { } }
