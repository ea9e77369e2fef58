// Stand-in for the Silverlight runtime (System.Net.NetworkInformation): the network is this machine's
// own, except that the launcher (command "network off|on") can switch it off and back on; each switch
// raises NetworkAddressChanged on the UI dispatcher. The process reaches its proxy (HTTP_PROXY) through
// a relay on the loopback that the launcher lays at start, so while the network is off every request
// of the program (WebClient, HttpWebRequest, the web browser's and the media's) fails as on a lost
// network: the connections open through the relay are cut and new ones are refused.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace System.Net.NetworkInformation
{
    public delegate void NetworkAddressChangedEventHandler(object sender, EventArgs e);

    public abstract class NetworkChange
    {
        private static readonly List<Socket> _open = new List<Socket>();

        public static event NetworkAddressChangedEventHandler NetworkAddressChanged;

        /// <summary>
        /// Switches the network off or back on, as a cable pulled and plugged in again.
        /// </summary>
        internal static void Switch(bool on)
        {
            lock (_open)
            {
                NetworkInterface.SwitchedOff = !on;
                if (!on)
                {
                    _open.ForEach(s => s.Close(0));
                    _open.Clear();
                }
            }
            Dispatcher.Current.BeginInvoke(new Action(() => NetworkAddressChanged?.Invoke(null, EventArgs.Empty)));
        }

        /// <summary>
        /// Puts the relay between the process and its proxy, when HTTP_PROXY names one: requests
        /// made after this go through it, and those the proxy setting bypasses go direct as before.
        /// </summary>
        internal static void Lay()
        {
            var proxy = Environment.GetEnvironmentVariable("HTTP_PROXY") ?? Environment.GetEnvironmentVariable("http_proxy");
            if (string.IsNullOrEmpty(proxy))
            {
                return;
            }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HttpClient.DefaultProxy = new Relay(HttpClient.DefaultProxy, new Uri("http://" + listener.LocalEndpoint));
            Task.Run(async () =>
            {
                while (true)
                {
                    Pass(await listener.AcceptSocketAsync(), new Uri(proxy));
                }
            });
        }

        /// <summary>
        /// Passes one connection of the program on to the proxy, both ways, until either side ends
        /// it or the network is switched off.
        /// </summary>
        private static async void Pass(Socket program, Uri proxy)
        {
            var network = new Socket(SocketType.Stream, ProtocolType.Tcp);
            lock (_open)
            {
                if (NetworkInterface.SwitchedOff)
                {
                    program.Close(0);
                    network.Dispose();
                    return;
                }
                _open.Add(program);
                _open.Add(network);
            }
            try
            {
                await network.ConnectAsync(proxy.Host, proxy.Port);
                using (var toProgram = new NetworkStream(program))
                using (var toNetwork = new NetworkStream(network))
                {
                    await Task.WhenAny(toProgram.CopyToAsync(toNetwork), toNetwork.CopyToAsync(toProgram));
                }
            }
            catch (Exception)
            {
            }
            lock (_open)
            {
                _open.Remove(program);
                _open.Remove(network);
            }
            program.Dispose();
            network.Dispose();
        }

        /// <summary>
        /// The proxy setting with the relay in the proxy's place.
        /// </summary>
        private sealed class Relay : IWebProxy
        {
            private readonly IWebProxy _setting;
            private readonly Uri _address;

            public Relay(IWebProxy setting, Uri address)
            {
                _setting = setting;
                _address = address;
            }

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination)
            {
                return _address;
            }

            public bool IsBypassed(Uri host)
            {
                return _setting.IsBypassed(host);
            }
        }
    }

    public abstract class NetworkInterface
    {
        internal static bool SwitchedOff { get; set; }

        /// <summary>
        /// .NET's answer for this machine, unless the network has been switched off.
        /// </summary>
        public static bool GetIsNetworkAvailable()
        {
            var real = Type.GetType("System.Net.NetworkInformation.NetworkInterface, System.Net.NetworkInformation");
            return !SwitchedOff && (bool)real.GetMethod("GetIsNetworkAvailable", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
        }
    }
}
