using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace Infrastructure.Tests
{
    /// <summary>
    /// Starts the portal stand-in (stubs/Portal, built beside the tests) on a free port, points
    /// HTTP_PROXY at it before the first request, and gives each test a fresh library folder.
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        private readonly Process _portal;

        public PortalFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Portal/bin", config, "net10.0/Portal.dll"));
            string media = Path.Combine(Path.GetTempPath(), "lanbevik-tests", "media" + port);
            _portal = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --Port " + port + " --MediaDir \"" + media + "\"") { RedirectStandardOutput = true, UseShellExecute = false });
            _portal.OutputDataReceived += (s, e) => { };
            _portal.BeginOutputReadLine();
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + port);
            for (int i = 0; i < 300 && !Listening(port); i++) Thread.Sleep(100);
        }

        private static bool Listening(int port)
        {
            try
            {
                using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the dispatcher until the condition holds (10 s at most).
        /// </summary>
        public static void Pump(Func<bool> condition)
        {
            Assert.True(Dispatcher.Current.RunUntil(condition, TimeSpan.FromSeconds(10)), "timed out");
        }

        /// <summary>
        /// A new empty folder, made the library folder.
        /// </summary>
        public static string NewLibrary()
        {
            string root = Path.Combine(Path.GetTempPath(), "lanbevik-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects.InitializationParameters.MLRootFolderPath = root;
            Dispatcher.Current.Attach();
            return root;
        }

        public void Dispose()
        {
            _portal.Kill();
            _portal.Dispose();
        }
    }

    [CollectionDefinition("Portal")]
    public class PortalCollection : ICollectionFixture<PortalFixture>
    {
    }
}
