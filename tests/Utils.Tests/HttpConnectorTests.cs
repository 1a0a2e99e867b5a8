/*
 * Starts a one-shot HttpListener on a free loopback port and sends a request through
 * HTTPConnector. It then compares what the server received (method, URL, cookie, content type and
 * body) with the status, redirect and body that the client got back. In ServeOnce the server runs
 * on a pool task while the calling thread makes the request. server.Result is read only after the
 * request returns, and the listener is closed in every case.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Utils.Tests
{
    public class HttpConnectorTests
    {
        /// <summary>
        /// The parts of the incoming request that the tests check.
        /// </summary>
        private sealed class Seen
        {
            public string Method, Url, Cookie, ContentType, Body;
        }

        /// <summary>
        /// Binding to port 0 lets the system choose a free port. The probe reads that port and
        /// releases it for the HttpListener.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Serves one request on 127.0.0.1 and returns what reached the server.
        /// </summary>
        private static Seen ServeOnce(Func<Uri, HTTPResponse> request, int status, string location, string answer, out HTTPResponse response)
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                // The server task starts before the request is sent. GetContext blocks until that
                // request arrives.
                var server = Task.Run(() =>
                {
                    var ctx = listener.GetContext();
                    var seen = new Seen
                    {
                        Method = ctx.Request.HttpMethod,
                        Url = ctx.Request.RawUrl,
                        Cookie = ctx.Request.Headers["Cookie"],
                        ContentType = ctx.Request.ContentType,
                        Body = new StreamReader(ctx.Request.InputStream).ReadToEnd()
                    };
                    ctx.Response.StatusCode = status;
                    // RedirectLocation is set only when the test supplies one.
                    if (location != null)
                        ctx.Response.RedirectLocation = location;
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response sends it and frees the client's wait.
                    ctx.Response.Close();
                    return seen;
                });
                response = request(new Uri($"http://127.0.0.1:{port}/"));
                // Result waits for the server task and rethrows any error from it.
                return server.Result;
            }
            finally
            {
                // The listener is closed even when the request or the server throws.
                listener.Close();
            }
        }

        [Fact]
        public void RequestWithSessionSendsMethodCookieTypeAndBody()
        {
            // Reading TestLog.Path runs TestLog's static constructor, so Logger is initialized
            // before the connector is used.
            Assert.NotNull(TestLog.Path);
            // The session id travels as an ASPSESSIONID cookie. The 302 is not followed: the
            // response keeps the Redirect code, the location and the body "moved".
            var seen = ServeOnce(root => HTTPConnector.Request(Method.Post, "sid42", "text/plain", new Uri(root, "svc"), Encoding.UTF8.GetBytes("hello")),
                302, "http://127.0.0.1/next", "moved", out var response);

            Assert.Equal("POST", seen.Method);
            Assert.Equal("/svc", seen.Url);
            Assert.Contains("ASPSESSIONID=sid42", seen.Cookie);
            Assert.Equal("text/plain", seen.ContentType);
            Assert.Equal("hello", seen.Body);
            Assert.Equal(HttpStatusCode.Redirect, response.ResponseCode);
            Assert.Equal("http://127.0.0.1/next", response.RedirectUrl);
            Assert.Equal("moved", response.Body);
        }

        [Fact]
        public void RequestWithParametersBuildsQueryOrForm()
        {
            // For GET the parameters go into the query string, and the value "2&c" is escaped to
            // "2%26c".
            var get = ServeOnce(root => HTTPConnector.Request(Method.Get, root, new HTTPParameters("svc", "a", "1", "b", "2&c")),
                200, null, "got", out var getResponse);
            // For POST the path stays bare and the same pairs go into a form-encoded body.
            var post = ServeOnce(root => HTTPConnector.Request(Method.Post, root, new HTTPParameters("svc", "a", "1", "b", "2")),
                200, null, "posted", out var postResponse);
            // DELETE puts its parameters in the query, as GET does.
            var delete = ServeOnce(root => HTTPConnector.Request(Method.Delete, root, new HTTPParameters("svc", "a", "1")),
                200, null, "deleted", out _);

            Assert.Equal("GET", get.Method);
            Assert.Equal("/svc?a=1&b=2%26c", get.Url);
            Assert.Equal("got", getResponse.Body);
            Assert.Equal(HttpStatusCode.OK, getResponse.ResponseCode);
            Assert.Equal("POST", post.Method);
            Assert.Equal("application/x-www-form-urlencoded", post.ContentType);
            Assert.Equal("/svc a=1&b=2", post.Url + " " + post.Body);
            Assert.Equal("posted", postResponse.Body);
            Assert.Equal("DELETE /svc?a=1", delete.Method + " " + delete.Url);
            // After the path the strings must come in name/value pairs, so an odd count throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new HTTPParameters("svc", "odd"));
        }
    }
}
