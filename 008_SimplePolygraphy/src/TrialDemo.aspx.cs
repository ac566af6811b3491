/*
 * A page that checks the license twice, a second apart, then redirects to the index page. On a
 * license exception, it keeps the message instead and stays on the page.
 */
using System;
using System.Threading;
using SimplePolygraphy;
using CustomersCanvas.Licensing;


namespace SimplePolygraphy
{
    public class TrialDemo : System.Web.UI.Page
    {
        /// <summary>
        /// Public so the page markup can show it; stays null when both checks pass, since the
        /// redirect follows.
        /// </summary>
        public string Message;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                License.Check();
                Thread.Sleep(1000);
                License.Check();
            }
            catch (Aurigma.GraphicsMill.Licensing.LicenseException ex)
            {
                Message = ex.Message;
                return;
            }

            Response.Redirect("~/Index.aspx");
        }
    }
}
