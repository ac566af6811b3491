// Stand-in: namespaces of the base libraries that the parts import without using a type from them.
namespace DevExpress.Data.Browsing { internal static class Namespace { } }
namespace DevExpress.Data.Utils { internal static class Namespace { } }
namespace DevExpress.Utils.Design { internal static class Namespace { } }
namespace DevExpress.Utils.Localization.Internal { internal static class Namespace { } }
namespace DevExpress.Data.Browsing.Design { internal static class Namespace { } }
namespace DevExpress.Data.Filtering.Exceptions { internal static class Namespace { } }
namespace DevExpress.Utils.Filtering.Internal { internal static class Namespace { } }
