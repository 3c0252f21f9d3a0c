// Stand-in of the internet: a small HTTP server on this machine's loopback that the app's requests reach
// through the standard proxy setting (http_proxy, or WebRequest.DefaultWebProxy). It serves files from a
// folder laid out as HOST/PATH (the query is ignored), answers 404 for what is not there, and logs and
// answers 200 to POSTs (with the file at that address as the answer, when there is one).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Internet
{
    public class WebRequestRecord
    {
        public string Method { get; set; }
        public Uri Address { get; set; }
        public byte[] Body { get; set; }
        public int Status { get; set; }
    }

    public class WebServer : IDisposable
    {
        private readonly string root;
        private readonly TcpListener listener;
        private readonly List<WebRequestRecord> requests = new List<WebRequestRecord>();

        /// <summary>Where each request is written as it is answered (null: nowhere).</summary>
        public TextWriter Log { get; set; }

        public WebServer(string folder)
        {
            root = Path.GetFullPath(folder);
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(AcceptLoop);
        }

        /// <summary>The address to use as the proxy.</summary>
        public Uri ProxyUri
        {
            get { return new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"); }
        }

        public List<WebRequestRecord> Requests
        {
            get { lock (requests) return new List<WebRequestRecord>(requests); }
        }

        public List<WebRequestRecord> Posts
        {
            get { return Requests.FindAll(r => r.Method == "POST"); }
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string requestLine = ReadLine(stream);
                    if (string.IsNullOrEmpty(requestLine)) return;
                    string[] parts = requestLine.Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    while (!string.IsNullOrEmpty(line = ReadLine(stream)))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    byte[] body = new byte[0];
                    string length;
                    if (headers.TryGetValue("Content-Length", out length))
                    {
                        body = new byte[int.Parse(length, CultureInfo.InvariantCulture)];
                        int read = 0;
                        while (read < body.Length)
                        {
                            int n = stream.Read(body, read, body.Length - read);
                            if (n <= 0) break;
                            read += n;
                        }
                    }
                    else if (headers.TryGetValue("Transfer-Encoding", out length) && length.Contains("chunked"))
                    {
                        body = ReadChunked(stream);
                    }

                    string method = parts[0].ToUpperInvariant();
                    Uri address = parts[1].StartsWith("http", StringComparison.OrdinalIgnoreCase)
                        ? new Uri(parts[1])
                        : new Uri("http://" + (headers.ContainsKey("Host") ? headers["Host"] : "localhost") + parts[1]);
                    string file = FileFor(address);
                    bool found = file != null && File.Exists(file);
                    int status = found || method == "POST" ? 200 : 404;
                    byte[] content = found && method != "HEAD" ? File.ReadAllBytes(file) : new byte[0];

                    lock (requests) requests.Add(new WebRequestRecord { Method = method, Address = address, Body = body, Status = status });
                    TextWriter log = Log;
                    if (log != null)
                    {
                        lock (log) log.WriteLine("[internet] {0} {1} -> {2}{3}", method, address, status,
                            method == "POST" ? " (" + body.Length + " bytes posted)" : "");
                    }

                    // Every answer is 200 OK or 404 Not Found and closes the connection. No other
                    // status, redirect or kept-alive connection is ever sent, as a real server
                    // may.
                    string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\n" +
                        "Content-Type: " + ContentType(file) + "\r\n" +
                        "Content-Length: " + content.Length + "\r\n" +
                        "Cache-Control: no-cache\r\n" +
                        "Connection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(content, 0, content.Length);
                    stream.Flush();
                }
                catch (IOException)
                {
                }
            }
        }

        private string FileFor(Uri address)
        {
            string relative = Uri.UnescapeDataString(address.AbsolutePath).TrimStart('/');
            string path = Path.GetFullPath(Path.Combine(root, address.Host, relative));
            return path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : null;
        }

        private static string ContentType(string file)
        {
            switch (file == null ? "" : Path.GetExtension(file).ToLowerInvariant())
            {
                case ".xml": return "text/xml; charset=utf-8";
                case ".json": return "application/json; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".htm":
                case ".html": return "text/html; charset=utf-8";
                default: return "application/octet-stream";
            }
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') bytes.Add((byte)b);
            }
            if (b < 0 && bytes.Count == 0) return null;
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static byte[] ReadChunked(Stream stream)
        {
            var body = new MemoryStream();
            while (true)
            {
                string sizeLine = ReadLine(stream);
                int size = int.Parse(sizeLine.Split(';')[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (size == 0)
                {
                    while (!string.IsNullOrEmpty(ReadLine(stream))) { }
                    return body.ToArray();
                }
                var chunk = new byte[size];
                int read = 0;
                while (read < size) read += stream.Read(chunk, read, size - read);
                body.Write(chunk, 0, size);
                ReadLine(stream);
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
