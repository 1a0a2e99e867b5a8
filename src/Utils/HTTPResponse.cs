/*
 * Holds an HTTP status code, redirect URL and body; the private setters mean only the constructor
 * assigns them.
 */
using System.Net;

namespace Utils
{
    public class HTTPResponse
    {
        public HTTPResponse(HttpStatusCode responseCode, string redirectUrl, string body)
        {
            ResponseCode = responseCode;
            RedirectUrl = redirectUrl;
            Body = body;
        }

        public HttpStatusCode ResponseCode { get; private set; }
        public string RedirectUrl { get; private set; }
        public string Body { get; private set; }
    }
}
