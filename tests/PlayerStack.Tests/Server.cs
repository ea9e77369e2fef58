using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Player.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 answering each request with the given status and body, and keeping
    /// the requests as "METHOD /path?query SOAPAction body".
    /// </summary>
    internal sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        static Server()
        {
            // The stand-ins' requests go through .NET's proxy setting; this server is reached directly.
            Environment.SetEnvironmentVariable("NO_PROXY", "127.0.0.1");
        }

        public Server(int status, string body)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var c = await _listener.GetContextAsync();
                    Requests.Enqueue(c.Request.HttpMethod + " " + c.Request.Url.PathAndQuery + " " + c.Request.Headers["SOAPAction"] + " " + new StreamReader(c.Request.InputStream).ReadToEnd());
                    var bytes = Encoding.UTF8.GetBytes(body);
                    c.Response.StatusCode = status;
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
            });
        }

        public string Url { get; private set; }
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// The UI thread and the application object the controls expect.
        /// </summary>
        public static void Attach()
        {
            Dispatcher.Current.Attach();
            if (Application.Current == null)
            {
                new Application();
            }
        }

        public static bool RunUntil(Func<bool> condition)
        {
            return Dispatcher.Current.RunUntil(condition, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Presses and releases the left mouse button on the named element of the control's template.
        /// </summary>
        public static void Click(FrameworkElement owner, string name)
        {
            var element = (UIElement)owner.FindName(name);
            element.RaiseMouseButton(true, true, new MouseButtonEventArgs());
            element.RaiseMouseButton(true, false, new MouseButtonEventArgs());
        }
    }
}
