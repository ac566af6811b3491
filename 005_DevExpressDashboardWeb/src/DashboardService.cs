/*
 * Static facade over DashboardConfigurator.Default. Each storage getter and setter forwards to
 * that shared default configurator, and PassCredentials reads and writes the static
 * DashboardConfigurator.PassCredentials. Its only state is one DataApiProvider, built once when
 * the type is initialized and wrapped around the same default configurator. All members reach that
 * one shared instance, so a change made here is seen by code that uses
 * DashboardConfigurator.Default directly, and the reverse is also true.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using DevExpress.DashboardCommon;

namespace DevExpress.DashboardWeb {
	[Obsolete("The DashboardService class is obsolete now. Use DashboardConfigurator instead.")]
	public sealed class DashboardService {
		/// <summary>
		/// Created once and handed out by DataApi. Its constructor attaches handlers to the events
		/// of DashboardConfigurator.Default, and reading DataApi any number of times does not
		/// attach them again.
		/// </summary>
		private static readonly DataApiProvider dataApiProvider = new DataApiProvider(DashboardConfigurator.Default);
		/// <summary>
		/// The private constructor allows no instances, so only the static members can be used.
		/// </summary>
		private DashboardService() {
		}
		[Obsolete("The DashboardService.DashboardStorage property is obsolete now. Use DashboardConfigurator.Default.DashboardStorage instead."), EditorBrowsable(EditorBrowsableState.Never), DevExpressDashboardWebWebFormsLocalizedDescription("DashboardServiceDashboardStorage")]
		public static IDashboardStorage DashboardStorage {
			get { return DashboardConfigurator.Default.DashboardStorage; }
		}
		[Obsolete("The DashboardService.DataSourceStorage property is obsolete now. Use DashboardConfigurator.Default.DataSourceStorage instead."), EditorBrowsable(EditorBrowsableState.Never), DevExpressDashboardWebWebFormsLocalizedDescription("DashboardServiceDataSourceStorage")]
		public static IDataSourceStorage DataSourceStorage {
			get { return DashboardConfigurator.Default.DataSourceStorage; }
		}
		[Obsolete("The DashboardService.DataApi property is obsolete now. Use DashboardConfigurator.Default instead."), EditorBrowsable(EditorBrowsableState.Never), DevExpressDashboardWebWebFormsLocalizedDescription("DashboardServiceDataApi")]
		public static DataApiProvider DataApi {
			// Returns the same provider on every call, so event handlers added by different
			// callers all collect on one object.
			get { return dataApiProvider; }
		}
		[DevExpressDashboardWebWebFormsLocalizedDescription("DashboardServicePassCredentials"), Obsolete("The DashboardService.PassCredentials property is obsolete now. Use DashboardConfigurator.PassCredentials instead.")]
		public static bool PassCredentials {
			get { return DashboardConfigurator.PassCredentials; }
			set { DashboardConfigurator.PassCredentials = value; }
		}
		/// <summary>
		/// The compile-time type of the argument picks one of these four overloads, and each passes
		/// the argument unchanged to the SetDashboardStorage call on the default configurator that
		/// accepts that type.
		/// </summary>
		[Obsolete("The DashboardService.SetDashboardStorage method is obsolete now. Use DashboardConfigurator.Default.SetDashboardStorage instead."), EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetDashboardStorage(DashboardInMemoryStorage inMemoryStorage) {
			DashboardConfigurator.Default.SetDashboardStorage(inMemoryStorage);
		}
		[Obsolete("The DashboardService.SetDashboardStorage method is obsolete now. Use DashboardConfigurator.Default.SetDashboardStorage instead."), EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetDashboardStorage(DashboardFileStorage fileStorage) {
			DashboardConfigurator.Default.SetDashboardStorage(fileStorage);
		}
		[Obsolete("The DashboardService.SetDashboardStorage method is obsolete now. Use DashboardConfigurator.Default.SetDashboardStorage instead."), EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetDashboardStorage(IDashboardStorage customStorage) {
			DashboardConfigurator.Default.SetDashboardStorage(customStorage);
		}
		[Obsolete("The DashboardService.SetDashboardStorage method is obsolete now. Use DashboardConfigurator.Default.SetDashboardStorage instead."), EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetDashboardStorage(IEditableDashboardStorage customStorage) {
			DashboardConfigurator.Default.SetDashboardStorage(customStorage);
		}
		/// <summary>
		/// Works the same way as the SetDashboardStorage overloads: an in-memory storage or a
		/// custom IDataSourceStorage goes straight to the default configurator.
		/// </summary>
		[Obsolete("The DashboardService.SetDataSourceStorage method is obsolete now. Use DashboardConfigurator.Default.SetDataSourceStorage instead."), EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetDataSourceStorage(DataSourceInMemoryStorage inMemoryStorage) {
			DashboardConfigurator.Default.SetDataSourceStorage(inMemoryStorage);
		}
		[Obsolete("The DashboardService.SetDataSourceStorage method is obsolete now. Use DashboardConfigurator.Default.SetDataSourceStorage instead."), EditorBrowsable(EditorBrowsableState.Never)]
		public static void SetDataSourceStorage(IDataSourceStorage customStorage) {
			DashboardConfigurator.Default.SetDataSourceStorage(customStorage);
		}
	}
}
