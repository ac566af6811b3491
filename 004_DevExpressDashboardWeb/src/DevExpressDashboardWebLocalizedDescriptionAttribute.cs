/*
 * Supplies a description attribute whose text is looked up lazily: the constructor's name becomes
 * a resource key, and the first read of Description replaces it with the matching string from one
 * resource manager that every instance shares.
 */
using System;
using System.ComponentModel;
using System.Resources;

[AttributeUsage(AttributeTargets.All)]
internal class DevExpressDashboardWebLocalizedDescriptionAttribute : DescriptionAttribute
{
    static ResourceManager rm;
    bool loaded;

    public DevExpressDashboardWebLocalizedDescriptionAttribute(string name) : base(name)
    {
    }

    public override string Description
    {
        get
        {
            if (!loaded)
            {
                // Set before the lookup, so each instance looks its key up at most once, even if
                // the lookup fails.
                loaded = true;
                if (rm == null)
                {
                    // Double-checked locking creates the shared manager only once across threads.
                    lock (typeof(DevExpressDashboardWebLocalizedDescriptionAttribute))
                    {
                        if (rm == null)
                        {
                            rm = new ResourceManager("DevExpress.DashboardWeb.Descriptions", typeof(DevExpressDashboardWebLocalizedDescriptionAttribute).Assembly);
                        }
                    }
                }
                DescriptionValue = rm.GetString(base.Description);
            }
            return base.Description;
        }
    }
}
