/*
 * Turns an exception from a Web API action into a JSON array of error objects, each with a Message
 * and an ErrorLevel. A wrapped CcHttpResponseException keeps its response's status and reason
 * phrase. An ItemsDataValidationException yields one "item"-level entry per failed validation
 * result, using the caller's status code. Any other exception is logged and hidden behind a
 * generic 500 message. In every branch, non-null clientData is echoed back as JSON in an
 * X-ClientData response header.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using CustomersCanvas.Core.Validators;

namespace SimplePolygraphy.Code.Controllers
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    /// <summary>
    /// Stateless; the only shared dependency is the library logger reached through the static
    /// import.
    /// </summary>
    public static class WebApiExceptionHandler
    {
        /// <summary>
        /// Returns json error document that represent passed exception.
        /// Exception and validation result messages are converted to sipmle string for security reasons.
        /// </summary>
        /// <param name="exception">The exception to convert.</param>
        /// <param name="clientData">Data which should be returned from server with http response.</param>
        /// <param name="generalExceptionLogMessage">Message for exception log.</param>
        /// <param name="statusCode">Http response status code.</param>
        /// <returns>Http response message that represent error json.</returns>
        public static HttpResponseMessage WebApiExceptionToJsonResponse(
            Exception exception, object clientData, string generalExceptionLogMessage,
            HttpStatusCode statusCode = HttpStatusCode.InternalServerError)
        {
            // Uses the wrapped response's reason phrase and status.
            if (exception is ControllerHelper.CcHttpResponseException)
            {
                // The wrapped response itself is not returned; only its reason phrase and status
                // code are copied into a new JSON response.
                var response = ((ControllerHelper.CcHttpResponseException) exception).Response;
                var errors = new List<object>
                {
                    new Dictionary<string, object>
                    {
                        { "Message", response.ReasonPhrase },
                        { "ErrorLevel", "server" }
                    }
                };

                // This branch ignores the statusCode argument and uses the wrapped response's
                // status.
                var httpResponse = ControllerHelper.ToJsonResponse(errors, response.StatusCode);
                if (clientData != null)
                {
                    // The color converter lets client data holding library color values serialize
                    // into the header value.
                    httpResponse.Headers.Add("X-ClientData", Newtonsoft.Json.JsonConvert.SerializeObject(clientData, new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter(null)));
                }

                return httpResponse;
            }

            // Anything that is neither a wrapped response nor a validation exception falls into
            // the generic branch below.
            var ex = exception as ItemsDataValidationException;
            if (ex == null)
            {
                // This is the only branch that logs, and the real exception text goes to the log,
                // never to the client.
                Logger.Error(generalExceptionLogMessage, exception);
                var errors = new List<object>
                {
                    new Dictionary<string, object>
                    {
                        { "Message", "Internal server error" },
                        { "ErrorLevel", "unexpected" }
                    }
                };

                // This also ignores the statusCode argument and always answers 500.
                var httpResponse = ControllerHelper.ToJsonResponse(errors, HttpStatusCode.InternalServerError);
                if (clientData != null)
                {
                    httpResponse.Headers.Add("X-ClientData", Newtonsoft.Json.JsonConvert.SerializeObject(clientData, new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter(null)));
                }

                return httpResponse;
            }

            // If no result is marked as an error, the response body is an empty array sent with
            // statusCode.
            var errorList = new List<object>();

            foreach (var validationResult in ex.ValidationResults)
            {
                // Results without the Error flag are skipped, so only failures reach the client.
                if (validationResult.Error)
                {
                    var error = new Dictionary<string, object>
                    {
                        {"Message", validationResult.ErrorMessage}, {"ErrorLevel", "item"}
                    };

                    var imageTemplateValidationResult = validationResult as ItemDataValidationResult;
                    if (imageTemplateValidationResult != null)
                    {
                        error["ItemName"] = imageTemplateValidationResult.ItemName;
                        error["ItemVariableType"] = imageTemplateValidationResult.ItemVariableType;
                    }

                    // The download-fail and bad-argument checks both write ErrorType and Params,
                    // so if a result matched both, the later one would win.
                    var imageNotFoundValidationResult = validationResult as ItemDataImageNotFoundValidationResult;
                    if (imageNotFoundValidationResult != null)
                    {
                        error["ErrorType"] = "download-fail";
                        error["Params"] = new[] {imageNotFoundValidationResult.ImagePath};
                    }

                    var nullArgumentValidationResult = validationResult as ItemDataNullArgumentValidationResult;
                    if (nullArgumentValidationResult != null)
                    {
                        error["ErrorType"] = "bad-argument";
                        error["Params"] = new[] {nullArgumentValidationResult.ArgumentName};
                    }

                    // Barcode results set only ErrorType, leaving any Params from the earlier
                    // checks in place.
                    if (validationResult is BarcodeDataValidationResult)
                    {
                        error["ErrorType"] = "bad-barcode-argument";
                    }

                    errorList.Add(error);
                }
            }

            // Validation failures use the caller's statusCode, which defaults to 500.
            var errorResponse = ControllerHelper.ToJsonResponse(errorList, statusCode);
            if (clientData != null)
            {
                errorResponse.Headers.Add("X-ClientData", Newtonsoft.Json.JsonConvert.SerializeObject(clientData, new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter(null)));
            }

            return errorResponse;
        }
    }
}
