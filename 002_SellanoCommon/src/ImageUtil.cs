/*
 * Loads System.Drawing images from a file path, an embedded resource of a given or calling
 * assembly, or an HTTP URL. ParseImageString tries the URL, then the calling assembly's resource,
 * then a file, and returns the first success or null, so one string can name any of them. Resource
 * and URL loads copy the data into a MemoryStream that is left open for the image.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;

namespace Sellano.Common
{
    public class ImageUtil
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static Image LoadImage(string resourcePath)
        {
            // Image.FromFile keeps the file locked until the image is disposed, and throws if the
            // file is missing or not an image.
            return Image.FromFile(resourcePath);
        }

        public static Image LoadImageResource(string resourcePath)
        {
            // GetCallingAssembly gives the assembly of the method that called LoadImageResource,
            // so resource names are looked up there.
            Assembly assembly = Assembly.GetCallingAssembly();
            return LoadImage(assembly, resourcePath);
        }

        public static Image LoadImage(Assembly assembly, string resourcePath)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
            {
                if (stream == null)
                {
                    // A missing resource name gives null rather than an exception, which lets
                    // ParseImageString move on to the file fallback.
                    return null;
                }
                // GDI+ reads the image's stream for as long as the image lives: keep a copy that stays open
                var imageStream = new MemoryStream();
                stream.CopyTo(imageStream);
                Image image = Image.FromStream(imageStream);
                // Tag records the resource name on the returned image.
                image.Tag = resourcePath;
                return image;
            }
        }

        private static Image LoadImageUrl(string url)
        {
            try
            {
                // Rejects strings with fewer than three dot-separated parts before any request is
                // made.
                if (!UrlFormatted(url))
                {
                    throw new Exception("Error: URL '" + url + "' is not properly formatted");
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                // Uses a 3000 ms timeout, shorter than HttpUtil's 10000 ms, with otherwise the
                // same request settings.
                request.Timeout = 3000;
                request.KeepAlive = true;
                request.Accept =
                    "image/jpeg, image/gif, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, application/x-ms-application, application/xaml+xml, application/x-ms-xbap, */*";
                request.UserAgent =
                    "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; Trident/4.0; GTB6.6; SLCC2; .NET CLR 2.0.50727; Media Center PC 6.0; MDDR; InfoPath.2; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Tablet PC 2.0; MS-RTC LM 8)";
                request.AllowAutoRedirect = true;
                request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Revalidate);
                // Get the response from the server.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream stream = response.GetResponseStream();
                        if (stream != null)
                        {
                            // the response stream closes with the response, but GDI+ reads it for as long as the image lives
                            var imageStream = new MemoryStream();
                            stream.CopyTo(imageStream);
                            return Image.FromStream(imageStream);
                        }
                    }
                    // Reached for any non-200 status or a null response stream.
                    throw new Exception("Error(" + response.StatusCode + "): unable to load " + url);
                }
            }
            catch (WebException e)
            {
                Logger.Error(e, "Cannot load image.");
                throw e;
            }
        }

        public static Image ParseImageString(string imageString)
        {
            if (String.IsNullOrEmpty(imageString))
            {
                return null;
            }
            Image picture;
            try
            {
                picture = LoadImageUrl(imageString);
            }
            catch (Exception e)
            {
                // Failures are logged only for strings starting with "http"; other strings fall
                // through to the resource and file attempts without a log entry.
                if (imageString.StartsWith("http")) // img src with url path
                {
                    Logger.Error(e, "Cannot load image: {0}.", imageString);
                }
                picture = null;
            }
            if (picture == null)
            {
                try
                {
                    // a resource of the application that called ParseImageString
                    picture = LoadImage(Assembly.GetCallingAssembly(), imageString);
                }
                catch (Exception)
                {
                    picture = null;
                }
            }
            if (picture == null)
            {
                try
                {
                    // The last attempt treats the string as a file path, and any failure, such as
                    // a missing file, ends with null.
                    picture = LoadImage(imageString);
                }
                catch (Exception)
                {
                    picture = null;
                }
            }
            return picture;
        }

        private static bool UrlFormatted(string url)
        {
            // True when splitting on '.' yields at least three non-empty parts: "a.b.c/x.png" has
            // four and passes, while "logo.png" has two and fails.
            return url.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).Length >= 3;
        }

    }
}
