/*
 * An HTTP client whose requests all share one CookieContainer, so cookies from one response go
 * with later calls on the same instance. CreateRequest sets the method, timeout, content type,
 * basic authentication and extra headers. Send writes the body and reads the reply. A WebException
 * that carries a response is turned into a normal return, so error bodies and statuses reach the
 * caller. Get(url) and Post throw for any status other than OK; Get with an out status returns the
 * body for every status.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Sellano.Common
{
    /// <summary>
    /// An HTTP client with basic authentication, extra headers and cookies kept between calls
    /// </summary>
    public class HttpInterface
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly CookieContainer _cookieContainer = new CookieContainer();

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Timeout of a request in milliseconds
        /// </summary>
        public int Timeout { get; set; }

        public string ContentType { get; set; }

        public HttpInterface()
        {
            // 10000 ms, or ten seconds, until a caller sets another value.
            Timeout = 10000;
        }

        /// <summary>
        /// GET a url; a status other than OK throws "Response code {status}"
        /// </summary>
        public string Get(string url)
        {
            HttpStatusCode statusCode;
            string response = Get(url, out statusCode);
            if (statusCode != HttpStatusCode.OK)
            {
                throw new Exception("Response code " + statusCode);
            }
            return response;
        }

        /// <summary>
        /// GET a url and return the body with its status
        /// </summary>
        public string Get(string url, out HttpStatusCode statusCode)
        {
            // A null body means no request stream is written.
            return Send(CreateRequest(url, "GET", null), null, out statusCode);
        }

        /// <summary>
        /// POST a body with headers given as "Name: value"; a status other than OK throws "Response code {status}"
        /// </summary>
        public string Post(string url, string body, string[] headers)
        {
            HttpStatusCode statusCode;
            string response = Send(CreateRequest(url, "POST", headers), body, out statusCode);
            if (statusCode != HttpStatusCode.OK)
            {
                throw new Exception("Response code " + statusCode);
            }
            return response;
        }

        private HttpWebRequest CreateRequest(string url, string method, string[] headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = _cookieContainer;
            request.Timeout = Timeout;
            // Redirects are not followed, so a 302 comes back as Found, and Get(url) and Post
            // throw "Response code Found".
            request.AllowAutoRedirect = false;
            if (!string.IsNullOrEmpty(ContentType))
            {
                request.ContentType = ContentType;
            }
            if (!string.IsNullOrEmpty(Username))
            {
                // The token is the Base64 of "user:password" in UTF-8; it is sent only when
                // Username is non-empty, and a null Password adds nothing after the colon.
                string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + token;
            }
            if (headers != null)
            {
                foreach (string header in headers)
                {
                    // The header is split at the first colon, so "X-A: b:c" gives the name "X-A"
                    // and the value "b:c". Entries with no colon, or with a colon at position 0,
                    // are skipped.
                    int i = header.IndexOf(':');
                    if (i > 0)
                    {
                        request.Headers[header.Substring(0, i).Trim()] = header.Substring(i + 1).Trim();
                    }
                }
            }
            return request;
        }

        private static string Send(HttpWebRequest request, string body, out HttpStatusCode statusCode)
        {
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                // ContentLength has to be set before GetRequestStream is called.
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                // Status errors such as 404 carry a response and are returned normally; failures
                // without one, such as a timeout, are rethrown.
                response = e.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                statusCode = response.StatusCode;
                Logger.Trace("{0} {1}: {2}", request.Method, request.RequestUri, statusCode);
                return reader.ReadToEnd();
            }
        }
    }
}
