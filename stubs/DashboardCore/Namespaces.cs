// Stand-in: namespaces of the dashboard libraries that the parts import without using a type from them.
namespace DevExpress.DashboardCommon.DataProcessing.Execution { internal static class Namespace { } }
namespace DevExpress.DashboardCommon.DataProcessing.QueryBuilder { internal static class Namespace { } }
namespace DevExpress.DashboardCommon.Server { internal static class Namespace { } }
namespace DevExpress.DashboardExport { internal static class Namespace { } }
namespace DevExpress.DashboardWeb.Native.Export { internal static class Namespace { } }
namespace DevExpress.DashboardWeb.Native.Localization { internal static class Namespace { } }
namespace DevExpress.DashboardWeb.Native.Serialization { internal static class Namespace { } }
namespace DevExpress.DataProcessing { internal static class Namespace { } }
