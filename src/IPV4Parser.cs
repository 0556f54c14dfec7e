using System.Net;
using System.Net.Sockets;

namespace SystemTrayApp
{
    static class IPV4Parser
    {
        /// <summary>
        /// Only the dotted form with four parts: TryParse alone also accepts IPv6 and short forms
        /// such as "1" (0.0.0.1).
        /// </summary>
        static bool ISValidIP(string ipAddr) {
            if (string.IsNullOrEmpty(ipAddr)) {
                return false;
            }
            IPAddress parsedIP;
            if(IPAddress.TryParse(ipAddr, out parsedIP) && parsedIP.AddressFamily == AddressFamily.InterNetwork && ipAddr.Split('.').Length == 4) {
                return true;
            }else{
                return false;
            }
        }
        public static IPAddress parseIPV4(string ipAddr) {
            if(ISValidIP(ipAddr)) {
                // Parses a second time after the check; null means empty or invalid input.
                return IPAddress.Parse(ipAddr);
            }else{
                return null;
            }
        }
    }
}
