// Stand-in: namespaces of the web control framework that the parts import without using a type from them.
namespace DevExpress.Web.Design { internal static class Namespace { } }
namespace DevExpress.Web.FilterControl { internal static class Namespace { } }
