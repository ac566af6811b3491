/*
 * Code-behind for a user control whose page load handler does nothing.
 */
using System;

namespace SimplePolygraphy.AppInsights
{
    public class AppInsights : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
