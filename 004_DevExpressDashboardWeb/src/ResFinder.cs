/*
 * Declares an empty public class in this namespace; it has no members or behavior.
 */
namespace DevExpress.DashboardWeb {
    using DevExpress.Utils.Localization;

    public class ResFinder {
    }
}
