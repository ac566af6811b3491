/*
 * Gets the default user id for the current request and hands a token id for that user to the page
 * markup through _token.
 */
using System;
using System.Linq;
using Autofac;
using CustomersCanvas.Core;
using SimplePolygraphy.Code;
using SimplePolygraphy.Code.Controllers;

namespace SimplePolygraphy
{
    public partial class Index : System.Web.UI.Page
    {
        protected string _token;
        
        protected override void OnLoad(EventArgs e)
        {
            var defaultUserId = EditorInitController.GetDefaultUserId(System.Web.HttpContext.Current);

            var tokenService = CustomersCanvas.Core.Injector.Instance.Resolve<ITokenService>();
            // An existing token for the same scope string is reused; a new one is created only
            // when the user has none.
            var token = tokenService.GetUserTokens(defaultUserId, "ccinternal").FirstOrDefault()
                                ?? tokenService.CreateToken(defaultUserId, 3600, true, "ccinternal");
            _token = token.TokenId;

            base.OnLoad(e);
        }
    }
}
