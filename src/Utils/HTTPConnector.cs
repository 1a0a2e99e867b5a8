/*
 * Sends one HTTP request through HttpWebRequest and returns the status, the Location header and
 * the whole body decoded as UTF-8, wrapped in an HTTPResponse. The first overload sends a session
 * cookie and a raw body with a content type chosen by the caller. The second overload builds the
 * address, and for POST the form body, from an HTTPParameters object. Redirects are not followed,
 * so a 3xx status and its Location come back to the caller unchanged. HTTPParameters holds
 * key/value pairs and renders them either as a query string after methodName or as a form body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Utils
{
	/// <summary>
	/// Осуществление подключения к сайту.
	/// </summary>
	public static class HTTPConnector
	{
		/// <summary>
		/// Sends a raw request. A null body means no request stream is opened, as for GET. A
		/// WebException is written to the shared Logger trace and then rethrown, so Logger must
		/// already be initialized.
		/// </summary>
		public static HTTPResponse Request(Method method, string sessionId, string contentType, Uri address, byte[] body)
		{
			Logger.WriteText("Запрос: {0}.", address);

			var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(address);
			// The header value is "ASPSESSIONID=<sessionId>;".
			req.Headers.Add(System.Net.HttpRequestHeader.Cookie, string.Format("ASPSESSIONID={0};", sessionId));
			req.KeepAlive = false;

			// A Method value not listed here leaves the HttpWebRequest default, GET.
			switch (method)
			{
				case Method.Get:
					req.Method = "GET";
					break;
				case Method.Post:
					req.Method = "POST";
					break;
				case Method.Put:
					req.Method = "PUT";
					break;
				case Method.Delete:
					req.Method = "DELETE";
					break;
			}
			req.ContentType = contentType;
			// With this off, a 3xx answer returns normally from GetResponse, and the caller reads
			// the target from HTTPResponse's location.
			req.AllowAutoRedirect = false;

			try
			{
				if (body != null)
				{
					// ContentLength must be set before GetRequestStream, because HttpWebRequest
					// rejects changes after the stream is opened.
					req.ContentLength = body.Length;
					using (var os = req.GetRequestStream())
					{
						os.Write(body, 0, body.Length);
						req.GetRequestStream().Flush();
					}

				}
				// GetResponse throws WebException for 4xx and 5xx statuses, so only successful and
				// redirect answers reach the code below.
				using (var res = (System.Net.HttpWebResponse)req.GetResponse())
				{
					var status = res.StatusCode;

					string location = res.Headers["Location"];
					using (var resultStream = new MemoryStream())
					{
						using (var responseStream = res.GetResponseStream())
						{
							var buffer = new byte[1024];

							int count;
							// Stream.Read signals the end with 0 and never with -1, so the loop
							// actually ends through the ReadByte probe below returning -1.
							while ((count = responseStream.Read(buffer, 0, buffer.Length)) != -1)
							{
								if (count == 0)
								{
									var b = responseStream.ReadByte();
									if (b == -1)
										break;
									else if (b == 0)
										continue;
									else
										resultStream.WriteByte((byte)b);
								}
								resultStream.Write(buffer, 0, count);
							}
							// The response's declared charset is ignored; the body is always
							// decoded as UTF-8.
							var serverAnswer = Encoding.UTF8.GetString(resultStream.ToArray());
							return new HTTPResponse(status, location, serverAnswer);
						}
					}
				}
			}
			catch (System.Net.WebException e)
			{
				Logger.WriteException(e);
				throw;
			}
		}

		public static HTTPResponse Request(Method method, Uri address, HTTPParameters parameters)
		{
			var parametersUri = parameters.ToString(method);
			var requestAddress = method == Method.Post ? new Uri(address, parameters.methodName ?? "") : new Uri(address, parametersUri);
			var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(requestAddress);
			req.KeepAlive = false;

			switch (method)
			{
				case Method.Get:
					req.Method = "GET";
					break;
				case Method.Post:
					req.Method = "POST";
					break;
				case Method.Put:
					req.Method = "PUT";
					break;
				case Method.Delete:
					req.Method = "DELETE";
					break;
			}
			// Only POST sends a body, so only POST gets a content type.
			if (method == Method.Post)
				req.ContentType = "application/x-www-form-urlencoded";
			req.AllowAutoRedirect = false;

			byte[] data = null;
			if (parameters != null)
			{
				if (method == Method.Post)
				{
					// The relative Uri's string form, for example "a=1&b=2", becomes the UTF-8
					// form body.
					data = Encoding.UTF8.GetBytes(parametersUri.ToString());
					req.ContentLength = data.Length;
				}
			}
			try
			{
				if (data != null)
				{
					using (var os = req.GetRequestStream())
					{
						os.Write(data, 0, data.Length);
						req.GetRequestStream().Flush();
					}

				}
				// The response is read the same way as in the first overload, but nothing is
				// logged here; every exception is rethrown unchanged.
				using (var res = (System.Net.HttpWebResponse)req.GetResponse())
				{
					var status = res.StatusCode;

					string location = res.Headers["Location"];
					using (var resultStream = new MemoryStream())
					{
						using (var responseStream = res.GetResponseStream())
						{
							var buffer = new byte[1024];

							int count;
							while ((count = responseStream.Read(buffer, 0, buffer.Length)) != -1)
							{
								if (count == 0)
								{
									var b = responseStream.ReadByte();
									if (b == -1)
										break;
									else if (b == 0)
										continue;
									else
										resultStream.WriteByte((byte)b);
								}
								resultStream.Write(buffer, 0, count);
							}
							var serverAnswer = Encoding.UTF8.GetString(resultStream.ToArray());
							return new HTTPResponse(status, location, serverAnswer);
						}
					}
				}
			}
			catch (System.Net.WebException)
			{
				throw;
			}
			catch (System.IO.IOException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}
		}
	}

	/// <summary>
	/// Параметры, который подставляются в HTTPConnector при его вызове
	/// </summary>
	public class HTTPParameters
	{
		/// <summary>
		/// May be null; a POST then resolves "" against the address, which gives the address
		/// itself.
		/// </summary>
		internal readonly string methodName;
		/// <summary>
		/// Dictionary.Add throws on a repeated or null key, and the output order of the pairs
		/// follows the dictionary's enumeration order.
		/// </summary>
		readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

		/// <summary>Initializes a new instance of the HTTPParameters class.</summary>
		/// <param name="methodName">Название сервиса к которому делается запрос</param>
		/// <param name="p">Параметры</param>
		public HTTPParameters(string methodName, params string[] p)
		{
			this.methodName = methodName;
			// p alternates key and value: new HTTPParameters("svc", "a", "1", "b", "2") stores a→1
			// and b→2, while three strings after the name throw.
			if (p.Length % 2 != 0)
				throw new ArgumentException("Передано нечетное кол-во параметров точно не пару ключ-значение!");
			for (int i = 0; i < p.Length; i += 2)
				parameters.Add(p[i], p[i + 1]);
		}

		/// <summary>
		/// Builds methodName followed by the pairs, e.g. GET, PUT and DELETE give "svc?a=1&amp;b=2"; POST
		/// gives the pairs alone, as the form body, and its request goes to methodName. Keys and
		/// values are URL-encoded.
		/// </summary>
		public Uri ToString(Method method)
		{
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(methodName) && method != Method.Post)
				sb.Append(methodName);

			if (method == Method.Post)
			{
				foreach (var s in parameters.Keys)
					sb.AppendFormat(@"{0}={1}&", Uri.EscapeDataString(s), Uri.EscapeDataString(parameters[s] ?? ""));
			}
			else
			{
				if (parameters.Keys.Count != 0)
					sb.Append('?');
				foreach (var s in parameters.Keys)
					sb.AppendFormat(@"{0}={1}&", Uri.EscapeDataString(s), Uri.EscapeDataString(parameters[s] ?? ""));
			}
			// Drops the trailing '&' left by the loops: "svc?a=1&b=2&" becomes "svc?a=1&b=2". A
			// null value renders as "a=".
			if (parameters.Keys.Any())
				sb.Length -= 1;
			return new Uri(sb.ToString(), UriKind.Relative);
		}
	}
}
