/*
 * Tests shared services. One group covers the settings file with encrypted secrets, the settings
 * dialog's layout, verify and save flow, and a resize controller. Another uses HTTP helpers, image
 * loading and a URL file cache against LocalHttpServer, an in-process HttpListener that gives
 * fixed responses per path from a background thread. The rest covers proxy setup, XPath helpers, a
 * gzip document writer, enter and leave tracing, the MAC address lookup, and how SQL connection
 * failures are logged. Servers and dialogs are created and disposed inside each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Sellano.Common;
using Sellano.Common.UI;
using Xunit;

namespace Sellano.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own settings file; Dispose deletes it,
        /// and File.Delete does not throw when the file was never written.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");

        public void Dispose()
        {
            File.Delete(_file);
        }

        /// <summary>
        /// Writes a config with every field set to the temp file and returns that same instance.
        /// </summary>
        private R2Config Saved()
        {
            var config = new R2Config(_file)
            {
                ServerUrl = "http://127.0.0.1:8081/vsmaster",
                ServerUsername = "operator",
                ServerPassword = "s3cret",
                ProxyServer = "127.0.0.1",
                ProxyPort = "3128",
                SnmpVersion = "SNMPv2c",
                SnmpCommunity = "sellano-ro",
            };
            config.Save();
            return config;
        }

        [Fact]
        public void SettingsRoundTripWithEncryptedSecrets()
        {
            // Saving the same instance a second time must still leave values that read back as the
            // originals in a fresh instance.
            var saved = Saved();
            Assert.Equal("operator", saved.ServerUsername);
            saved.Save();
            var config = new R2Config(_file);
            Assert.True(config.HasFile());
            Assert.Equal("http://127.0.0.1:8081/vsmaster", config.ServerUrl);
            Assert.Equal("operator", config.ServerUsername);
            Assert.Equal("s3cret", config.ServerPassword);
            Assert.Equal("3128", config.ProxyPort);
            Assert.Equal("sellano-ro", config.SnmpCommunity);
            // The username is stored as readable text, but the password and the SNMP community
            // must not appear in the file.
            string text = File.ReadAllText(_file);
            Assert.Contains("operator", text);
            Assert.DoesNotContain("s3cret", text);
            Assert.DoesNotContain("sellano-ro", text);
        }

        [Fact]
        public void MissingFileGivesDefaults()
        {
            // With no file, the server URL falls back to its default and the password is null.
            var config = new R2Config(_file);
            Assert.Equal("https://apps.example", config.ServerUrl);
            Assert.Null(config.ServerPassword);
        }

        /// <summary>
        /// Exposes the protected connection control, so the test can load a config into it and hook
        /// its events.
        /// </summary>
        private class ConfigForm : R2ConfigForm
        {
            public R2ServerConnectionControl Connection { get { return ServerConnectionControl; } }
        }

        /// <summary>
        /// Searches all descendants; Single throws if the name is missing or not unique.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void DialogVerifiesSavesAndResizes()
        {
            var config = Saved();
            using (var form = new ConfigForm())
            {
                form.Connection.LoadConfig(config);
                form.Show();
                Application.DoEvents();
                Assert.Equal("operator", Find<TextBox>(form, "textBoxServerUsername").Text);
                Assert.Equal("127.0.0.1", Find<TextBox>(form, "textBoxProxyUrl").Text);
                var save = Find<Button>(form, "buttonSave");
                // Save stays disabled until a connection test has reported success.
                Assert.False(save.Enabled);

                var proxyBox = Find<GroupBox>(form, "groupBoxProxyInfo");
                // Layout rules: the port box is at least 50 px wide, the proxy group fits inside
                // the connection control, and both buttons sit below the proxy group.
                Assert.True(Find<TextBox>(form, "textBoxProxyPort").Width >= 50);
                Assert.True(proxyBox.Bottom <= form.Connection.ClientSize.Height);
                foreach (var button in new[] { Find<Button>(form, "buttonVerify"), save })
                {
                    Assert.True(button.Top >= proxyBox.Bottom);
                    // Starting at the form, descends to the visible child under the button's
                    // centre until there is none; the deepest control hit must be the button, so
                    // nothing covers it.
                    Control hit = form;
                    var centre = button.PointToScreen(new Point(button.Width / 2, button.Height / 2));
                    for (Control child; (child = hit.GetChildAtPoint(hit.PointToClient(centre), GetChildAtPointSkip.Invisible)) != null; )
                    {
                        hit = child;
                    }
                    Assert.Same(button, hit);
                }

                var groupBox = Find<GroupBox>(form, "groupBoxAppServerInfo");
                int width = groupBox.Width, left = save.Left;
                // Widening the form by 100 px must widen the group box and move the save button
                // right by exactly 100 px each.
                form.Width += 100;
                Application.DoEvents();
                Assert.Equal(width + 100, groupBox.Width);
                Assert.Equal(left + 100, save.Left);

                R2Config tested = null;
                // The handler keeps the config passed in the event args and reports success to the
                // control.
                form.Connection.OnTestConnection += (s, e) =>
                {
                    tested = ((ConfigEventArgs)e).Config;
                    form.Connection.OnConnectionSuccessful(false);
                };
                // The edited username must show up in the config given to the handler, so that
                // config is built from the current text boxes.
                Find<TextBox>(form, "textBoxServerUsername").Text = "admin";
                Find<Button>(form, "buttonVerify").PerformClick();
                Assert.Equal("admin", tested.ServerUsername);
                Assert.True(save.Enabled);

                bool saved = false;
                form.Connection.OnEventSaveCompleted += (s, e) => saved = true;
                // DoEvents runs pending messages before the checks: the save event has fired, the
                // form is hidden, and the file holds the edited username.
                save.PerformClick();
                Application.DoEvents();
                Assert.True(saved);
                Assert.False(form.Visible);
                Assert.Equal("admin", new R2Config(_file).ServerUsername);
            }

            // a scaled-up button keeps its aspect ratio
            using (var panel = new Panel { Size = new Size(200, 100) })
            {
                // A 40x20 button in a 200x100 panel. The panel is widened to 400 with the height
                // unchanged, and after OnResize the button is 80x40: the width doubles and the
                // height follows at the same 2:1 ratio.
                var button = new iButton { Bounds = new Rectangle(10, 10, 40, 20) };
                panel.Controls.Add(button);
                var controller = new ResizeController(panel);
                controller.RegisterControlForResize(button, ResizeBehaviorType.ScaleUp);
                panel.Size = new Size(400, 100);
                controller.OnResize();
                Assert.Equal(new Size(80, 40), button.Size);
            }
        }

        /// <summary>
        /// The button type whose height ResizeController scales with its width
        /// </summary>
        private class iButton : Button
        {
        }
    }

    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the HTTP helpers
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Url;
        /// <summary>
        /// A 3x2 bitmap encoded as PNG, built once and used both as the server's image response and
        /// as file content, so sizes can be compared.
        /// </summary>
        public static readonly byte[] Png = CreatePng();

        /// <summary>
        /// HttpListener prefixes must end with a slash. The serving thread is a background thread,
        /// so it does not keep the test process alive.
        /// </summary>
        public LocalHttpServer(int port = 50080)
        {
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static byte[] CreatePng()
        {
            using (var bitmap = new Bitmap(3, 2))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// GetContext blocks until a request arrives. When Dispose closes the listener, GetContext
        /// throws and the thread returns. Unknown paths get a 404 with an empty body.
        /// </summary>
        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = context.Request;
                byte[] body;
                switch (request.Url.AbsolutePath)
                {
                    case "/page.html":
                        body = Encoding.UTF8.GetBytes("<html>cached page</html>");
                        break;
                    case "/login":
                        context.Response.AppendCookie(new Cookie("session", "abc", "/"));
                        // Sets the session cookie and echoes the posted body; StreamReader reads
                        // it as UTF-8 by default, which the non-ASCII post test relies on.
                        body = Encoding.UTF8.GetBytes("posted " + new StreamReader(request.InputStream).ReadToEnd());
                        break;
                    case "/whoami":
                        var cookie = request.Cookies["session"];
                        body = Encoding.UTF8.GetBytes(cookie == null ? "anonymous" : "session " + cookie.Value);
                        break;
                    case "/image.png":
                        body = Png;
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        body = new byte[0];
                        break;
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public class HttpHelperTests
    {
        [Fact]
        public void GetAndPostKeepCookies()
        {
            using (var server = new LocalHttpServer())
            {
                // One HttpUtil instance keeps cookies across calls, so whoami sees the session set
                // by login. The static GetIntoString sends none and gets anonymous, and a 404
                // surfaces as WebException.
                var http = new HttpUtil();
                Assert.Equal("posted user=a", http.PostUrlIntoString(server.Url + "login", "user=a"));
                Assert.Equal("posted user=Zoë", http.PostUrlIntoString(server.Url + "login", "user=Zoë"));
                Assert.Equal("session abc", http.GetUrlIntoString(server.Url + "whoami"));
                var stream = new MemoryStream();
                http.GetUrl(server.Url + "whoami", stream);
                Assert.Equal("session abc", Encoding.UTF8.GetString(stream.ToArray()));
                Assert.Equal("anonymous", HttpUtil.GetIntoString(server.Url + "whoami"));
                Assert.Throws<WebException>(() => HttpUtil.GetIntoString(server.Url + "missing"));
            }
        }

        [Fact]
        public void ImagesFromUrlAndFile()
        {
            using (var server = new LocalHttpServer())
            {
                // ParseImageString accepts a URL, a file path, or a name that is neither, like the
                // last call here. A missing URL gives null rather than an exception.
                var image = ImageUtil.ParseImageString(server.Url + "image.png");
                Assert.Equal(new Size(3, 2), image.Size);
                string file = Path.GetTempFileName();
                File.WriteAllBytes(file, LocalHttpServer.Png);
                Assert.Equal(new Size(3, 2), ImageUtil.LoadImage(file).Size);
                Assert.Equal(new Size(3, 2), ImageUtil.ParseImageString(file).Size);
                File.Delete(file);
                Assert.Null(ImageUtil.ParseImageString(server.Url + "missing.png"));
                Assert.Equal(new Size(3, 2), ImageUtil.ParseImageString("Sellano.Tests.pixel.png").Size);
            }
        }

        [Fact]
        public void ProxySettingAndCredential()
        {
            try
            {
                ProxyUtility.SetProxy("127.0.0.1", "3128", true, @"OFFICE\operator", "pw");
                var proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
                Assert.Equal(new Uri("http://127.0.0.1:3128"), proxy.Address);
                var credential = (NetworkCredential)proxy.Credentials;
                Assert.Equal("operator", credential.UserName);
                Assert.Equal("OFFICE", credential.Domain);
                ProxyUtility.SetCredential("operator", "");
                Assert.Null(WebRequest.DefaultWebProxy.Credentials);
            }
            finally
            {
                // Resets the process-wide default proxy so later tests do not go through it.
                WebRequest.DefaultWebProxy = null;
            }
        }

        [Fact]
        public void UrlFileCacheServesFetchedPagesAndKeepsItsIndex()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // An index written for an empty cache must load back with no entries.
            var empty = new UrlFileCache(folder);
            empty.WriteIndex();
            Assert.False(new UrlFileCache(folder).ContainsUrl("http://127.0.0.1:50080/page.html"));

            string url;
            // The page is fetched while the server runs and cached; reads after the server is
            // disposed must come from the cache folder.
            using (var server = new LocalHttpServer())
            {
                url = server.Url + "page.html";
                var cache = new UrlFileCache(folder);
                cache.AddFile(url, HttpUtil.GetIntoString(url));
                cache.WriteIndex();
            }
            var reopened = new UrlFileCache(folder);
            Assert.Equal("<html>cached page</html>", reopened.GetFile(url));
            Assert.True(File.Exists(Path.Combine(folder, "page.html")));

            // This URL ends in the same file name as the first but differs in host and path;
            // adding and removing it must leave the first entry's content intact.
            string other = "http://127.0.0.1:50082/other/page.html";
            reopened.AddFile(other, "<html>other page</html>");
            Assert.Equal("<html>cached page</html>", reopened.GetFile(url));
            reopened.RemoveFile(other);
            Assert.Equal("<html>cached page</html>", reopened.GetFile(url));

            // An uncached URL gives null from the cache, while fetching it directly throws
            // WebException.
            string dead = "http://127.0.0.1:50081/gone.html";
            Assert.Null(reopened.GetFile(dead));
            Assert.Throws<WebException>(() => HttpUtil.GetIntoString(dead));
            Directory.Delete(folder, true);
        }
    }

    public class UtilityServicesTests
    {
        [Fact]
        public void XPathUtilReadsValuesIgnoringNamespaces()
        {
            // The XML uses a default namespace, but the paths have no prefix, so XPathUtil must
            // match while ignoring namespaces.
            var nav = XPathUtil.Load("<r xmlns='urn:x'><n>7</n><d>2.5</d><b>true</b><i><v>a</v></i><i><v>b</v></i></r>");
            Assert.Equal(7, XPathUtil.GetInt(nav, "/r/n"));
            Assert.Equal(2.5, XPathUtil.GetDouble(nav, "/r/d"));
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so "2.5" still reading as 2.5 shows that
            // GetDouble does not use the thread culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(2.5, XPathUtil.GetDouble(nav, "/r/d"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.True(XPathUtil.GetBool(nav, "/r/b"));
            Assert.Null(XPathUtil.GetString(nav, "/r/missing"));
            // Collects v from each i element in document order; GetLastChildElement returns only
            // the last one.
            Assert.Equal(new[] { "a", "b" }, XPathUtil.GetChildNodeValues(nav, "/r/i", "v"));
            Assert.Equal("b", XPathUtil.GetLastChildElement(nav, "/r/i", "v"));
        }

        [Fact]
        public void ZipDocumentWriterWritesGzippedXml()
        {
            byte[] bytes;
            long length;
            // Appended elements are wrapped in a root named by the constructor, and Close returns
            // the gzip bytes. TotalLength must equal the length of the unzipped text, and
            // attribute quotes come out as double quotes.
            using (var writer = new ZipDocumentWriter("calls"))
            {
                var doc = new XmlDocument();
                doc.LoadXml("<call id='1'>1234</call>");
                writer.Append(doc.DocumentElement);
                bytes = writer.Close();
                length = writer.TotalLength();
            }
            string xml = Encoding.UTF8.GetString(ZipUtil.UnZip(bytes));
            Assert.Equal("<calls><call id=\"1\">1234</call></calls>", xml);
            Assert.Equal(xml.Length, length);
        }

        [Fact]
        public void TraceInOutRecordsEnterAndLeave()
        {
            var id = Guid.NewGuid();
            // While an id is entered, its entry's Item2 is null; leaving sets it. Entering the
            // same id again or leaving an unknown id throws, and Assert.Throws requires exactly
            // Exception, not a subclass.
            TraceInOut.TraceEnter(id);
            Assert.Null(TraceInOut.ThreadStackTrace[id].Item2);
            TraceInOut.TraceLeave(id);
            Assert.NotNull(TraceInOut.ThreadStackTrace[id].Item2);
            Assert.Throws<Exception>(() => TraceInOut.TraceEnter(id));
            Assert.Throws<Exception>(() => TraceInOut.TraceLeave(Guid.NewGuid()));
        }

        [Fact]
        public void NetworkMacAddressIsThisMachines()
        {
            // PhysicalAddress.ToString gives hex digits without separators, and FeatureManager's
            // value must equal one of them.
            var addresses = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString()).ToList();
            Assert.Contains(FeatureManager.NetworkMacAddress, addresses);
        }

        [Fact]
        public void SqlConnectionFailureIsReportedWithPasswordHidden()
        {
            // Host and port are joined with a comma, as SQL Server expects.
            Assert.Equal("127.0.0.1,1", Sellano.Common.Database.SqlUtil.ComposeServerUri("127.0.0.1", "1"));
            // A failed test connection returns false and logs exactly one error line, with the
            // password masked as '*****' and its value absent.
            var errors = LogCapture.Errors("Sellano.Common.Database.SqlUtil",
                () => Assert.False(Sellano.Common.Database.SqlUtil.TestConnection("127.0.0.1,1", "SuperAdmin", "sa", "hunter2")));
            var line = Assert.Single(errors);
            Assert.Contains("User ID=sa;Password='*****'", line);
            Assert.DoesNotContain("hunter2", line);

            // A user ID containing ';' must be quoted in the connection string, and a password
            // with an apostrophe must not cause a format error in the logged line.
            errors = LogCapture.Errors("Sellano.Common.Database.SqlUtil",
                () => Assert.False(Sellano.Common.Database.SqlUtil.TestConnection("127.0.0.1,1", "SuperAdmin", "sa;Encrypt=true", "it's")));
            line = Assert.Single(errors);
            Assert.Contains("User ID=\"sa;Encrypt=true\";Password='*****'", line);
            Assert.DoesNotContain("Format of the initialization string", line);
            // Null credentials with the extra flag set must also give false.
            Assert.False(Sellano.Common.Database.SqlUtil.TestConnection("127.0.0.1,1", "SuperAdmin", null, null, true));
        }
    }
}
