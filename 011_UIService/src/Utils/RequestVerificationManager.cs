/*
 * Static checks on an incoming HttpRequest: whether it accepts JSON, whether it carries a
 * non-blank messageon header, and whether it came over loopback on the same address it reached.
 * Each check only reads the request and returns a verdict, leaving the response to the caller.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace UIService.Utils
{

    public static class RequestVerificationManager
    {
        /// <summary>
        /// A missing Accept header fails, and so does one that lists no application/json media
        /// type.
        /// </summary>
        public static bool IsAcceptHeaderCorrect(HttpRequest request)
        {
            if (!request.Headers.ContainsKey("Accept"))
            {
                return false; 
            }
            // JSON may be listed among other media types, and with parameters.
            else if (!request.GetTypedHeaders().Accept.Any(type => type.MediaType.Equals("application/json", StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }          
            return true;
        }
        /// <summary>
        /// Returns true with the header value when messageon is present and not blank, otherwise
        /// false with an empty string.
        /// </summary>
        public static Tuple<bool, string> IsMessageOnHeaderCorrect(HttpRequest request)
        {
            if (!request.Headers.ContainsKey("messageon"))
            {
                return new Tuple<bool, string>(false, "");
            }

            if (request.Headers.TryGetValue("messageon", out var values))
            {
                if (string.IsNullOrEmpty(values) || string.IsNullOrWhiteSpace(values))
                {
                    return new Tuple<bool, string>(false, "");
                }
            }

            return new Tuple<bool, string>(true, values);
        }

        public static bool IsLocalHost(HttpRequest request)
        {
            var connection = request.HttpContext.Connection;
            return connection.RemoteIpAddress.Equals(connection.LocalIpAddress) && System.Net.IPAddress.IsLoopback(connection.RemoteIpAddress);
        }
    }
}
