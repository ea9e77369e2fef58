using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// Starts the portal stand-in once, and runs the program (README's start: the launcher with the
    /// application) with typed lines, each run in its own process with its own isolated storage.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        private static readonly string Config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        private readonly string _state = Path.Combine(NewMachine(), "portal-state.json");
        private readonly string _ca = Path.Combine(NewMachine(), "portal-ca.pem");
        private Process _portal;

        public ProgramFixture()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            StartPortal();
        }

        /// <summary>
        /// Stops the portal stand-in and starts it again, as each start of the program does.
        /// </summary>
        public void RestartPortal()
        {
            _portal.Kill();
            _portal.WaitForExit();
            _portal.Dispose();
            StartPortal();
        }

        private void StartPortal()
        {
            _portal = Process.Start(new ProcessStartInfo("dotnet", Quote(Output("stubs/Portal", "Portal.dll")) + " --Port " + Port + " --StateFile " + Quote(_state) + " --CaFile " + Quote(_ca)) { RedirectStandardOutput = true, UseShellExecute = false });
            _portal.OutputDataReceived += (s, e) => { };
            _portal.BeginOutputReadLine();
            for (int i = 0; i < 300 && Portal("/_recorded") == null; i++)
            {
                Thread.Sleep(100);
            }
        }

        public int Port { get; private set; }

        /// <summary>
        /// A new isolated-storage folder: a machine where the program never ran.
        /// </summary>
        public static string NewMachine()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lanbevik-host-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the program with the given arguments and typed lines; returns all it printed.
        /// </summary>
        public string Run(string machine, string arguments, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Quote(Output("stubs/Silverlight/Launcher", "Launcher.dll")) + " " +
                Quote(Output("Zaldalin.Lanbevik.Playerapp.Host", "Zaldalin.Lanbevik.Playerapp.Host.dll")) + " " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = machine
            };
            start.Environment["HTTP_PROXY"] = "http://127.0.0.1:" + Port;
            start.Environment["HTTPS_PROXY"] = "http://127.0.0.1:" + Port;
            start.Environment["NO_PROXY"] = "127.0.0.1,localhost";
            start.Environment["SSL_CERT_FILE"] = _ca;
            start.Environment["SILVERLIGHT_ISOSTORE"] = machine;
            start.Environment["HOME"] = machine;
            start.Environment["TMPDIR"] = machine;
            using (var program = Process.Start(start))
            {
                var error = program.StandardError.ReadToEndAsync();
                var output = program.StandardOutput.ReadToEndAsync();
                foreach (var line in lines)
                {
                    program.StandardInput.WriteLine(line);
                }
                program.StandardInput.WriteLine("quit");
                program.StandardInput.Close();
                Assert.True(program.WaitForExit(120000), "the program did not end");
                return output.Result + error.Result;
            }
        }

        /// <summary>
        /// What the portal stand-in answers at the path (its record of requests is at /_recorded), or null.
        /// </summary>
        public string Portal(string path)
        {
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { UseProxy = true, Proxy = new WebProxy("http://127.0.0.1:" + Port) }))
                {
                    return client.GetStringAsync("http://portal.example" + path).Result;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Output(string project, string file)
        {
            return Path.Combine(Root, project, "bin", Config, "net10.0", file);
        }

        private static string Quote(string path)
        {
            return "\"" + path + "\"";
        }

        public void Dispose()
        {
            _portal.Kill();
            _portal.Dispose();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
