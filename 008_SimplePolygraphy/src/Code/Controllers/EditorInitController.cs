using System;
using System.Web;
using System.Web.Http;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using SimplePolygraphy.Code.EditorInit;

namespace SimplePolygraphy.Code.Controllers
{
    /// <summary>
    /// Initialises the editor (api/EditorInit): builds the product from templates or saved states and gathers the config the editor starts with.
    /// MINIMAL, TO BE COMPLETED: only the members other code calls; the initialisation itself is not written yet.
    /// </summary>
    public class EditorInitController : ApiController
    {
        public class EditorInitData
        {
            public Product Product;

            public RenderingConfig RenderingConfig;

            public string UserId;
        }

        /// <summary>
        /// The user of requests that name none: in demo mode each session has its own user (demo_&lt;session id&gt;, whose
        /// folder Global removes when the session ends), otherwise the configured default user.
        /// </summary>
        public static string GetDefaultUserId(HttpContext context)
        {
            if (SpConfiguration.Instance.DemoModeEnabled && context?.Session != null)
                return "demo_" + context.Session.SessionID;

            return SpConfiguration.Instance.DefaultUserId;
        }

        public EditorInitData GetInitData(RequestData data, HttpContext context)
        {
            throw new NotImplementedException("EditorInitController.GetInitData is not written yet.");
        }

        public EditorInitData GetFirstInitData(FirstRequestData data, HttpContext context, bool isFirstRequest)
        {
            throw new NotImplementedException("EditorInitController.GetFirstInitData is not written yet.");
        }
    }
}
