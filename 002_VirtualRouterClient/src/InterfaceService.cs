using System.Collections;
using System.Collections.Generic;
using System.Text;
using NativeWifi;

namespace VirtualRouterClient
{
    /// <summary>
    /// Reads the available wireless networks for the window's list.
    /// </summary>
    public class InterfaceService
    {
        // One entry a network, in the order of GetAvailableNetworkList(0): the window finds a
        // dropped row's network again by its SSID.
        public IEnumerable GetWifiInfo()
        {
            List<WirelessLanData> wifiInfo = new List<WirelessLanData>();
            WlanClient wlanClient = new WlanClient();
            foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
            {
                foreach (Wlan.WlanAvailableNetwork network in wlanIface.GetAvailableNetworkList(0))
                {
                    wifiInfo.Add(new WirelessLanData(Encoding.ASCII.GetString(network.dot11Ssid.SSID, 0, (int)network.dot11Ssid.SSIDLength)));
                }
            }
            return wifiInfo;
        }
    }
}
