/*
 * Downloads a URL by GET or POST into a caller's stream, a temporary file or a UTF-8 string, using
 * HttpWebRequest. Each variant builds a request with CreateRequest, which also writes any POST
 * body. ProcessRequest then copies a 200 response into the target stream. An instance keeps one
 * CookieContainer across calls, so cookies set by one response are sent with later requests. The
 * static helpers create a fresh instance each time and share nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Sellano.Common
{
    public class HttpUtil
    {
        private const string MethodGet = "GET";
        private const string MethodPost = "POST";
        private CookieContainer _cookieContainer = new CookieContainer();
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Applied to each request only when it is non-null.
        /// </summary>
        public ICredentials Credentials { get; set; }

        public static string Get(string url)
        {
            return new HttpUtil().GetUrl(url);
        }

        public static string GetIntoString(string url)
        {
            return new HttpUtil().GetUrlIntoString(url);
        }

        public string GetUrl(string url)
        {
            // The caller receives the path of a new temp file named by a GUID; nothing here
            // deletes it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            using (FileStream stream = File.Create(file))
            {
                GetUrl(url, stream);
            }
            return file;
        }

        public string GetUrlIntoString(string url)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                GetUrl(url, stream);
                // The body is decoded as UTF-8 regardless of any charset the server declares.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public void GetUrl(string url, Stream outStream)
        {
            HttpWebRequest request = CreateGetRequest(url);
            ProcessRequest(request, outStream);
        }

        public static string Post(string url, string data)
        {
            return new HttpUtil().PostUrl(url, data);
        }

        public static string PostIntoString(string url, string data)
        {
            return new HttpUtil().PostUrlIntoString(url, data);
        }

        public string PostUrl(string url, string data)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            using (FileStream stream = File.Create(file))
            {
                PostUrl(url, data, stream);
            }
            return file;
        }

        public string PostUrlIntoString(string url, string data)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                PostUrl(url, data, stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public void PostUrl(string url, string data, Stream outStream)
        {
            HttpWebRequest request = CreatePostRequest(url, data);
            ProcessRequest(request, outStream);
        }

        private HttpWebRequest CreateGetRequest(string url)
        {
            return CreateRequest(url, MethodGet, null);
        }

        private HttpWebRequest CreatePostRequest(string url, string data)
        {
            return CreateRequest(url, MethodPost, data);
        }

        private HttpWebRequest CreateRequest(string url, string method, string data)
        {
            var webReq = (HttpWebRequest) WebRequest.Create(url);
            // Creates a new container only if the field is null, so cookies persist across this
            // instance's requests.
            webReq.CookieContainer = _cookieContainer ?? (_cookieContainer = new CookieContainer());
            webReq.Method = method;
            // The 10000 ms timeout covers both getting the response and getting the request
            // stream.
            webReq.Timeout = 10000;
            webReq.KeepAlive = true;
            webReq.Accept =
                "image/jpeg, image/gif, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, application/x-ms-application, application/xaml+xml, application/x-ms-xbap, */*";
            webReq.UserAgent =
                "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; Trident/4.0; GTB6.6; SLCC2; .NET CLR 2.0.50727; Media Center PC 6.0; MDDR; InfoPath.2; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Tablet PC 2.0; MS-RTC LM 8)";
            webReq.AllowAutoRedirect = true;
            // Revalidate makes any cached copy be checked with the server before use.
            webReq.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Revalidate);
            if (Credentials != null)
            {
                webReq.Credentials = Credentials;
            }
            // Write the POST data
            if (method.Equals(MethodPost) && !string.IsNullOrEmpty(data))
            {
                UTF8Encoding encoding = new UTF8Encoding();
                byte[] bytes = encoding.GetBytes(data);
                webReq.ContentLength = bytes.Length;
                // The content type is sent as text/html whatever the data holds.
                webReq.ContentType = "text/html";

                using (Stream os = webReq.GetRequestStream())
                {
                    os.Write(bytes, 0, bytes.Length);
                }
            }
            return webReq;
        }

        private void ProcessRequest(HttpWebRequest webReq, Stream outStream)
        {
            try
            {
                // GetResponse throws WebException for error statuses such as 404. The check below
                // rejects the remaining non-200 codes, such as 204, before anything is written.
                using (HttpWebResponse response = (HttpWebResponse) webReq.GetResponse())
                {
                    Logger.Trace("URL {0}: Response status {1}", webReq.RequestUri, response.StatusCode);
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new Exception("Unable to load '" + webReq.RequestUri + "': " + response.StatusDescription);
                    Stream instream = response.GetResponseStream();
                    try
                    {
                        int read;
                        const int bufsize = 16*1024;
                        byte[] buffer = new byte[bufsize];
                        // Copies in 16 KB chunks; outStream is written but not flushed or closed,
                        // since the caller owns it.
                        while ((read = instream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            outStream.Write(buffer, 0, read);
                        }
                    }
                    finally
                    {
                        if (instream != null)
                        {
                            instream.Dispose();
                        }
                    }
                }
            }
            finally
            {
                // Abort runs even after a failure, releasing the request's connection.
                webReq.Abort();
            }
        }
    }
}
