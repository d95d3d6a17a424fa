/*
 * Writes the received request back as JSON, with the method, the headers under lower-case names
 * and the UTF-8 body, and sets a session cookie. Both test classes use this as their echo page.
 */
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Zenvitor.CommUtilities.Stubs;

namespace Zenvitor.CommUtilities.Tests
{
    internal static class EchoRoute
    {
        // Answers with the request as JSON (method, lower-case headers, body) and sets a cookie.
        public static void Reply(HttpListenerContext context, byte[] body)
        {
            JObject headers = new JObject();
            foreach (string key in context.Request.Headers.AllKeys)
            {
                // Lower-casing lets tests look up keys such as "user-agent" whatever casing the
                // client sent. A header sent more than once appears with its values joined into
                // one string.
                headers[key.ToLower()] = context.Request.Headers[key];
            }
            // The cookie lets tests check that response cookies are captured in the result's
            // headers.
            context.Response.AppendHeader("Set-Cookie", "sid=abc123; path=/");
            JObject echo = new JObject { { "method", context.Request.HttpMethod }, { "headers", headers }, { "body", Encoding.UTF8.GetString(body) } };
            LocalHttpServer.Reply(context, echo.ToString(), 200, "application/json");
        }
    }
}
