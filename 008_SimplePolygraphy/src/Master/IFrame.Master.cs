/*
 * Master page for the iframe layout; loading does nothing, and Debug is constantly false.
 */
using System;
using System.Web.UI.HtmlControls;

namespace SimplePolygraphy
{

    public partial class IframeMaster : System.Web.UI.MasterPage
    {
        public const bool Debug = false;


        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
