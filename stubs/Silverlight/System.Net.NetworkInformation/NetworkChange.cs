// Stand-in for the Silverlight runtime (System.Net.NetworkInformation): the network is this machine's
// own, except that the launcher (command "network off|on") can switch it off and back on; each switch
// raises NetworkAddressChanged on the UI dispatcher.
using System.Reflection;
using System.Windows.Threading;

namespace System.Net.NetworkInformation
{
    public delegate void NetworkAddressChangedEventHandler(object sender, EventArgs e);

    public abstract class NetworkChange
    {
        public static event NetworkAddressChangedEventHandler NetworkAddressChanged;

        /// <summary>
        /// Switches the network off or back on, as a cable pulled and plugged in again.
        /// </summary>
        internal static void Switch(bool on)
        {
            NetworkInterface.SwitchedOff = !on;
            Dispatcher.Current.BeginInvoke(new Action(() => NetworkAddressChanged?.Invoke(null, EventArgs.Empty)));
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
