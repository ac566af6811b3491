/*
 * Supplies designer description text by treating the constructor's string as a resource key,
 * replacing it on the first read of Description with the string found in a resource set shared by
 * all instances.
 */
using System;
using DXWinSys = System.Windows.Forms;
using System.Security.Permissions;
using System.Resources;
using System.ComponentModel;
using System.Reflection;
using System.Security;

[AttributeUsage(AttributeTargets.All)]
internal class DevExpressWebASPxTreeListLocalizedDescriptionAttribute : DescriptionAttribute {
    static System.Resources.ResourceManager rm;
	bool loaded;
    public DevExpressWebASPxTreeListLocalizedDescriptionAttribute(string name) : base(name) {
    }
    public override string Description {
        get {
			if(!loaded) {
				loaded = true;
				if(rm == null) {
					lock(typeof(DevExpressWebASPxTreeListLocalizedDescriptionAttribute)) {
						if(rm == null)
							rm = new ResourceManager("DevExpress.Web.ASPxTreeList.Descriptions", typeof(DevExpressWebASPxTreeListLocalizedDescriptionAttribute).Assembly);
					}
				}
				// The key is still the constructor's text here, since DescriptionValue has not yet
				// been replaced.
				DescriptionValue = rm.GetString(base.Description);
			}
            return base.Description;
        }
    }
}
