using System.Net;

namespace Utils
{
    /// <summary>
    /// Holds a web response's status, redirect target and body; setters are private.
    /// </summary>
    public class HTTPResponse
    {
        public HttpStatusCode ResponseCode { get; private set; }
        public string RedirectUrl { get; private set; }
        public string Body { get; private set; }
    }
}
