using System;
using System.Net.NetworkInformation;
using System.Reflection;

namespace VirtualRouterClient
{
    /// <summary>
    /// Helpers for the local network interfaces and the peers' "P2P-" + computer name networks.
    /// </summary>
    public static class Wifi
    {
        private const string P2P_PREFIX = "P2P-";

        // The name of the local network interface with that id, "" when there is none.
        public static string GetInterfaceName(Guid interfaceGuid)
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                Guid id;
                if (Guid.TryParse(ni.Id, out id) && id == interfaceGuid)
                    return ni.Name;
            }
            return "";
        }

        public static bool IsRemoteComputerAccessible(string ipAddress)
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    return pingSender.Send(ipAddress, 1000).Status == IPStatus.Success;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.Message);
                return false;
            }
        }

        public static bool IsPrefixP2P(string ssid)
        {
            return ssid.StartsWith(P2P_PREFIX, StringComparison.Ordinal);
        }

        // The computer name of a peer's network, "" when the SSID is not a peer's.
        public static string RemovePrefixP2P(string ssid)
        {
            return IsPrefixP2P(ssid) ? ssid.Substring(P2P_PREFIX.Length) : "";
        }
    }
}
