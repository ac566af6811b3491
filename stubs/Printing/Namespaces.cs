// Stand-in: namespaces of the printing and reporting libraries that the parts import without using a type from them.
namespace DevExpress.XtraReports.Design { internal static class Namespace { } }
namespace DevExpress.XtraReports.Serialization { internal static class Namespace { } }
