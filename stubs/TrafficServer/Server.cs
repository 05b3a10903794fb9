// Stand-in for the network behind the phone: one small HTTP/1.1 server that the app reaches as its HTTP
// proxy. It does the work of the mobile gateway (Register, Auth), of the incident servers handed out at
// Auth (incidents, reports, reviews, users, contributors, position probes), of the log receiver that
// DebugCode/DummyWebSender posts to and of the place search service (places.json). Shapes follow the app's
// request and parser code (shared/protocol.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace TrafficServer
{
    /// <summary>
    /// Answers each request itself and never contacts the host named in a proxy-form target, unlike
    /// a real HTTP proxy, which forwards the request to that host. It picks the service from the
    /// method, the SOAPAction header, the path and the query, and uses the host only in the log
    /// line.
    /// </summary>
    public class Server : IDisposable
    {
        // Configuration: the vendor id and the shared vendor token, as in the app's ServerInfo.
        public const string VendorId = "VENDOR_ID_PLACEHOLDER";
        public const string VendorToken = "VENDOR_TOKEN_PLACEHOLDER";

        // Server paths handed out at Auth. The app appends "?Action=...", so they hold no '?'.
        public const string IncidentServerEU = "http://eu.incidents.local/mobile";
        public const string IncidentServerNA = "http://na.incidents.local/mobile";
        public const string MapServerEU = "http://eu.tiles.local/tts";
        public const string MapServerNA = "http://na.tiles.local/tts";

        /// <summary>How long a reported incident stays active (the app keeps its own copy for 8 days).</summary>
        public static readonly TimeSpan IncidentLifetime = TimeSpan.FromDays(8);

        private const string XmlType = "text/xml; charset=utf-8";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        private readonly object sync = new object();
        private readonly object logSync = new object();
        private readonly string dataFile;
        private readonly Store store;
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private TcpListener listener;
        private Thread acceptThread;
        private int port;

        private class Session
        {
            public string DeviceId;
            public DateTime ExpiresUtc;
        }

        /// <summary>Lifetime of the session tokens issued at Auth, in minutes.</summary>
        public double TokenMinutes { get; set; }

        /// <summary>Where the one-line-per-request log goes (Console.Out by default; TextWriter.Null for silence).</summary>
        public TextWriter Log { get; set; }

        public int Port { get { return port; } }
        public string ProxyUrl { get { return "http://127.0.0.1:" + port; } }
        public string DataFile { get { return dataFile; } }
        /// <summary>Folder beside the data file where the log receiver stores posted files.</summary>
        public string ReceivedLogsFolder { get; private set; }

        public Server(int port, string dataFile) : this(port, dataFile, Path.Combine(AppContext.BaseDirectory, "seed.json"))
        {
        }

        public Server(int port, string dataFile, string seedFile)
        {
            this.port = port;
            this.dataFile = Path.GetFullPath(dataFile ?? "traffic-data.json");
            ReceivedLogsFolder = Path.Combine(Path.GetDirectoryName(this.dataFile), "received-logs");
            TokenMinutes = 30;
            Log = Console.Out;
            store = Store.Load(this.dataFile, seedFile);
        }

        // ---- read access for tests (copies, taken under the lock) ----

        public List<DeviceRecord> Devices { get { lock (sync) return new List<DeviceRecord>(store.Devices); } }
        public List<UserRecord> Users { get { lock (sync) return new List<UserRecord>(store.Users); } }
        public List<IncidentRecord> Incidents { get { lock (sync) return new List<IncidentRecord>(store.Incidents); } }
        public List<PhsPoint> PhsPoints { get { lock (sync) return new List<PhsPoint>(store.PhsPoints); } }

        // ---- listener ----

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            acceptThread = new Thread(AcceptLoop);
            acceptThread.IsBackground = true;
            acceptThread.Name = "TrafficServer accept";
            acceptThread.Start();
        }

        public void Stop()
        {
            TcpListener l = listener;
            listener = null;
            if (l == null) return;
            l.Stop();
            if (acceptThread != null) acceptThread.Join(2000);
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            TcpListener l = listener;
            while (l != null && listener == l)
            {
                TcpClient client;
                try
                {
                    client = l.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 15000;
                    client.SendTimeout = 15000;
                    NetworkStream ns = client.GetStream();
                    Request req = ReadRequest(ns);
                    if (req == null) return;
                    Reply reply;
                    try
                    {
                        reply = Dispatch(req);
                    }
                    catch (Exception e)
                    {
                        reply = Fail(500, "ServerError");
                        reply.Note = "ServerError " + e.GetType().Name + ": " + e.Message;
                    }
                    // Each connection carries exactly one request and is closed after the reply,
                    // with Connection: close. HTTP/1.1 otherwise keeps a connection open for
                    // further requests by default.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + reply.Status + " " + Reason(reply.Status) + "\r\n"
                        + "Content-Type: " + reply.ContentType + "\r\n"
                        + "Content-Length: " + reply.Body.Length + "\r\n"
                        + "Connection: close\r\n\r\n");
                    ns.Write(head, 0, head.Length);
                    if (req.Method != "HEAD") ns.Write(reply.Body, 0, reply.Body.Length);
                    ns.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                    WriteLog(req, reply);
                }
                catch (Exception)
                {
                    // connection dropped
                }
            }
        }

        // ---- HTTP ----

        private class Request
        {
            public string Method;
            public string Host;
            public string Path;
            public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body = new byte[0];
        }

        private class Reply
        {
            public int Status;
            public string ContentType;
            public byte[] Body;
            public string Note;
        }

        /// <summary>Buffered byte input over the socket, for header lines and bodies.</summary>
        private class Input
        {
            private readonly Stream s;
            private readonly byte[] buf = new byte[8192];
            private int pos, len;

            public Input(Stream s) { this.s = s; }

            public int ReadByte()
            {
                if (pos == len)
                {
                    len = s.Read(buf, 0, buf.Length);
                    pos = 0;
                    if (len <= 0) { len = 0; return -1; }
                }
                return buf[pos++];
            }

            public string ReadLine()
            {
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    int b = ReadByte();
                    if (b < 0) return sb.Length > 0 ? sb.ToString() : null;
                    if (b == '\n') return sb.ToString();
                    if (b != '\r') sb.Append((char)b);
                    if (sb.Length > 65536) throw new IOException("line too long");
                }
            }

            public void ReadInto(MemoryStream ms, long count)
            {
                for (long i = 0; i < count; i++)
                {
                    int b = ReadByte();
                    if (b < 0) throw new IOException("body cut short");
                    ms.WriteByte((byte)b);
                }
            }
        }

        private static Request ReadRequest(Stream ns)
        {
            Input input = new Input(ns);
            string line = input.ReadLine();
            while (line != null && line.Length == 0) line = input.ReadLine();
            if (line == null) return null;
            string[] parts = line.Split(' ');
            if (parts.Length < 2) return null;

            Request req = new Request();
            req.Method = parts[0].ToUpperInvariant();
            while ((line = input.ReadLine()) != null && line.Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !req.Headers.ContainsKey(line.Substring(0, colon).Trim()))
                    req.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }

            // Proxy form "http://host/path?query" or origin form "/path?query".
            string target = parts[1];
            string pathAndQuery = target;
            req.Host = Header(req, "Host") ?? "";
            int scheme = target.IndexOf("://", StringComparison.Ordinal);
            if (scheme > 0 && !target.StartsWith("/"))
            {
                int start = scheme + 3;
                int end = target.IndexOfAny(new char[] { '/', '?' }, start);
                req.Host = end < 0 ? target.Substring(start) : target.Substring(start, end - start);
                pathAndQuery = end < 0 ? "/" : target.Substring(end);
                if (pathAndQuery.StartsWith("?")) pathAndQuery = "/" + pathAndQuery;
            }
            int hash = pathAndQuery.IndexOf('#');
            if (hash >= 0) pathAndQuery = pathAndQuery.Substring(0, hash);
            int q = pathAndQuery.IndexOf('?');
            req.Path = q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q);
            if (q >= 0)
            {
                foreach (string pair in pathAndQuery.Substring(q + 1).Split('&'))
                {
                    if (pair.Length == 0) continue;
                    int eq = pair.IndexOf('=');
                    string name = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                    string value = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
                    if (!req.Query.ContainsKey(name)) req.Query[name] = value;
                }
            }

            string te = Header(req, "Transfer-Encoding");
            string cl = Header(req, "Content-Length");
            bool chunked = te != null && te.ToLowerInvariant().Contains("chunked");
            long length = 0;
            if (!chunked && cl != null) long.TryParse(cl, NumberStyles.None, Inv, out length);
            string expect = Header(req, "Expect");
            if (expect != null && expect.ToLowerInvariant() == "100-continue" && (chunked || length > 0))
            {
                byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                ns.Write(cont, 0, cont.Length);
            }
            MemoryStream body = new MemoryStream();
            if (chunked)
            {
                while (true)
                {
                    string size = input.ReadLine();
                    if (size == null) break;
                    int semi = size.IndexOf(';');
                    if (semi >= 0) size = size.Substring(0, semi);
                    long n = long.Parse(size.Trim(), NumberStyles.HexNumber, Inv);
                    if (n == 0)
                    {
                        while ((line = input.ReadLine()) != null && line.Length > 0) { }
                        break;
                    }
                    input.ReadInto(body, n);
                    input.ReadLine();
                }
            }
            else if (length > 0)
            {
                input.ReadInto(body, length);
            }
            req.Body = body.ToArray();
            return req;
        }

        private static string Header(Request req, string name)
        {
            string v;
            return req.Headers.TryGetValue(name, out v) ? v : null;
        }

        /// <summary>Percent-decodes; a '+' stays a '+' (the app puts values into the URL raw).</summary>
        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s);
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 500: return "Internal Server Error";
                default: return "Status";
            }
        }

        private void WriteLog(Request req, Reply reply)
        {
            TextWriter w = Log;
            if (w == null) return;
            string action;
            req.Query.TryGetValue("Action", out action);
            lock (logSync)
            {
                w.WriteLine(DateTime.Now.ToString("HH:mm:ss", Inv) + " " + req.Method + " " + req.Host + req.Path
                    + (action != null ? " " + action : "") + " -> " + reply.Status + (reply.Note != null ? " " + reply.Note : ""));
                w.Flush();
            }
        }

        // ---- dispatch ----

        /// <summary>One place that routes each request to its service.</summary>
        private Reply Dispatch(Request req)
        {
            // Log receiver (DebugCode/DummyWebSender): POST .../FileReceiver/ReceiverServlet?filename=NAME
            if (req.Method == "POST" && req.Path.EndsWith("FileReceiver/ReceiverServlet", StringComparison.Ordinal) && req.Query.ContainsKey("filename"))
                return ReceiveLog(req);

            // Place search service (SearchServiceReference): a SOAP 1.1 POST with the Search action.
            if (req.Method == "POST" && (Header(req, "SOAPAction") ?? "").Trim('"') == SearchAction)
                return Search(req);

            // Gateway and incident servers: any path with an Action in the query.
            string action;
            if (req.Query.TryGetValue("Action", out action))
                return HandleAction(action, req.Query);

            // A CONNECT request, which a real HTTP proxy answers by opening a tunnel, ends here
            // with a 404. Its authority-form target has no scheme and no Action query, so no
            // service above matches it.
            Reply r = new Reply { Status = 404, ContentType = "text/plain; charset=utf-8", Body = Utf8.GetBytes("Not found\n") };
            r.Note = "no service here";
            return r;
        }

        private Reply ReceiveLog(Request req)
        {
            string name = SafeFileName(req.Query["filename"]);
            Directory.CreateDirectory(ReceivedLogsFolder);
            File.WriteAllBytes(Path.Combine(ReceivedLogsFolder, name), req.Body);
            Reply r = new Reply { Status = 200, ContentType = "text/plain; charset=utf-8", Body = Utf8.GetBytes("OK") };
            r.Note = "log stored as " + name + " (" + req.Body.Length + " bytes)";
            return r;
        }

        private static string SafeFileName(string name)
        {
            name = name ?? "";
            int slash = Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\'));
            if (slash >= 0) name = name.Substring(slash + 1);
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                bool ok = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '_';
                sb.Append(ok ? c : '_');
            }
            string s = sb.ToString().TrimStart('.');
            if (s.Length > 120) s = s.Substring(0, 120);
            return s.Length == 0 ? "log" : s;
        }

        private const string SearchAction = "http://dev.virtualearth.net/webservices/v1/search/contracts/ISearchService/Search";

        /// <summary>A place of places.json: its name, position and best-view box.</summary>
        public class Place
        {
            public string Name { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double North { get; set; }
            public double East { get; set; }
            public double South { get; set; }
            public double West { get; set; }
        }

        /// <summary>The first place whose name holds the query (any case) as the search region; a result set without a region when none does.</summary>
        private Reply Search(Request req)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Utf8.GetString(req.Body));
            // Only the Query element of the request is read, and any credentials or other request
            // fields are ignored. The result comes from a case-insensitive name substring match
            // against places.json, not from geocoding the text as the public search service does.
            XmlNode query = doc.GetElementsByTagName("Query", "http://dev.virtualearth.net/webservices/v1/search")[0];
            string text = query == null ? "" : query.InnerText.Trim();
            List<Place> places = System.Text.Json.JsonSerializer.Deserialize<List<Place>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")),
                new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web));
            Place p = text.Length == 0 ? null : places.FirstOrDefault(x => x.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            string region = p == null ? "" : "<a:SearchRegion><a:GeocodeLocation><b:BestView>"
                + "<b:Northeast><b:Latitude>" + p.North.ToString(Inv) + "</b:Latitude><b:Longitude>" + p.East.ToString(Inv) + "</b:Longitude></b:Northeast>"
                + "<b:Southwest><b:Latitude>" + p.South.ToString(Inv) + "</b:Latitude><b:Longitude>" + p.West.ToString(Inv) + "</b:Longitude></b:Southwest>"
                + "</b:BestView><b:DisplayName>" + Esc(p.Name) + "</b:DisplayName><b:Locations><b:GeocodeLocation><b:Latitude>" + p.Latitude.ToString(Inv)
                + "</b:Latitude><b:Longitude>" + p.Longitude.ToString(Inv) + "</b:Longitude></b:GeocodeLocation></b:Locations></a:GeocodeLocation><a:Source>Query</a:Source></a:SearchRegion>";
            string xml = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><SearchResponse xmlns=\"http://dev.virtualearth.net/webservices/v1/search/contracts\">"
                + "<SearchResult xmlns:a=\"http://dev.virtualearth.net/webservices/v1/search\" xmlns:b=\"http://dev.virtualearth.net/webservices/v1/common\">"
                + "<a:ResultSets><a:SearchResultSet>" + region + "</a:SearchResultSet></a:ResultSets></SearchResult></SearchResponse></s:Body></s:Envelope>";
            return Ok(xml, "search \"" + text + "\": " + (p == null ? "nothing found" : p.Name));
        }

        private Reply HandleAction(string action, Dictionary<string, string> q)
        {
            lock (sync)
            {
                if (action == "Mobile.Device.Register") return Register(q);
                if (action == "Mobile.Device.Auth") return Auth(q);

                string deviceId;
                Reply denied = CheckSession(q, out deviceId);
                if (denied != null) return denied;

                switch (action)
                {
                    case "Mobile.Incidents.Box": return IncidentsBox(q);
                    case "Mobile.Incidents.Radius": return IncidentsRadius(q);
                    case "Mobile.Incident.Report": return Report(q, deviceId);
                    case "Mobile.Incident.Review": return Review(q, deviceId);
                    case "Mobile.Incident.Cancel": return Cancel(q, deviceId);
                    case "Mobile.User.Summary": return UserSummary(deviceId);
                    case "Mobile.User.Update": return UserUpdate(q, deviceId);
                    case "Mobile.Contributors.Top": return ContributorsTop();
                    case "Mobile.Send.PHS": return SendPhs(q, deviceId);
                }
                return Fail(400, "Unknown Action " + action);
            }
        }

        private Reply CheckSession(Dictionary<string, string> q, out string deviceId)
        {
            deviceId = null;
            string token = Param(q, "Token");
            Session s;
            if (string.IsNullOrEmpty(token) || !sessions.TryGetValue(token, out s))
                return Fail(401, "BadToken");
            if (s.ExpiresUtc <= DateTime.UtcNow)
                return Fail(401, "TokenExpired");
            deviceId = s.DeviceId;
            return null;
        }

        // ---- gateway ----

        private Reply Register(Dictionary<string, string> q)
        {
            string hardwareId = Param(q, "hardwareId");
            string vendor = Param(q, "vendorId");
            string model = Param(q, "deviceModel") ?? "";
            string system = Param(q, "systemVersion") ?? "";
            string app = Param(q, "appVersion") ?? "";
            string token = Param(q, "token");
            if (string.IsNullOrEmpty(hardwareId) || string.IsNullOrEmpty(token)) return Fail(400, "MissingParameter");
            if (vendor != VendorId) return Fail(403, "UnknownVendor");
            string expected = Sha1Hex((VendorId + "|" + hardwareId + "|" + app + "|" + model + "|" + system + "|" + VendorToken).ToLowerInvariant());
            if (!string.Equals(token, expected, StringComparison.OrdinalIgnoreCase)) return Fail(403, "InvalidToken");

            string hw = hardwareId.ToLowerInvariant();
            DeviceRecord d = store.Devices.Find(x => x.HardwareId == hw);
            bool isNew = d == null;
            if (isNew)
            {
                d = new DeviceRecord { DeviceId = (store.NextDeviceId++).ToString(Inv), HardwareId = hw, RegisteredUtc = DateTime.UtcNow };
                store.Devices.Add(d);
            }
            d.DeviceModel = model;
            d.SystemVersion = system;
            d.AppVersion = app;
            UserFor(d.DeviceId);
            Save();
            return Ok("<Dorvadex docType=\"Mobile.Device.Register\"><DeviceId>" + Esc(d.DeviceId) + "</DeviceId></Dorvadex>",
                (isNew ? "new device " : "known device ") + d.DeviceId);
        }

        private Reply Auth(Dictionary<string, string> q)
        {
            string vendor = Param(q, "vendorId");
            string deviceId = Param(q, "deviceId");
            string token = Param(q, "token");
            if (string.IsNullOrEmpty(deviceId) || string.IsNullOrEmpty(token)) return Fail(400, "MissingParameter");
            if (vendor != VendorId) return Fail(403, "UnknownVendor");
            DeviceRecord d = store.Devices.Find(x => x.DeviceId == deviceId);
            if (d == null) return Fail(403, "UnknownDevice");
            string expected = Sha1Hex((VendorId + "|" + deviceId + "|" + d.HardwareId).ToLowerInvariant());
            if (!string.Equals(token, expected, StringComparison.OrdinalIgnoreCase)) return Fail(403, "InvalidToken");

            Session s = new Session { DeviceId = deviceId, ExpiresUtc = DateTime.UtcNow.AddMinutes(TokenMinutes) };
            string sessionToken = Guid.NewGuid().ToString("N");
            sessions[sessionToken] = s;
            StringBuilder sb = new StringBuilder();
            sb.Append("<Dorvadex docType=\"Mobile.Device.Auth\">");
            sb.Append("<AuthToken expiry=\"").Append(Time(s.ExpiresUtc)).Append("\">").Append(Esc(sessionToken)).Append("</AuthToken>");
            sb.Append("<ServerPaths>");
            sb.Append("<ServerPath type=\"Mobile\" region=\"EU\">").Append(Esc(IncidentServerEU)).Append("</ServerPath>");
            sb.Append("<ServerPath type=\"Mobile\" region=\"NA\">").Append(Esc(IncidentServerNA)).Append("</ServerPath>");
            sb.Append("<ServerPath type=\"TTS\" region=\"EU\">").Append(Esc(MapServerEU)).Append("</ServerPath>");
            sb.Append("<ServerPath type=\"TTS\" region=\"NA\">").Append(Esc(MapServerNA)).Append("</ServerPath>");
            sb.Append("</ServerPaths></Dorvadex>");
            return Ok(sb.ToString(), "device " + deviceId + ", token until " + Time(s.ExpiresUtc));
        }

        // ---- incidents ----

        private Reply IncidentsBox(Dictionary<string, string> q)
        {
            // The app widens the visible map, so corners may lie past the poles or the date line: no range check here.
            double[] c1 = Pair(Param(q, "Corner1"), false);
            double[] c2 = Pair(Param(q, "Corner2"), false);
            if (c1 == null || c2 == null) return Fail(400, "InvalidParameter Corner1/Corner2");
            double north = Math.Max(c1[0], c2[0]);
            double south = Math.Min(c1[0], c2[0]);
            double west = c1[1];
            double width = c2[1] - west;
            if (width < 0) width += 360;
            int type = TypeFilter(q);
            DateTime now = DateTime.UtcNow;
            List<IncidentRecord> found = store.Incidents.Where(i => i.IsActive(now) && (type == 0 || i.Type == type)
                && i.Latitude >= south && i.Latitude <= north
                && (width >= 360 || ((i.Longitude - west) % 360 + 360) % 360 <= width)).ToList();
            return Ok(IncidentsXml("Mobile.Incidents.Box", found), found.Count + " incidents");
        }

        private Reply IncidentsRadius(Dictionary<string, string> q)
        {
            double[] center = Pair(Param(q, "Center"));
            double radius;
            if (center == null || !Number(Param(q, "Radius"), out radius)) return Fail(400, "InvalidParameter Radius/Center");
            int type = TypeFilter(q);
            DateTime now = DateTime.UtcNow;
            List<IncidentRecord> found = store.Incidents.Where(i => i.IsActive(now) && (type == 0 || i.Type == type)
                && Miles(center[0], center[1], i.Latitude, i.Longitude) <= radius)
                .OrderBy(i => Miles(center[0], center[1], i.Latitude, i.Longitude)).ToList();
            return Ok(IncidentsXml("Mobile.Incidents.Radius", found), found.Count + " incidents");
        }

        private Reply Report(Dictionary<string, string> q, string deviceId)
        {
            int type;
            if (!int.TryParse(Param(q, "IncidentType"), NumberStyles.Integer, Inv, out type) || EventCodeForType(type) == 0)
                return Fail(400, "IncidentType is not allowed");
            double[] loc = Pair(Param(q, "Location"));
            if (loc == null) return Fail(400, "InvalidLocation");

            string id = Param(q, "IncidentId");
            IncidentRecord inc;
            UserRecord user = UserFor(deviceId);
            if (string.IsNullOrEmpty(id))
            {
                DateTime now = DateTime.UtcNow;
                inc = new IncidentRecord();
                inc.Id = (store.NextIncidentId++).ToString(Inv);
                inc.Version = 1;
                inc.StartTimeUtc = now;
                inc.EndTimeUtc = now + IncidentLifetime;
                inc.Source = "Community";
                inc.ReporterDeviceId = deviceId;
                store.Incidents.Add(inc);
                user.Submissions++;
            }
            else
            {
                inc = Active(id);
                if (inc == null) return Fail(404, "IncidentNotFound");
                inc.Version++;
            }
            if (inc.ShortDesc == null || inc.ShortDesc == DescForType(inc.Type)) inc.ShortDesc = DescForType(type);
            inc.Type = type;
            inc.EventCode = EventCodeForType(type);
            inc.Latitude = loc[0];
            inc.Longitude = loc[1];
            inc.ContributorDeviceId = deviceId;
            Save();
            return Ok(IncidentsXml("Mobile.Incident.Report", new List<IncidentRecord> { inc }),
                (string.IsNullOrEmpty(id) ? "new incident " : "updated incident ") + inc.Id + " v" + inc.Version);
        }

        private Reply Review(Dictionary<string, string> q, string deviceId)
        {
            IncidentRecord inc = Active(Param(q, "IncidentId"));
            if (inc == null) return Fail(404, "IncidentNotFound");
            string confirmed = Param(q, "Confirmed");
            bool yes;
            if (!bool.TryParse(confirmed, out yes)) return Fail(400, "InvalidParameter Confirmed");
            inc.ConfirmedBy.Remove(deviceId);
            inc.GoneBy.Remove(deviceId);
            (yes ? inc.ConfirmedBy : inc.GoneBy).Add(deviceId);
            // Gone once at least two say so and they outnumber the confirmations.
            if (inc.GoneBy.Count >= 2 && inc.GoneBy.Count > inc.ConfirmedBy.Count) inc.EndTimeUtc = DateTime.UtcNow;
            inc.Version++;
            Save();
            return Ok(IncidentsXml("Mobile.Incident.Report", new List<IncidentRecord> { inc }),
                (yes ? "confirmed " : "gone vote ") + inc.Id + " v" + inc.Version + " " + inc.Accuracy());
        }

        private Reply Cancel(Dictionary<string, string> q, string deviceId)
        {
            IncidentRecord inc = Active(Param(q, "IncidentId"));
            if (inc == null) return Fail(404, "IncidentNotFound");
            if (inc.ContributorDeviceId != deviceId) return Fail(403, "Only the device that last reported, edited or moved it may cancel this incident");
            inc.Cancelled = true;
            inc.EndTimeUtc = DateTime.UtcNow;
            inc.Version++;
            Save();
            return Ok(IncidentsXml("Mobile.Incident.Report", new List<IncidentRecord> { inc }), "cancelled " + inc.Id);
        }

        private IncidentRecord Active(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            IncidentRecord inc = store.Incidents.Find(i => i.Id == id);
            return inc != null && inc.IsActive(DateTime.UtcNow) ? inc : null;
        }

        private string IncidentsXml(string docType, List<IncidentRecord> list)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<Dorvadex docType=\"").Append(docType).Append("\">");
            if (list.Count == 0)
            {
                sb.Append("<Incidents/>");
            }
            else
            {
                sb.Append("<Incidents>");
                foreach (IncidentRecord inc in list) AppendIncident(sb, inc);
                sb.Append("</Incidents>");
            }
            sb.Append("</Dorvadex>");
            return sb.ToString();
        }

        private void AppendIncident(StringBuilder sb, IncidentRecord inc)
        {
            string name;
            string trust;
            UserRecord user = inc.ContributorDeviceId != null ? store.Users.Find(u => u.DeviceId == inc.ContributorDeviceId)
                : store.Users.Find(u => u.DeviceId == null && u.DisplayName == inc.ContributorName);
            name = user != null ? user.DisplayName : (inc.ContributorName ?? "Anonymous");
            trust = user != null ? TrustLevel(user) : "1";

            sb.Append("<Incident id=\"").Append(Esc(inc.Id))
              .Append("\" version=\"").Append(inc.Version.ToString(Inv))
              .Append("\" type=\"").Append(inc.Type.ToString(Inv))
              .Append("\" eventCode=\"").Append(inc.EventCode.ToString(Inv))
              .Append("\" latitude=\"").Append(inc.Latitude.ToString("0.######", Inv))
              .Append("\" longitude=\"").Append(inc.Longitude.ToString("0.######", Inv))
              .Append("\" startTime=\"").Append(Time(inc.StartTimeUtc))
              .Append("\" endTime=\"").Append(Time(inc.EndTimeUtc)).Append("\"");
            if (inc.Severity != null) sb.Append(" severity=\"").Append(Esc(inc.Severity)).Append("\"");
            if (inc.Impacting != null) sb.Append(" impacting=\"").Append(Esc(inc.Impacting)).Append("\"");
            if (inc.Source != null) sb.Append(" source=\"").Append(Esc(inc.Source)).Append("\"");
            sb.Append(">");
            sb.Append("<ShortDesc>").Append(Esc(inc.ShortDesc ?? DescForType(inc.Type))).Append("</ShortDesc>");
            sb.Append("<Community accuracy=\"").Append(inc.Accuracy()).Append("\">");
            sb.Append("<Contributor displayName=\"").Append(Esc(name)).Append("\" trustLevel=\"").Append(trust).Append("\"/>");
            sb.Append("</Community></Incident>");
        }

        // ---- users ----

        private UserRecord UserFor(string deviceId)
        {
            UserRecord u = store.Users.Find(x => x.DeviceId == deviceId);
            if (u == null)
            {
                u = new UserRecord { DeviceId = deviceId, DisplayName = "user" + deviceId };
                store.Users.Add(u);
            }
            return u;
        }

        private List<UserRecord> Ranked()
        {
            return store.Users.OrderByDescending(u => u.Submissions).ThenBy(u => u.DisplayName, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static string TrustLevel(UserRecord u)
        {
            return (1 + Math.Min(3, u.Submissions / 10)).ToString(Inv);
        }

        private Reply UserSummary(string deviceId)
        {
            UserRecord u = UserFor(deviceId);
            int rank = Ranked().IndexOf(u) + 1;
            return Ok("<Dorvadex docType=\"Mobile.User.Summary\"><Community><Incidents displayName=\"" + Esc(u.DisplayName)
                + "\" trustLevel=\"" + TrustLevel(u) + "\" submissions=\"" + u.Submissions.ToString(Inv)
                + "\" ranking=\"" + rank.ToString(Inv) + "\"/></Community></Dorvadex>", u.DisplayName + " rank " + rank);
        }

        private Reply UserUpdate(Dictionary<string, string> q, string deviceId)
        {
            string name = (Param(q, "DisplayName") ?? "").Trim();
            if (name.Length == 0) return Fail(400, "DisplayName is not allowed: empty");
            UserRecord u = UserFor(deviceId);
            if (store.Users.Any(x => x != u && string.Equals(x.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                return Fail(400, "DisplayName is not allowed: already taken");
            u.DisplayName = name;
            Save();
            return Ok("<Dorvadex docType=\"Mobile.User.Update\"/>", "device " + deviceId + " is now " + name);
        }

        private Reply ContributorsTop()
        {
            List<UserRecord> ranked = Ranked();
            StringBuilder sb = new StringBuilder();
            sb.Append("<Dorvadex docType=\"Mobile.Contributors.Top\"><Contributors>");
            int n = 0;
            foreach (UserRecord u in ranked)
            {
                if (u.Submissions <= 0 || n >= 50) break;
                n++;
                sb.Append("<Contributor displayName=\"").Append(Esc(u.DisplayName))
                  .Append("\" trustLevel=\"").Append(TrustLevel(u))
                  .Append("\" submissions=\"").Append(u.Submissions.ToString(Inv))
                  .Append("\" ranking=\"").Append(n.ToString(Inv)).Append("\"/>");
            }
            sb.Append("</Contributors></Dorvadex>");
            return Ok(sb.ToString(), n + " contributors");
        }

        // ---- position probes ----

        private Reply SendPhs(Dictionary<string, string> q, string deviceId)
        {
            string phs = Param(q, "PHS") ?? "";
            string vehicle = Param(q, "AnonymousVehicleId");
            bool userInitiated = string.Equals(Param(q, "UserInitiated"), "true", StringComparison.OrdinalIgnoreCase);
            string[] items = phs.Length == 0 ? new string[0] : phs.Split(',');
            int accepted = 0;
            DateTime now = DateTime.UtcNow;
            foreach (string item in items)
            {
                // lat|lon|course|mph|UTC time|accuracy
                string[] f = item.Split('|');
                double lat, lon, course, mph;
                DateTime t;
                if (f.Length != 6 || !Number(f[0], out lat) || !Number(f[1], out lon) || !Number(f[2], out course) || !Number(f[3], out mph)
                    || lat < -90 || lat > 90 || lon < -180 || lon > 180
                    || !DateTime.TryParse(f[4], Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out t))
                    continue;
                store.PhsPoints.Add(new PhsPoint
                {
                    DeviceId = deviceId, VehicleId = vehicle, UserInitiated = userInitiated,
                    Latitude = lat, Longitude = lon, Course = (int)course, SpeedMph = mph,
                    Time = f[4], Accuracy = f[5], ReceivedUtc = now
                });
                accepted++;
            }
            if (accepted > 0) Save();
            return Ok("<Dorvadex docType=\"Mobile.Send.PHS\"><PHSDataReceived accepted=\"" + accepted.ToString(Inv)
                + "\" received=\"" + items.Length.ToString(Inv) + "\"/></Dorvadex>", accepted + "/" + items.Length + " points");
        }

        // ---- helpers ----

        private void Save()
        {
            store.Save(dataFile);
        }

        private static string Param(Dictionary<string, string> q, string name)
        {
            string v;
            return q.TryGetValue(name, out v) ? v : null;
        }

        private static Reply Ok(string xml, string note)
        {
            return new Reply { Status = 200, ContentType = XmlType, Body = Utf8.GetBytes(xml), Note = note };
        }

        /// <summary>An error: non-2xx status, text/xml, body &lt;Dorvadex statusText="..."/&gt;.</summary>
        private static Reply Fail(int status, string statusText)
        {
            return new Reply { Status = status, ContentType = XmlType, Body = Utf8.GetBytes("<Dorvadex statusText=\"" + Esc(statusText) + "\"/>"), Note = statusText };
        }

        /// <summary>0 for "All" (or anything that is not a number), else the incident type asked for.</summary>
        private static int TypeFilter(Dictionary<string, string> q)
        {
            int type;
            return int.TryParse(Param(q, "IncidentType"), NumberStyles.Integer, Inv, out type) ? type : 0;
        }

        public static int EventCodeForType(int type)
        {
            switch (type)
            {
                case 1: return 701;
                case 2: return 1501;
                case 4: return 201;
                default: return 0;
            }
        }

        public static string DescForType(int type)
        {
            switch (type)
            {
                case 1: return "Construction";
                case 2: return "Event, gathering";
                default: return "Accident";
            }
        }

        private static bool Number(string s, out double d)
        {
            d = 0;
            return s != null && double.TryParse(s, NumberStyles.Float, Inv, out d) && !double.IsNaN(d) && !double.IsInfinity(d);
        }

        /// <summary>"lat|lon" with both in range, else null.</summary>
        private static double[] Pair(string s)
        {
            return Pair(s, true);
        }

        private static double[] Pair(string s, bool inRange)
        {
            if (s == null) return null;
            string[] p = s.Split('|');
            double lat, lon;
            if (p.Length != 2 || !Number(p[0], out lat) || !Number(p[1], out lon)) return null;
            if (inRange && (lat < -90 || lat > 90 || lon < -180 || lon > 180)) return null;
            return new double[] { lat, lon };
        }

        /// <summary>Great-circle distance in miles (haversine).</summary>
        public static double Miles(double lat1, double lon1, double lat2, double lon2)
        {
            const double R = 3958.8;
            double dLat = (lat2 - lat1) * Math.PI / 180;
            double dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * R * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        private static string Time(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", Inv);
        }

        private static string Sha1Hex(string text)
        {
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>Escapes text or attribute values; characters XML cannot hold are dropped.</summary>
        private static string Esc(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&apos;"); break;
                    case '\n': sb.Append("&#xA;"); break;
                    case '\r': sb.Append("&#xD;"); break;
                    case '\t': sb.Append("&#x9;"); break;
                    default:
                        if (char.IsHighSurrogate(c) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
                        {
                            sb.Append(c).Append(s[i + 1]);
                            i++;
                        }
                        else if (XmlConvert.IsXmlChar(c))
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
