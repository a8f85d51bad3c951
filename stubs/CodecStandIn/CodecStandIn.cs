// Codec stand-in: a plain replacement for a video-conferencing codec, which is a device and is not rebuilt.
// It listens on a host and port (127.0.0.1 by default), speaks the text-line transport of TelnetChannel
// (no negotiation), keeps a codec's state and answers each command from that state with its lines and the
// end marker "** end". Connections that sent "xFeedback register" get an event line whenever the state changes.
// Its HTTP side (StartHttp) is the codec's web interface: a REST path per status value and the web sign-in,
// CSRF token, batch and sign-out calls, checking the user and password it was started with.
// Start by hand: mono CodecStandIn.exe <port> [host] [model] [--http <port> <user> <password>]
// (mono CodecStandIn.exe --amx <port> starts the AMX controller stand-in of AmxStandIn.cs instead).
// With --stdio <port> it serves one session on its standard input and output (the SSH server's session command),
// relaying it to the stand-in listening on 127.0.0.1:<port> so that all sessions share one codec state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Sellano.Stubs
{
    /// <summary>
    /// A call the stand-in codec has
    /// </summary>
    public class StandInCall
    {
        /// <summary>
        /// The constructor registers regex and handler pairs in two parallel lists through Add.
        /// Serve trims each line, records it in Received, runs the handler of the first pattern
        /// that matches (so registration order decides), and writes the handler's lines plus the
        /// end marker in one locked write. State-changing handlers and call transitions raise Event
        /// lines to a copy of the feedback list; writers that throw are dropped, and Serve removes
        /// its own writer when the session ends. Call ids come from _nextCallId under the Calls
        /// lock, a dialled call turns Connected after AnswerDelay on a pool thread only if it is
        /// still Ringing, and EndCall removes a call before its Disconnected event. On the web
        /// side, /status/ paths need Basic credentials, while /web and the batch call need the
        /// session cookie and CSRF token generated once per instance; BatchStatus describes only
        /// the first call and adds presentation channels while Presentation is "Sending".
        /// </summary>
        public int Id;
        public string Number;
        public string Status;

        /// <summary>
        /// Media channel figures by channel name (RxAudio, TxAudio, RxVideo, TxVideo)
        /// </summary>
        public readonly Dictionary<string, StandInChannel> Channels = new Dictionary<string, StandInChannel>
        {
            { "RxAudio", new StandInChannel { Codec = "G722", BitRate = 64000 } },
            { "TxAudio", new StandInChannel { Codec = "G722", BitRate = 64000 } },
            { "RxVideo", new StandInChannel { Codec = "H264", BitRate = 1920000 } },
            { "TxVideo", new StandInChannel { Codec = "H264", BitRate = 1920000 } },
        };
    }

    public class StandInChannel
    {
        public string Codec;
        public int BitRate;
        public int Lost;
        public int Packets = 1000;
    }

    /// <summary>
    /// A directory entry: a folder when Number is null
    /// </summary>
    public class StandInContact
    {
        public string Folder;
        public string Id;
        public string Name;
        public string Number;
    }

    public class CodecStandIn : IDisposable
    {
        public const string EndMarker = "** end";

        private readonly TcpListener _listener;
        private readonly List<TextWriter> _feedbackClients = new List<TextWriter>();
        private readonly List<Regex> _patterns = new List<Regex>();
        private readonly List<Func<Match, TextWriter, IEnumerable<string>>> _handlers = new List<Func<Match, TextWriter, IEnumerable<string>>>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _stopped;
        private int _nextCallId = 1;

        public string Model;
        public string Firmware = "ce9.1.0";
        public string Serial = "SN0001";
        public bool Mute;
        public int Volume = 50;
        public bool Selfview;
        public string Presentation = "Off";
        public int PresentationConnector;
        public bool SignedIn = true;
        public int MainSource = 1;
        public int PresentationSource = 2;
        public bool Standby;
        public int Pan, Tilt, Zoom;
        public string CameraMotion = "Stopped";
        public int ActivePreset;
        public int PeopleCount = 3;
        public readonly Dictionary<int, string> Presets = new Dictionary<int, string> { { 1, "Front" }, { 2, "Whiteboard" } };
        public readonly List<string> FarEnd = new List<string>();
        public readonly List<StandInContact> Directory = new List<StandInContact>
        {
            new StandInContact { Id = "f1", Name = "Sales" },
            new StandInContact { Id = "f2", Name = "Support" },
            new StandInContact { Name = "Reception", Number = "100" },
            new StandInContact { Folder = "f1", Name = "Alice", Number = "1001" },
            new StandInContact { Folder = "f1", Name = "Bob", Number = "1002" },
            new StandInContact { Folder = "f2", Name = "Carol", Number = "2001" },
        };
        public readonly List<StandInCall> Calls = new List<StandInCall>();
        public readonly List<string> Received = new List<string>();

        /// <summary>
        /// Milliseconds before the far end answers a dialled call
        /// </summary>
        public int AnswerDelay = 1500;

        /// <summary>
        /// The codec's SIP address, the alias other codecs find it by
        /// </summary>
        public string SipUri;

        public CodecStandIn(string host, int port, string model = "Sellano Room 55")
        {
            Model = model;
            SipUri = "sellano@" + host;
            _listener = new TcpListener(IPAddress.Parse(host), port);
            Add(@"^xStatus SystemUnit$", (m, w) => new[]
            {
                "*s SystemUnit ProductId: " + Model,
                "*s SystemUnit Software Version: " + Firmware,
                "*s SystemUnit Hardware Serial: " + Serial,
                "*s SystemUnit SipUri: " + SipUri,
            });
            Add(@"^traceroute (\S+)$", (m, w) => Traceroute(m.Groups[1].Value));
            Add(@"^xFeedback register$", (m, w) =>
            {
                lock (_feedbackClients)
                {
                    _feedbackClients.Add(w);
                }
                return new string[0];
            });
            Add(@"^xFeedback force$", (m, w) =>
            {
                ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(200); SendState(w); });
                return new string[0];
            });
            Add(@"^xCommand Ping$", (m, w) => new[] { "*r Ping: OK" });
            Add(@"^xCommand Dial Number: ?(\S*)$", (m, w) => Dial(m.Groups[1].Value));
            Add(@"^xCommand Call (Accept|Reject|Disconnect) CallId: ?(\d*)$", (m, w) => CallCommand(m.Groups[1].Value, m.Groups[2].Value));
            Add(@"^xCommand Call DisconnectAll$", (m, w) =>
            {
                foreach (var call in CallsSnapshot())
                {
                    EndCall(call);
                }
                return new string[0];
            });
            Add(@"^xStatus Call$", (m, w) => CallsSnapshot().Select(CallLine));
            Add(@"^xConfiguration Audio Microphones Mute: (\w+)$", (m, w) =>
            {
                Mute = ParseBool(m.Groups[1].Value);
                Event("*e Audio Microphones Mute: " + Mute);
                return new string[0];
            });
            Add(@"^xCommand Audio Volume Set Level: (\d+)$", (m, w) =>
            {
                Volume = int.Parse(m.Groups[1].Value);
                Event("*e Audio Volume: " + Volume);
                return new string[0];
            });
            Add(@"^xConfiguration Video Selfview: (\w+)$", (m, w) =>
            {
                Selfview = ParseBool(m.Groups[1].Value);
                Event("*e Video Selfview: " + Selfview);
                return new string[0];
            });
            Add(@"^xCommand Presentation Start(?: ConnectorId: (\d+))?$", (m, w) =>
            {
                Presentation = "Sending";
                PresentationConnector = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 1;
                Event("*e Conference Presentation Mode: " + Presentation);
                return new string[0];
            });
            Add(@"^xStatus Audio Volume$", (m, w) => new[] { "*s Audio Volume: " + Volume });
            Add(@"^xStatus Audio Microphones Mute$", (m, w) => new[] { "*s Audio Microphones Mute: " + Mute });
            Add(@"^xConfiguration Video MainVideoSource: (\d+)$", (m, w) =>
            {
                MainSource = int.Parse(m.Groups[1].Value);
                Event("*e Video MainVideoSource: " + MainSource);
                return new string[0];
            });
            Add(@"^xConfiguration Video DefaultPresentationSource: (\d+)$", (m, w) =>
            {
                PresentationSource = int.Parse(m.Groups[1].Value);
                return new string[0];
            });
            Add(@"^xStatus Video Input$", (m, w) => new[]
            {
                "*s Video Input Source 1 Name: Camera Connected: True Signal: OK",
                "*s Video Input Source 2 Name: PC Connected: " + (PresentationSource == 2) + " Signal: OK",
                "*s Video Output Connector 1 Name: Monitor Role: First Connected: True",
                "*s Video MainVideoSource: " + MainSource + " PresentationSource: " + PresentationSource,
            });
            Add(@"^xConfiguration$", (m, w) => new[] { "*c Configuration SystemName: " + Model.Replace(' ', '-') + " SipUri: " + SipUri + " H323Alias: " + SipUri.Split('@')[0] });
            Add(@"^xStatus Network Ethernet Speed$", (m, w) => new[] { "*s Network 1 Ethernet Speed: 1000full" });
            Add(@"^xStatus RoomAnalytics PeopleCount Current$", (m, w) => new[] { "*s RoomAnalytics PeopleCount Current: " + PeopleCount });
            Add(@"^xStatus Conference Presentation LocalInstance$", (m, w) => new[] { "*s Conference Presentation LocalInstance Active: " + (Presentation == "Sending") });
            Add(@"^xStatus Peripherals ConnectedDevice$", (m, w) => new[]
            {
                "*s Peripherals ConnectedDevice 1 Name: Navigator",
                "*s Peripherals ConnectedDevice 1 Status: Connected",
                "*s Peripherals ConnectedDevice 1 Type: TouchPanel",
            });
            Add(@"^xStatus Audio Microphones$", (m, w) => new[]
            {
                "*s Audio Microphone 1 ConnectionStatus: Connected",
                "*s Audio Microphone 2 ConnectionStatus: NotConnected",
            });
            Add(@"^xStatus Call (\d+) Active$", (m, w) => new[] { "*s Call Active: " + CallsSnapshot().Any(c => c.Id.ToString() == m.Groups[1].Value) });
            Add(@"^xStatus MediaChannels(?: Call:\s*(\d*))?$", (m, w) => CallsSnapshot()
                .Where(c => m.Groups[1].Value.Length == 0 || c.Id.ToString() == m.Groups[1].Value)
                .SelectMany(c => c.Channels.Select(ch => string.Format("*s Call {0} {1} Codec: {2} Rate: {3} Lost: {4} Packets: {5}",
                    c.Id, ch.Key, ch.Value.Codec, ch.Value.BitRate, ch.Value.Lost, ch.Value.Packets))));
            Add(@"^xCommand Camera Ramp CameraId: (\d+) (Pan|Tilt|Zoom): (\w+)$", (m, w) =>
            {
                string value = m.Groups[3].Value;
                CameraMotion = value == "Stop" ? "Stopped" : m.Groups[2].Value + " " + value;
                int step = value == "Left" || value == "Down" || value == "Out" ? -1 : value == "Stop" ? 0 : 1;
                if (m.Groups[2].Value == "Pan") Pan += step;
                else if (m.Groups[2].Value == "Tilt") Tilt += step;
                else Zoom += step;
                return new string[0];
            });
            Add(@"^xCommand FarEndControl (.+) CallId: (\d+)(.*)$", (m, w) =>
            {
                if (CallsSnapshot().All(c => c.Id.ToString() != m.Groups[2].Value))
                {
                    return new[] { "*r FarEndControl Error: No call " + m.Groups[2].Value };
                }
                lock (FarEnd)
                {
                    FarEnd.Add(m.Groups[2].Value + " " + m.Groups[1].Value + m.Groups[3].Value);
                }
                return new string[0];
            });
            Add(@"^xCommand Preset List$", (m, w) => Presets.Select(p => string.Format("*r Preset {0} Name: {1}", p.Key, p.Value)));
            Add(@"^xCommand Preset Activate PresetId: (\d+)$", (m, w) =>
            {
                int id = int.Parse(m.Groups[1].Value);
                if (!Presets.ContainsKey(id))
                {
                    return new[] { "*r Preset Error: No preset " + id };
                }
                ActivePreset = id;
                return new string[0];
            });
            Add(@"^xCommand Standby (Activate|Deactivate)$", (m, w) =>
            {
                Standby = m.Groups[1].Value == "Activate";
                return new string[0];
            });
            Add(@"^xCommand Phonebook Search(?: FolderId: (\S+))?(?: SearchString: (.*) Offset: (\d+))?$", (m, w) =>
                Directory.Where(c => m.Groups[2].Success
                        ? c.Number != null && c.Name.IndexOf(m.Groups[2].Value, StringComparison.OrdinalIgnoreCase) >= 0
                        : c.Folder == (m.Groups[1].Success ? m.Groups[1].Value : null))
                    .Select(c => c.Number == null
                        ? string.Format("*r Folder FolderId: {0} Name: {1}", c.Id, c.Name)
                        : string.Format("*r Contact Name: {0} Number: {1}", c.Name, c.Number)));
            Add(@"^xCommand Presentation Stop$", (m, w) =>
            {
                Presentation = "Off";
                Event("*e Conference Presentation Mode: " + Presentation);
                return new string[0];
            });
        }

        /// <summary>
        /// Adds a command: a regex over the whole line and the lines it answers before the end marker
        /// </summary>
        public void Add(string pattern, Func<Match, TextWriter, IEnumerable<string>> handler)
        {
            _patterns.Add(new Regex(pattern));
            _handlers.Add(handler);
        }

        public void Start()
        {
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "CodecStandIn" }.Start();
        }

        private void Accept()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                new Thread(() =>
                {
                    var stream = client.GetStream();
                    Serve(new StreamReader(stream), new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" });
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Serves one session: a welcome line, then a reply to each command line until the input ends
        /// </summary>
        public void Serve(TextReader reader, TextWriter writer)
        {
            try
            {
                Write(writer, "Welcome to " + Model);
                string line;
                while (!_stopped && (line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    lock (Received)
                    {
                        Received.Add(line);
                    }
                    var reply = new List<string>();
                    int i = _patterns.FindIndex(p => p.IsMatch(line));
                    if (i < 0)
                    {
                        reply.Add("*r Error: Unknown command '" + line + "'");
                    }
                    else
                    {
                        reply.AddRange(_handlers[i](_patterns[i].Match(line), writer));
                    }
                    reply.Add(EndMarker);
                    Write(writer, reply.ToArray());
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (_feedbackClients)
                {
                    _feedbackClients.Remove(writer);
                }
            }
        }

        private static void Write(TextWriter writer, params string[] lines)
        {
            lock (writer)
            {
                foreach (var l in lines)
                {
                    writer.WriteLine(l);
                }
            }
        }

        /// <summary>
        /// Writes an event line to every connection that registered for feedback
        /// </summary>
        public void Event(string line)
        {
            TextWriter[] clients;
            lock (_feedbackClients)
            {
                clients = _feedbackClients.ToArray();
            }
            foreach (var client in clients)
            {
                try
                {
                    Write(client, line);
                }
                catch (Exception)
                {
                    lock (_feedbackClients)
                    {
                        _feedbackClients.Remove(client);
                    }
                }
            }
        }

        /// <summary>
        /// Hop lines to an address: one hop to a loopback address, else two routers on the way
        /// </summary>
        private static IEnumerable<string> Traceroute(string target)
        {
            var hops = target.StartsWith("127.") ? new[] { target } : new[] { "192.0.2.1", "198.51.100.1", target };
            yield return string.Format("traceroute to {0} ({0}), 30 hops max, 60 byte packets", target);
            for (int i = 0; i < hops.Length; i++)
            {
                yield return string.Format(" {0}  {1}  {2:0.000} ms", i + 1, hops[i], 0.05 + i * 1.5);
            }
        }

        /// <summary>
        /// A user signs in to or out of the codec
        /// </summary>
        public void SignIn(bool signedIn)
        {
            SignedIn = signedIn;
            Event("*e SystemUnit SignedIn: " + SignedIn);
        }

        private void SendState(TextWriter writer)
        {
            var lines = CallsSnapshot().Select(c => "*e " + CallLine(c).Substring(3)).ToList();
            lines.Add("*e Audio Microphones Mute: " + Mute);
            lines.Add("*e Audio Volume: " + Volume);
            lines.Add("*e Video Selfview: " + Selfview);
            lines.Add("*e Conference Presentation Mode: " + Presentation);
            lines.Add("*e SystemUnit SignedIn: " + SignedIn);
            try
            {
                Write(writer, lines.ToArray());
            }
            catch (Exception)
            {
            }
        }

        private static bool ParseBool(string value)
        {
            return value.Equals("True", StringComparison.OrdinalIgnoreCase) || value.Equals("On", StringComparison.OrdinalIgnoreCase);
        }

        #region calls

        public List<StandInCall> CallsSnapshot()
        {
            lock (Calls)
            {
                return Calls.ToList();
            }
        }

        private static string CallLine(StandInCall call)
        {
            return string.Format("*s Call {0} Status: {1} Number: {2}", call.Id, call.Status, call.Number);
        }

        private void SetStatus(StandInCall call, string status)
        {
            call.Status = status;
            Event("*e " + CallLine(call).Substring(3));
        }

        private IEnumerable<string> Dial(string number)
        {
            if (number.Length == 0)
            {
                return new[] { "*r Dial Error: Number missing" };
            }
            var call = new StandInCall { Number = number };
            lock (Calls)
            {
                call.Id = _nextCallId++;
                Calls.Add(call);
            }
            SetStatus(call, "Ringing");
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(AnswerDelay);
                if (call.Status == "Ringing")
                {
                    SetStatus(call, "Connected");
                }
            });
            return new[] { "*r Dial CallId: " + call.Id };
        }

        /// <summary>
        /// A far end calls this codec
        /// </summary>
        public StandInCall IncomingCall(string number)
        {
            var call = new StandInCall { Number = number };
            lock (Calls)
            {
                call.Id = _nextCallId++;
                Calls.Add(call);
            }
            SetStatus(call, "Incoming");
            return call;
        }

        private IEnumerable<string> CallCommand(string action, string id)
        {
            var call = CallsSnapshot().FirstOrDefault(c => c.Id.ToString() == id);
            if (call == null)
            {
                return new[] { "*r Call Error: No call " + id };
            }
            if (action == "Accept")
            {
                SetStatus(call, "Connected");
            }
            else
            {
                EndCall(call);
            }
            return new string[0];
        }

        private void EndCall(StandInCall call)
        {
            lock (Calls)
            {
                Calls.Remove(call);
            }
            SetStatus(call, "Disconnected");
        }

        #endregion

        #region web interface

        private HttpListener _http;
        /// <summary>
        /// The user and password that the web interface accepts
        /// </summary>
        public string WebUser, WebPassword;
        private readonly string _session = Guid.NewGuid().ToString("N");
        private readonly string _csrfToken = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Starts the codec's web interface on 127.0.0.1 at the port
        /// </summary>
        public void StartHttp(int port, string user, string password)
        {
            WebUser = user;
            WebPassword = password;
            _http = new HttpListener();
            _http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _http.Start();
            new Thread(() =>
            {
                while (!_stopped)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _http.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true, Name = "CodecStandInHttp" }.Start();
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            lock (Received)
            {
                Received.Add(request.HttpMethod + " " + path);
            }
            int status = 200;
            string body = "";
            var cookie = request.Cookies["SessionId"];
            bool signedIn = cookie != null && cookie.Value == _session;
            string authorization = request.Headers["Authorization"] ?? "";
            bool authorized = authorization == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(WebUser + ":" + WebPassword));
            if (path.StartsWith("/status/"))
            {
                string value = authorized ? StatusValue(path.Substring(8)) : null;
                status = !authorized ? 401 : value == null ? 404 : 200;
                body = value ?? "";
            }
            else if (path == "/web/signin/open" && request.HttpMethod == "POST")
            {
                status = authorized ? 200 : 401;
                if (authorized)
                {
                    context.Response.AppendCookie(new Cookie("SessionId", _session, "/"));
                    body = "{\"result\":\"ok\"}";
                }
            }
            else if (path == "/web")
            {
                status = signedIn ? 200 : 401;
                body = signedIn ? "<html><script>var config = {\"csrfToken\":\"" + _csrfToken + "\"};</script></html>" : "";
            }
            else if (path == "/web/api/batch" && request.HttpMethod == "POST")
            {
                status = signedIn && request.Headers["X-CSRFToken"] == _csrfToken ? 200 : 403;
                body = status == 200 ? BatchStatus() : "";
            }
            else if (path == "/web/signin/signout")
            {
                status = 303;
                context.Response.RedirectLocation = "/web/signin";
            }
            else
            {
                status = 404;
            }
            context.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string StatusValue(string path)
        {
            switch (path)
            {
                case "SystemUnit/ProductId": return Model;
                case "Audio/Volume": return Volume.ToString();
                default: return null;
            }
        }

        /// <summary>
        /// The batch status of the first call: its media channels and their figures
        /// </summary>
        private string BatchStatus()
        {
            var call = CallsSnapshot().FirstOrDefault();
            if (call == null)
            {
                return "{\"MediaChannels\":[],\"CallDiagnostics\":[]}";
            }
            Func<string, string, string> video = (id, role) => string.Format(
                "{{\"id\":\"{0}\",\"ChannelRole\":{{\"Value\":\"{1}\"}},\"Video\":{{\"FrameRate\":{{\"Value\":\"30\"}},\"Protocol\":{{\"Value\":\"H264\"}},\"ResolutionX\":{{\"Value\":\"1920\"}},\"ResolutionY\":{{\"Value\":\"1080\"}}}}}}", id, role);
            Func<string, string, string> audio = (id, codec) => string.Format("{{\"id\":\"{0}\",\"Audio\":{{\"Protocol\":{{\"Value\":\"{1}\"}}}}}}", id, codec);
            Func<string, StandInChannel, string> diag = (id, ch) => string.Format(
                "{{\"id\":\"{0}\",\"Netstat\":[{{\"id\":\"1\",\"Jitter\":{{\"Value\":2}},\"ChannelRate\":{{\"Value\":{1}}},\"Packets\":{{\"Value\":{2}}},\"Loss\":{{\"Value\":{3}}}}}]}}",
                id, ch.BitRate, ch.Packets, ch.Lost);
            var idle = new StandInChannel { Codec = "H264", Packets = 0 };
            var c = call.Channels;
            // a call has presentation channels only while a presentation is shared
            bool sharing = Presentation == "Sending";
            return "{\"MediaChannels\":[{\"id\":\"" + call.Id + "\","
                + "\"IncomingAudioChannel\":[" + audio("1", c["RxAudio"].Codec) + "],"
                + "\"IncomingVideoChannel\":[" + video("2", "Main") + (sharing ? "," + video("3", "Presentation") : "") + "],"
                + "\"OutgoingAudioChannel\":[" + audio("4", c["TxAudio"].Codec) + "],"
                + "\"OutgoingVideoChannel\":[" + video("5", "Main") + (sharing ? "," + video("6", "Presentation") : "") + "]}],"
                + "\"CallDiagnostics\":[{\"id\":\"" + call.Id + "\",\"Channels\":{"
                + "\"IncomingAudioChannel\":[" + diag("1", c["RxAudio"]) + "],"
                + "\"IncomingVideoChannel\":[" + diag("2", c["RxVideo"]) + (sharing ? "," + diag("3", idle) : "") + "],"
                + "\"OutgoingAudioChannel\":[" + diag("4", c["TxAudio"]) + "],"
                + "\"OutgoingVideoChannel\":[" + diag("5", c["TxVideo"]) + (sharing ? "," + diag("6", idle) : "") + "]}}]}";
        }

        #endregion

        public void Dispose()
        {
            _stopped = true;
            if (_http != null)
            {
                _http.Close();
            }
            _listener.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Serves a session on standard input and output by relaying its lines to the stand-in listening on
        /// 127.0.0.1 at the port, so that every session (SSH ones included) shares that stand-in's codec state
        /// </summary>
        private static void Relay(int port)
        {
            var client = new TcpClient("127.0.0.1", port);
            var stream = client.GetStream();
            // raw standard streams: System.Console's terminal driver would query and change the session's terminal
            var output = new StreamWriter(Console.OpenStandardOutput());
            var input = new StreamReader(Console.OpenStandardInput());
            new Thread(() =>
            {
                var reader = new StreamReader(stream);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    output.WriteLine(line);
                    output.Flush();
                }
                Environment.Exit(0);
            }) { IsBackground = true }.Start();
            var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
            string command;
            while ((command = input.ReadLine()) != null)
            {
                writer.WriteLine(command);
            }
            client.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length > 1 && args[0] == "--amx")
            {
                new AmxStandIn("127.0.0.1", int.Parse(args[1])).Start();
                Console.WriteLine("AMX stand-in listening on 127.0.0.1:{0}", args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
            if (args.Length > 1 && args[0] == "--stdio")
            {
                Relay(int.Parse(args[1]));
                return;
            }
            int http = Array.IndexOf(args, "--http");
            int positional = http < 0 ? args.Length : http;
            int port = positional > 0 ? int.Parse(args[0]) : 50023;
            string host = positional > 1 ? args[1] : "127.0.0.1";
            var standIn = positional > 2 ? new CodecStandIn(host, port, args[2]) : new CodecStandIn(host, port);
            standIn.Start();
            if (http > 0)
            {
                standIn.StartHttp(int.Parse(args[http + 1]), args[http + 2], args[http + 3]);
            }
            Console.WriteLine("Codec stand-in '{0}' listening on {1}:{2}", standIn.Model, host, port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
