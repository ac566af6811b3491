/*
 * Builds the license for the dashboard viewer extension. GetLicense ignores its arguments and
 * derives the result from the user record returned by Utility.GetInfo and from the AspxDashboard
 * product kind.
 */
using DevExpress.Utils.About;
using System;
using System.ComponentModel;
namespace DevExpress.DashboardWeb.Mvc {
    public class DashboardViewerExtensionLicenseProvider : DXLicenseProvider {
        protected override ProductKind Kind {
            get { return ProductKind.AspxDashboard; }
        }
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
            return CreateLicense();
        }
        DXLicense CreateLicense() {
            DevExpress.Internal.UserData userInfo = Utility.GetInfo();
            if(userInfo == null)
                return new DXLicense(DXLicenseType.Unknown);
            // A trial, expired or not-licensed-for-this-kind record gives a trial license that
            // carries the expiry flag. A missing record and a licensed one both give Unknown.
            if(userInfo.IsTrial || userInfo.IsExpired || !userInfo.IsLicensed(Kind))
                return new DXLicense(DXLicenseType.Trial, userInfo.IsExpired, Kind);
            return new DXLicense(DXLicenseType.Unknown);
        }
    }
}
