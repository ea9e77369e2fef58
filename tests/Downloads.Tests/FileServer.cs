/*
 * Runs a raw HTTP/1.1 server on a loopback TCP socket for the download tests, giving each
 * connection its own background thread. A thread reads the request headers up to the blank line,
 * then either answers 404 or sends Data in full or from a Range start. While sending, it can stop
 * at StallAt until Gate is set, close at CutAt, or leave out Content-Length. Settings, Gate,
 * Ranges and Open are shared with the test thread, which changes them between requests. Open is
 * changed only through Interlocked.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Downloads.Tests
{
    /// <summary>
    /// Serves Data at any path on 127.0.0.1 with Content-Length, and the rest of it (206) for a Range
    /// request; a path with "missing" in it is not found (404). StallAt: the body stops after that many bytes until Gate is set
    /// (or the client closes the connection). CutAt: the connection is closed after that many bytes. NoLength: no Content-Length
    /// is sent. Open: the connections not yet ended.
    /// </summary>
    public sealed class FileServer : IDisposable
    {
        /// <summary>
        /// 40000 bytes built by a fixed formula, so every run serves the same content and the tests
        /// can compare files byte for byte.
        /// </summary>
        public static readonly byte[] Data = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7 + i / 256)).ToArray();

        /// <summary>
        /// Port 0 lets the system pick a free port; Url reads the chosen one back.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public FileServer()
        {
            _listener.Start();
            Task.Run(Accept);
        }

        public int StallAt { get; set; }
        public int CutAt { get; set; }
        public bool NoLength { get; set; }
        public int Open;
        public ManualResetEventSlim Gate { get; } = new ManualResetEventSlim();
        public ConcurrentQueue<string> Ranges { get; } = new ConcurrentQueue<string>();

        public Uri Url(string name)
        {
            return new Uri("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/files/" + name);
        }

        public void Dispose()
        {
            // Setting the Gate first releases any stalled body before the listener stops.
            Gate.Set();
            _listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                // A thread for each connection lets a stalled body wait on the Gate without
                // blocking other requests.
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            Interlocked.Increment(ref Open);
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var request = new StringBuilder();
                    // The header is read one byte at a time, so nothing past the blank line is
                    // consumed.
                    for (int b; !request.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0;)
                    {
                        request.Append((char)b);
                    }
                    // The whole request text is searched, so "missing" anywhere in the path gives
                    // a 404.
                    if (request.ToString().Contains("missing"))
                    {
                        stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                        return;
                    }
                    var range = request.ToString().Split("\r\n").FirstOrDefault(l => l.StartsWith("Range:", StringComparison.OrdinalIgnoreCase));
                    int from = 0;
                    if (range != null)
                    {
                        // Strips "Range:" and trims, keeping for example "bytes=8192-"; the part
                        // between "bytes=" and the dash is then parsed as the start.
                        range = range.Substring(6).Trim();
                        Ranges.Enqueue(range);
                        from = int.Parse(range.Substring(6, range.IndexOf('-') - 6));
                    }
                    var head = (range == null ? "HTTP/1.1 200 OK\r\n" : "HTTP/1.1 206 Partial Content\r\nContent-Range: bytes " + from + "-" + (Data.Length - 1) + "/" + Data.Length + "\r\n")
                        + (NoLength ? "" : "Content-Length: " + (Data.Length - from) + "\r\n") + "Connection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    // Worked example: StallAt 8192, no Range, no CutAt gives end 40000 and stall
                    // 8192, so 8192 bytes go out and then the Gate is awaited. A resume from 12000
                    // gives stall max(12000, 8192) = 12000, so that body waits before its first
                    // byte unless the Gate is already set.
                    int end = CutAt > 0 ? CutAt : Data.Length;
                    int stall = Math.Max(from, Math.Min(StallAt > 0 ? StallAt : end, end));
                    stream.Write(Data, from, stall - from);
                    if (stall < end)
                    {
                        while (!Gate.Wait(20))
                        {
                            // A readable socket with no data available means the client has
                            // closed, so the stalled thread returns instead of waiting on the Gate
                            // forever.
                            if (client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Available == 0)
                            {
                                return;
                            }
                        }
                        stream.Write(Data, stall, end - stall);
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    Interlocked.Decrement(ref Open);
                }
            }
        }
    }
}
