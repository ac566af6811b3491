/*
 * Exposes access-token operations over HTTP, each action handing its work to the injected
 * ITokenService, which is the controller's only state. GET, POST and DELETE share the action name
 * "Tokens" and are told apart by HTTP verb. The "Token" actions delete or update a single token by
 * id.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Data;
using CustomersCanvas.Core.Exceptions;

namespace SimplePolygraphy.Code.Controllers
{
    [ApiKeyAuthorizationFilter(true)]
    public class AuthController : ApiController
    {
        private readonly ITokenService _tokenService;

        public AuthController(ITokenService tokenService)
        {
            _tokenService = tokenService;
        }

        [HttpGet]
        public GetTokensResponse Tokens(string userId)
        {
            var tokens = _tokenService.GetUserTokens(userId);
            return new GetTokensResponse
            {
                Tokens = tokens
            };
        }

        [HttpPost]
        [ActionName("Tokens")]
        public Token CreateToken(string userId, int? seconds = null, bool updateOnCall = true) => _tokenService.CreateToken(userId, seconds ?? 3600, updateOnCall);

        [HttpDelete]
        [ActionName("Tokens")]
        public HttpResponseMessage DeleteTokens(string userId)
        {
            _tokenService.DeleteUserTokens(userId);
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [HttpDelete]
        [ActionName("Token")]
        public HttpResponseMessage DeleteToken(string tokenId = null)
        {
            // A missing tokenId widens the call to deleting every token, not only one user's. Only
            // the single-token branch maps TokenNotFoundException to 404; any other exception
            // propagates.
            if (tokenId != null)
            {
                try
                {
                    _tokenService.DeleteToken(tokenId);
                }
                catch (TokenNotFoundException)
                {
                    return ControllerHelper.ErrorMessageToResponse("Token not found", HttpStatusCode.NotFound);
                }
            }
            else
            {
                _tokenService.DeleteAllTokens();
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [HttpPut]
        [ActionName("Token")]
        public Token UpdateToken(string tokenId, int? seconds = null)
        {
            if (tokenId == null)
            {
                // A null id is rejected before the service is called; a null seconds is forwarded
                // as is, with no 3600 default as in CreateToken.
                throw new ArgumentNullException();
            }

            return _tokenService.UpdateToken(tokenId, seconds);
        }
    }
    
    public class GetTokensResponse
    {
        public List<Token> Tokens { get; set; }
    }
}
