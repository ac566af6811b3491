/*
 * Treats the string given to the constructor as a resource key. On the first read of Description,
 * it looks up the text in the DevExpress.DashboardWeb.Descriptions resources of this assembly.
 */
using System;
using System.ComponentModel;
using System.Resources;


[AttributeUsage(AttributeTargets.All)]
class DevExpressDashboardWebWebFormsLocalizedDescriptionAttribute : DescriptionAttribute {
	static ResourceManager rm;
	bool loaded;

	public DevExpressDashboardWebWebFormsLocalizedDescriptionAttribute(string name) : base(name) {
	}

	public override string Description {
		get {
			if(!loaded){
				loaded = true;
				if(rm == null) {
					lock(typeof(DevExpressDashboardWebWebFormsLocalizedDescriptionAttribute)) {
						if(rm == null) {
							rm = new ResourceManager("DevExpress.DashboardWeb.Descriptions", typeof(DevExpressDashboardWebWebFormsLocalizedDescriptionAttribute).Assembly);
						}
					}
				}
				// Replaces the stored key with the looked-up text. Because loaded is already true,
				// later reads return that text without another lookup.
				DescriptionValue = rm.GetString(base.Description);
			}
			return base.Description;
		}
	}
}
