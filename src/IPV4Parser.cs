using System.Net;

namespace SystemTrayApp
{
    static class IPV4Parser
    {
        /// <summary>
        /// TryParse also accepts IPv6 and short forms, so "1" parses as 0.0.0.1.
        /// </summary>
        static bool ISValidIP(string ipAddr) {
            if (string.IsNullOrEmpty(ipAddr)) {
                return false;
            }
            IPAddress parsedIP;
            if(IPAddress.TryParse(ipAddr, out parsedIP)) {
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
