// Stand-in for the licensing base: licence types, the licence provider base and the user data. It holds no licence: the user data says unlicensed.
using System;
using System.ComponentModel;

namespace DevExpress.Internal {
	public class UserData {
		public bool IsTrial { get; internal set; }
		public bool IsExpired { get; internal set; }
		public bool IsLicensed(Utils.About.ProductKind kind) { return false; }
	}
}
namespace DevExpress.Utils.About {
	public enum DXLicenseType { Unknown, Trial, Full }
	public enum ProductKind { Default, AspxDashboard, Dashboard, XtraReports }
	public static class Utility {
		/// <summary>The registered user's data: none is installed, so it says unlicensed.</summary>
		public static Internal.UserData GetInfo() { return new Internal.UserData(); }
	}
	public class DXLicense : License {
		public DXLicense(DXLicenseType licenseType) { LicenseType = licenseType; }
		public DXLicense(DXLicenseType licenseType, bool isExpired, ProductKind kind) : this(licenseType) { IsExpired = isExpired; Kind = kind; }
		public DXLicenseType LicenseType { get; private set; }
		public bool IsExpired { get; private set; }
		public ProductKind Kind { get; private set; }
		public override string LicenseKey { get { return string.Empty; } }
		public override void Dispose() { }
	}
	/// <summary>Gives a full licence only when the user data holds one for the provider's product.</summary>
	public abstract class DXLicenseProvider : LicenseProvider {
		protected abstract ProductKind Kind { get; }
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			Internal.UserData user = Utility.GetInfo();
			if(user == null) return new DXLicense(DXLicenseType.Unknown);
			if(user.IsTrial || user.IsExpired || !user.IsLicensed(Kind)) return new DXLicense(DXLicenseType.Trial, user.IsExpired, Kind);
			return new DXLicense(DXLicenseType.Full, false, Kind);
		}
	}
}
