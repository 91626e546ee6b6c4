/*
 * Builds fixed JSON error replies for the service, each a single message string paired with an
 * HTTP status code. Request checks and the exception filter return these instead of framework
 * defaults, and each call creates a new JsonResult.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

namespace UIService.Utils
{
    public static class JsonResponses
    {
        public static JsonResult BadRequest() => new JsonResult("The request is incorrect. Modify the request or contact support.") { StatusCode = StatusCodes.Status400BadRequest };
        public static JsonResult Forbidden()=> new JsonResult("Access denied, restricted URL.") { StatusCode = StatusCodes.Status403Forbidden };

        public static JsonResult NotFound() => new JsonResult("The URL not found. Check the URL or contact support.") { StatusCode = StatusCodes.Status404NotFound };
        /// <summary>
        /// 400, 406 and 415 share one message text, so a client can tell these cases apart only by
        /// the status code.
        /// </summary>
        public static JsonResult NotAcceptable() => new JsonResult("The request is incorrect. Modify the request or contact support.") { StatusCode = StatusCodes.Status406NotAcceptable };
        public static JsonResult UnsupportedMediaType() => new JsonResult("The request is incorrect. Modify the request or contact support.") { StatusCode = StatusCodes.Status415UnsupportedMediaType };
        /// <summary>
        /// This is the reply used by ExceptionFilter, and its text says nothing about the failure
        /// itself.
        /// </summary>
        public static JsonResult InternalException() => new JsonResult("Internal Software Exception. Contact support.") { StatusCode = StatusCodes.Status500InternalServerError };

    }
}
