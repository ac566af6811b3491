/*
 * Adds an X-UA-Compatible meta tag as the master's first control when the request has an "ie"
 * query value, e.g. ?ie=edge gives content IE=edge.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SimplePolygraphy
{
    public partial class SiteMaster : MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["ie"] != null)
            {
                Controls.AddAt(0, new HtmlMeta { HttpEquiv = "X-UA-Compatible", Content = "IE=" + Request.QueryString["ie"] }); // Lägger till en meta tag för ex: sp-editor. 
            }
        }
    }
}
