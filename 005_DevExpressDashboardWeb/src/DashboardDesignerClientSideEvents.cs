/*
 * Empty obsolete subclass that inherits everything from DashboardControlClientSideEvents and adds
 * no members of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DevExpress.DashboardWeb {
	[Obsolete("The DashboardDesignerClientSideEvents class is obsolete now. Use DashboardControlClientSideEvents instead.")]
	public class DashboardDesignerClientSideEvents : DashboardControlClientSideEvents {
	}
}
