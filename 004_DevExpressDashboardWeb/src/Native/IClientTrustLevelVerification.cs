/*
 * Declares a single yes-or-no check of whether the trust level is full.
 */
using System.Security.Permissions;

namespace DevExpress.DashboardWeb.Native {
    public interface IClientTrustLevelVerification {
        bool IsFullTrustLevel();
    }

}
