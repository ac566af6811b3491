// Stand-in: namespaces of the data access library that the parts import without using a type from them.
namespace DevExpress.DataAccess.DataSource { internal static class Namespace { } }
