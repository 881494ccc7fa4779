using System.Linq;
using System.Net.NetworkInformation;

namespace Ralleria.VOCALOID.VCSLib
{
    public static class VCSHardware
    {
        /// <summary>
        /// The hardware address sent with activation and content requests: that of the first
        /// working network interface that is not the loopback, as hex digits (e.g.
        /// "001122AABBCC"); empty when there is none.
        /// </summary>
        public static string MacAddress()
        {
            try
            {
                var nic = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .FirstOrDefault(address => !string.IsNullOrEmpty(address));
                return nic ?? string.Empty;
            }
            catch (NetworkInformationException)
            {
                return string.Empty;
            }
        }
    }
}
