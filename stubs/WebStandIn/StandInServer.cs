// Stand-in, not part of the program: the web servers the program talks to (video sites, the upgrade
// service, the analytics endpoint, the installer host) cannot be reached here. This small HTTP server
// on 127.0.0.1 serves the files of one folder by request path, also when it is used as an HTTP proxy
// (then a file lies under a folder named after the host). No https: CONNECT is refused.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace WebStandIn
{
    public sealed class KeptRequest
    {
        public string RequestLine { get; set; }
        public string Body { get; set; }
    }

    public sealed class StandInServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly ConcurrentQueue<KeptRequest> _requests = new ConcurrentQueue<KeptRequest>();

        public StandInServer(string rootFolder, int port = 0)
        {
            RootFolder = Path.GetFullPath(rootFolder);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public string RootFolder { get; private set; }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public string BaseAddress { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

        /// <summary>
        /// Every request received, in order, with the body of a POST.
        /// </summary>
        public IEnumerable<KeptRequest> Requests { get { return _requests; } }

        /// <summary>
        /// Limits the speed of each answer's body; 0 sends at full speed.
        /// </summary>
        public int BytesPerSecond { get; set; }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoopAsync);
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private async Task AcceptLoopAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var ignored = Task.Run(() => ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var head = ReadHead(stream);
                    if (head == null)
                    {
                        return;
                    }

                    var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        var colon = lines[i].IndexOf(':');
                        if (colon > 0)
                        {
                            headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                        }
                    }

                    var parts = lines[0].Split(' ');
                    var method = parts[0];
                    var body = string.Empty;
                    string length;
                    if (headers.TryGetValue("Content-Length", out length) && int.Parse(length) > 0)
                    {
                        var buffer = new byte[int.Parse(length)];
                        var read = 0;
                        while (read < buffer.Length)
                        {
                            var n = stream.Read(buffer, read, buffer.Length - read);
                            if (n == 0)
                            {
                                break;
                            }
                            read += n;
                        }
                        body = Encoding.UTF8.GetString(buffer, 0, read);
                    }
                    _requests.Enqueue(new KeptRequest { RequestLine = lines[0], Body = body });

                    if (method == "CONNECT" || parts.Length < 2)
                    {
                        await WriteHeadAsync(stream, "501 Not Implemented", 0, null);
                        return;
                    }

                    var filePath = MapToFile(parts[1]);
                    if (filePath == null)
                    {
                        await WriteHeadAsync(stream, "404 Not Found", 0, null);
                        return;
                    }

                    var content = File.ReadAllBytes(filePath);
                    long from = 0, to = content.Length - 1;
                    var status = "200 OK";
                    string range;
                    if (headers.TryGetValue("Range", out range))
                    {
                        // Only a single "bytes=from-to" range is served. A suffix range such as
                        // bytes=-500, which HTTP servers answer with the last 500 bytes, does not
                        // match here. The parse then throws, and the connection closes with no
                        // answer.
                        var match = Regex.Match(range, @"bytes=(\d+)-(\d*)");
                        from = long.Parse(match.Groups[1].Value);
                        if (match.Groups[2].Value.Length > 0)
                        {
                            to = Math.Min(to, long.Parse(match.Groups[2].Value));
                        }
                        status = "206 Partial Content";
                    }

                    var rangeHeader = status.StartsWith("206") ? string.Format("Content-Range: bytes {0}-{1}/{2}\r\n", from, to, content.Length) : null;
                    await WriteHeadAsync(stream, status, to - from + 1, rangeHeader);
                    if (method != "HEAD")
                    {
                        await WriteBodyAsync(stream, content, from, to - from + 1);
                    }
                }
                catch (Exception)
                {
                    // The client went away; nothing is left to answer.
                }
            }
        }

        /// <summary>
        /// A plain path is looked up under the root; an absolute address of another host (a proxy
        /// request) under a folder named after that host. A folder gives its index.html.
        /// </summary>
        private string MapToFile(string target)
        {
            var path = target;
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                var absolute = new Uri(target);
                path = absolute.AbsolutePath;
                if (!absolute.IsLoopback)
                {
                    path = "/" + absolute.Host + path;
                }
            }

            var query = path.IndexOf('?');
            if (query >= 0)
            {
                path = path.Substring(0, query);
            }

            var file = Path.Combine(RootFolder, Uri.UnescapeDataString(path).TrimStart('/'));
            if (Directory.Exists(file))
            {
                file = Path.Combine(file, "index.html");
            }

            return File.Exists(file) ? file : null;
        }

        private static string ReadHead(NetworkStream stream)
        {
            var head = new List<byte>();
            while (true)
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                head.Add((byte)b);
                var n = head.Count;
                if (n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n')
                {
                    return Encoding.ASCII.GetString(head.ToArray(), 0, n - 4);
                }
            }
        }

        private static async Task WriteHeadAsync(Stream stream, string status, long length, string extraHeaders)
        {
            // Every answer closes the connection, unlike HTTP/1.1 servers, which keep it open by
            // default.
            var head = string.Format("HTTP/1.1 {0}\r\nContent-Length: {1}\r\nAccept-Ranges: bytes\r\n{2}Connection: close\r\n\r\n",
                status, length, extraHeaders);
            var bytes = Encoding.ASCII.GetBytes(head);
            await stream.WriteAsync(bytes, 0, bytes.Length);
        }

        private async Task WriteBodyAsync(Stream stream, byte[] content, long offset, long count)
        {
            const int chunk = 16384;
            while (count > 0)
            {
                var size = (int)Math.Min(chunk, count);
                await stream.WriteAsync(content, (int)offset, size);
                offset += size;
                count -= size;
                if (BytesPerSecond > 0)
                {
                    await Task.Delay(size * 1000 / BytesPerSecond);
                }
            }
        }
    }
}
