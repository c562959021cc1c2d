// Stand-in for the outside web services the program calls by their real URLs: Qobuz, Tidal (and its
// image hosts), TuneIn, Last.fm, Echo Nest, the product registration service, the report handler and the update feed.
// It is an HTTP proxy on loopback: plain-http requests arrive in absolute form, https requests arrive
// as CONNECT and are answered over TLS with a certificate for the requested host, signed by a CA made
// at start. Nothing is forwarded: each known host is answered from the data files in data/.
//
// Command line: Services [--port N] [--ca FILE]
//   --port N   port on 127.0.0.1 (0, the default, picks a free one)
//   --ca FILE  where the CA certificate (PEM) is written; without it a temporary file is used and its
//              path is printed first as "ca FILE".
// Once ready it prints "listening 127.0.0.1:<port>". It runs until killed (SIGINT/SIGTERM).
// Clients reach it with HTTPS_PROXY/HTTP_PROXY (and lowercase) = http://127.0.0.1:<port>,
// NO_PROXY=127.0.0.1,localhost and SSL_CERT_FILE=<ca file>.
//
// Tokens: the player's login stand-in issues the tokens; this stand-in accepts any token, session id,
// partner id, API key or password that is non-empty and does not start with "expired" (any case).
// A missing one, or one such as "expired" or "expired-1", gets the service's reply to a bad login
// (401 for Qobuz, Tidal and TuneIn; 404 for an unknown Tidal session; the error document of Last.fm
// and Echo Nest).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Services
{
    public static class Program
    {
        private static readonly object kLock = new object();
        private static readonly Dictionary<string, Func<Request, Reply>> iHosts = new Dictionary<string, Func<Request, Reply>>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, X509Certificate2> iCerts = new ConcurrentDictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);
        private static X509Certificate2 iCa;

        public static void Main(string[] aArgs)
        {
            int port = 0;
            string caFile = null;
            for (int i = 0; i + 1 < aArgs.Length; i += 2)
            {
                if (aArgs[i] == "--port") port = int.Parse(aArgs[i + 1]);
                else if (aArgs[i] == "--ca") caFile = aArgs[i + 1];
            }

            string data = Path.Combine(AppContext.BaseDirectory, "data");
            Catalog catalog = Catalog.Load(Path.Combine(data, "catalog.json"));
            iHosts["www.qobuz.com"] = new Qobuz(catalog).Handle;
            iHosts["api.tidalhifi.com"] = new Tidal(catalog).Handle;
            iHosts["opml.radiotime.com"] = new TuneIn(Path.Combine(data, "tunein.json")).Handle;
            LastFm lastFm = new LastFm(catalog);
            iHosts["ws.audioscrobbler.com"] = lastFm.Handle;
            iHosts["developer.echonest.com"] = lastFm.HandleEchoNest;
            Vendor vendor = new Vendor();
            iHosts["www.registrations.example"] = vendor.HandleRegistration;
            iHosts["reports.vendor.example"] = vendor.HandleReport;
            iHosts["updates.vendor.example"] = new Updates(Path.Combine(data, "updates.json")).Handle;
            foreach (string host in new[] { "images.tidalhifi.com", "resources.wimpmusic.com", "static.qobuz.com", "cdn-radiotime-logos.tunein.com", "lastfm-img2.akamaized.net" })
            {
                // Any path on these image hosts gets a generated 16 by 16 PNG of one colour taken
                // from the host and path, where the real hosts serve stored artwork. The same URL
                // always gets the same colour, so a second request for one cover returns identical
                // bytes.
                iHosts[host] = aRequest => Reply.Image(aRequest.Host + aRequest.Target);
            }

            iCa = CreateCa();
            bool printCa = caFile == null;
            caFile = caFile ?? Path.Combine(Path.GetTempPath(), "services-ca-" + Environment.ProcessId + ".pem");
            File.WriteAllText(caFile, iCa.ExportCertificatePem() + "\n");

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            if (printCa)
            {
                Console.WriteLine("ca " + caFile);
            }
            Console.WriteLine("listening 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient aClient)
        {
            try
            {
                using (aClient)
                {
                    Stream stream = aClient.GetStream();
                    Reader reader = new Reader(stream);
                    string tunnel = null;
                    while (true)
                    {
                        string line = reader.Line();
                        if (line == null) return;
                        if (line.Length == 0) continue;
                        string[] start = line.Split(' ');
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (string h = reader.Line(); !string.IsNullOrEmpty(h); h = reader.Line())
                        {
                            int colon = h.IndexOf(':');
                            if (colon > 0) headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
                        }
                        if (start[0] == "CONNECT")
                        {
                            string host = start[1].Split(':')[0];
                            // Unlike a forwarding proxy, a tunnel to a host with no handler is
                            // refused with 502 and the connection is closed, so that host cannot
                            // be reached through this proxy at all.
                            if (!iHosts.ContainsKey(host))
                            {
                                Write(stream, Reply.Text(502, "no stand-in for " + host), true);
                                return;
                            }
                            byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                            stream.Write(ok, 0, ok.Length);
                            SslStream ssl = new SslStream(stream);
                            ssl.AuthenticateAsServer(Certificate(host));
                            stream = ssl;
                            reader = new Reader(ssl);
                            tunnel = host;
                            continue;
                        }

                        Request request = Request.Read(start, headers, tunnel, reader, stream);
                        Reply reply;
                        Func<Request, Reply> handler;
                        if (!iHosts.TryGetValue(request.Host, out handler))
                        {
                            reply = Reply.Text(502, "no stand-in for " + request.Host);
                        }
                        else
                        {
                            try
                            {
                                // All handlers share one lock, so requests to every host are
                                // answered one at a time even when many connections are open,
                                // unlike the real services. A slow handler therefore holds up
                                // every other client.
                                lock (kLock)
                                {
                                    reply = handler(request);
                                }
                            }
                            catch (Exception e)
                            {
                                // A handler that throws gives a 500 whose body is the .NET
                                // exception text, not a reply in the service's own format.
                                reply = Reply.Text(500, e.ToString());
                            }
                        }
                        Console.Error.WriteLine(request.Method + " " + request.Scheme + "://" + request.Host + request.Target + " -> " + reply.Status);
                        string connection;
                        bool close = (headers.TryGetValue("Connection", out connection) && connection.Equals("close", StringComparison.OrdinalIgnoreCase)) || start.Length < 3 || start[2] == "HTTP/1.0";
                        Write(stream, reply, close);
                        if (close) return;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException || e is ObjectDisposedException)
            {
                // The client went away or the handshake failed: nothing to answer.
            }
        }

        private static void Write(Stream aStream, Reply aReply, bool aClose)
        {
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(aReply.Status).Append(' ').Append(Reason(aReply.Status)).Append("\r\n");
            bool bodyless = aReply.Status == 204 || aReply.Status == 304;
            if (!bodyless)
            {
                if (aReply.Type != null) head.Append("Content-Type: ").Append(aReply.Type).Append("\r\n");
                head.Append("Content-Length: ").Append(aReply.Body.Length).Append("\r\n");
            }
            foreach (KeyValuePair<string, string> h in aReply.Headers)
            {
                head.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            }
            head.Append("Connection: ").Append(aClose ? "close" : "keep-alive").Append("\r\n\r\n");
            byte[] bytes = Encoding.UTF8.GetBytes(head.ToString());
            aStream.Write(bytes, 0, bytes.Length);
            if (!bodyless) aStream.Write(aReply.Body, 0, aReply.Body.Length);
            aStream.Flush();
        }

        private static string Reason(int aStatus)
        {
            switch (aStatus)
            {
                case 200: return "OK";
                case 201: return "Created";
                case 204: return "No Content";
                case 304: return "Not Modified";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 412: return "Precondition Failed";
                case 415: return "Unsupported Media Type";
                case 502: return "Bad Gateway";
                // Codes not listed, such as 500, get the reason phrase "Status" rather than the
                // standard one, so a 500 goes out as "HTTP/1.1 500 Status".
                default: return "Status";
            }
        }

        #region Certificates

        private static X509Certificate2 CreateCa()
        {
            ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            CertificateRequest request = new CertificateRequest("CN=Web services stand-in CA", key, HashAlgorithmName.SHA256);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-2), DateTimeOffset.UtcNow.AddYears(5));
        }

        private static X509Certificate2 Certificate(string aHost)
        {
            return iCerts.GetOrAdd(aHost, host =>
            {
                using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
                {
                    CertificateRequest request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
                    SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                    names.AddDnsName(host);
                    request.CertificateExtensions.Add(names.Build());
                    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                    request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
                    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                    request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(iCa, true, false));
                    byte[] serial = RandomNumberGenerator.GetBytes(12);
                    serial[0] &= 0x7f;
                    using (X509Certificate2 cert = request.Create(iCa, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), serial))
                    using (X509Certificate2 withKey = cert.CopyWithPrivateKey(key))
                    {
                        return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
                    }
                }
            });
        }

        #endregion

        #region Images

        /// <summary>
        /// A small solid-colour PNG whose colour follows from aSeed, so each image URL has its own.
        /// </summary>
        public static byte[] Png(string aSeed)
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(aSeed));
            const int kSize = 16;
            MemoryStream raw = new MemoryStream();
            for (int y = 0; y < kSize; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < kSize; x++) raw.Write(hash, 0, 3);
            }
            MemoryStream packed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", new byte[] { 0, 0, 0, kSize, 0, 0, 0, kSize, 8, 2, 0, 0, 0 });
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream aStream, string aType, byte[] aData)
        {
            byte[] typed = Encoding.ASCII.GetBytes(aType).Concat(aData).ToArray();
            aStream.Write(BigEndian((uint)aData.Length));
            aStream.Write(typed);
            uint crc = 0xffffffff;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            aStream.Write(BigEndian(~crc));
        }

        private static byte[] BigEndian(uint aValue)
        {
            return new[] { (byte)(aValue >> 24), (byte)(aValue >> 16), (byte)(aValue >> 8), (byte)aValue };
        }

        #endregion
    }

    /// <summary>
    /// One request as the services see it: host, path segments, query and form values, body.
    /// </summary>
    public class Request
    {
        public string Method;
        public string Scheme;
        public string Host;
        public string Target;
        public string Path;
        public string[] Segments;
        public Dictionary<string, string> Headers;
        public List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();
        public byte[] Body = new byte[0];

        public static Request Read(string[] aStart, Dictionary<string, string> aHeaders, string aTunnel, Reader aReader, Stream aStream)
        {
            Request r = new Request { Method = aStart[0], Headers = aHeaders, Scheme = aTunnel != null ? "https" : "http" };
            string target = aStart[1];
            int scheme = target.IndexOf("://", StringComparison.Ordinal);
            if (scheme > 0)
            {
                r.Scheme = target.Substring(0, scheme).ToLowerInvariant();
                string rest = target.Substring(scheme + 3);
                int slash = rest.IndexOf('/');
                r.Host = (slash < 0 ? rest : rest.Substring(0, slash)).Split(':')[0];
                target = slash < 0 ? "/" : rest.Substring(slash);
            }
            else
            {
                r.Host = aTunnel ?? (r.Header("Host") ?? string.Empty).Split(':')[0];
            }
            r.Target = target;
            int query = target.IndexOf('?');
            r.Path = query < 0 ? target : target.Substring(0, query);
            r.Segments = r.Path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            if (query >= 0) Parse(r.Values, target.Substring(query + 1));

            if (r.Header("Expect") != null && r.Header("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                aStream.Write(go, 0, go.Length);
            }
            if (r.Header("Content-Length") != null)
            {
                r.Body = aReader.Bytes(int.Parse(r.Header("Content-Length")));
            }
            else if ((r.Header("Transfer-Encoding") ?? string.Empty).Contains("chunked", StringComparison.OrdinalIgnoreCase))
            {
                MemoryStream body = new MemoryStream();
                for (int size = Convert.ToInt32(aReader.Line().Split(';')[0].Trim(), 16); size > 0; size = Convert.ToInt32(aReader.Line().Split(';')[0].Trim(), 16))
                {
                    body.Write(aReader.Bytes(size));
                    aReader.Line();
                }
                while (!string.IsNullOrEmpty(aReader.Line())) { }
                r.Body = body.ToArray();
            }
            if ((r.Header("Content-Type") ?? string.Empty).StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                Parse(r.Values, r.Text);
            }
            return r;
        }

        private static void Parse(List<KeyValuePair<string, string>> aValues, string aText)
        {
            foreach (string pair in aText.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                aValues.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' '))));
            }
        }

        public string Header(string aName)
        {
            string value;
            return Headers.TryGetValue(aName, out value) ? value : null;
        }

        /// <summary>
        /// First value of a query or form parameter, or null.
        /// </summary>
        public string Q(string aName)
        {
            return All(aName).FirstOrDefault();
        }

        public IEnumerable<string> All(string aName)
        {
            return Values.Where(v => v.Key == aName).Select(v => v.Value);
        }

        public int Int(string aName, int aDefault)
        {
            int value;
            return int.TryParse(Q(aName), out value) && value >= 0 ? value : aDefault;
        }

        public string Text
        {
            get { return Encoding.UTF8.GetString(Body); }
        }

        /// <summary>
        /// The stand-ins' token rule (see the file header).
        /// </summary>
        public static bool Accepted(string aToken)
        {
            return !string.IsNullOrEmpty(aToken) && !aToken.StartsWith("expired", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The window of aAll that limit/offset ask for (limit defaults to aDefaultLimit).
        /// </summary>
        public List<T> Page<T>(IEnumerable<T> aAll, int aDefaultLimit = 50)
        {
            return aAll.Skip(Int("offset", 0)).Take(Int("limit", aDefaultLimit)).ToList();
        }

        /// <summary>
        /// Every item of aAll, whatever the page, as the source of the reply's ETag.
        /// </summary>
        public StringBuilder Tag = new StringBuilder();

        /// <summary>
        /// The items of the asked-for page as JSON; the whole list goes into Tag.
        /// </summary>
        public JsonArray Items<T>(IList<T> aAll, Func<T, JsonObject> aJson)
        {
            foreach (T item in aAll) Tag.Append(aJson(item).ToJsonString());
            return new JsonArray(Page(aAll).Select(i => (JsonNode)aJson(i)).ToArray());
        }
    }

    public class Reply
    {
        private static readonly JsonSerializerOptions kJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public int Status;
        public string Type;
        public byte[] Body = new byte[0];
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public static Reply Json(JsonNode aNode, int aStatus = 200, string aType = "application/json; charset=utf-8")
        {
            return new Reply { Status = aStatus, Type = aType, Body = Encoding.UTF8.GetBytes(aNode.ToJsonString(kJson)) };
        }

        /// <summary>
        /// A JSON reply with an ETag made from aTagSource (the whole list or object, not the page);
        /// 304 when the request's If-None-Match already names it.
        /// </summary>
        public static Reply Tagged(Request aRequest, JsonNode aNode, string aTagSource)
        {
            string etag = ETag(aTagSource);
            Reply reply = aRequest.Header("If-None-Match") == etag ? new Reply { Status = 304 } : Json(aNode);
            return reply.With("ETag", etag);
        }

        public static string ETag(string aSource)
        {
            return "\"" + Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(aSource)), 0, 8).ToLowerInvariant() + "\"";
        }

        public static Reply Text(int aStatus, string aText, string aType = "text/plain; charset=utf-8")
        {
            return new Reply { Status = aStatus, Type = aType, Body = Encoding.UTF8.GetBytes(aText) };
        }

        public static Reply Image(string aSeed)
        {
            return new Reply { Status = 200, Type = "image/png", Body = Program.Png(aSeed) };
        }

        public Reply With(string aName, string aValue)
        {
            Headers.Add(new KeyValuePair<string, string>(aName, aValue));
            return this;
        }
    }

    /// <summary>
    /// Reads header lines and body bytes from a connection without reading past the request.
    /// </summary>
    public class Reader
    {
        private readonly Stream iStream;
        private readonly byte[] iBuffer = new byte[16384];
        private int iPosition;
        private int iLength;

        public Reader(Stream aStream)
        {
            iStream = aStream;
        }

        private bool Fill()
        {
            iPosition = 0;
            iLength = iStream.Read(iBuffer, 0, iBuffer.Length);
            return iLength > 0;
        }

        public string Line()
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                if (iPosition >= iLength && !Fill()) return line.Length > 0 ? line.ToString() : null;
                char c = (char)iBuffer[iPosition++];
                if (c == '\n') return line.ToString().TrimEnd('\r');
                line.Append(c);
            }
        }

        public byte[] Bytes(int aCount)
        {
            byte[] result = new byte[aCount];
            for (int done = 0; done < aCount;)
            {
                if (iPosition >= iLength && !Fill()) throw new IOException("connection closed in a body");
                int n = Math.Min(aCount - done, iLength - iPosition);
                Buffer.BlockCopy(iBuffer, iPosition, result, done, n);
                iPosition += n;
                done += n;
            }
            return result;
        }
    }
}
