/*
 * Throwing this from a Web API action sends a 400 Bad Request whose reason phrase and body both
 * carry the message.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace SimplePolygraphy.Code
{
    public class ValidationException : HttpResponseException
    {
        public ValidationException(string message) :
            base(new HttpResponseMessage(HttpStatusCode.BadRequest)
            {
                ReasonPhrase = message,
                Content = new StringContent(message)
            })
        {
        }
    }
}
