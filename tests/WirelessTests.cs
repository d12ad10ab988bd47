using System;
using System.IO;
using System.Linq;
using NativeWifi;
using VirtualRouterClient;
using Xunit;

namespace Tests
{
    public class WirelessTests
    {
        /// <summary>
        /// Writes a fresh temp file and points the variable at it. The interface returned is static
        /// in the stub and shared by every WlanClient, so profiles set in one test stay visible in
        /// later ones.
        /// </summary>
        private static WlanClient.WlanInterface SetAir(params string[] networks)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, networks);
            Environment.SetEnvironmentVariable(WlanClient.AIR_FILE_VARIABLE, path);
            return new WlanClient().Interfaces[0];
        }

        [Fact]
        public void GetWifiInfoGivesOneRowPerNetworkInTheListOrder()
        {
            // The second line gives a channel as its optional fourth field, and the first has
            // none.
            SetAir("HomeNet\t80\tRSNA_PSK", "P2P-PEER\t60\tRSNA_PSK\t11");

            WirelessLanData[] rows = new InterfaceService().GetWifiInfo().Cast<WirelessLanData>().ToArray();

            Assert.Equal(new[] { "HomeNet", "P2P-PEER" }, rows.Select(row => row.serviceSetId));
            // A row's ToString is expected to give its SSID.
            Assert.Equal("P2P-PEER", rows[1].ToString());
        }

        [Fact]
        public void ProfileForAPeerHoldsItsNetworkAndIsFoundOnceSet()
        {
            WlanClient.WlanInterface wlanIface = SetAir("P2P-PEER\t60\tRSNA_PSK");
            WirelessProfile wifiProfile = new WirelessProfile();

            // The hex form is passed alongside the plain name, and both are expected in the XML,
            // with RSNA_PSK written as WPA2PSK authentication.
            string profileXml = wifiProfile.CreateWirelessProfile("P2P-PEER", "0a41", WiFiScanerWindow.WLAN_PASSPHRASE, Wlan.Dot11AuthAlgorithm.RSNA_PSK);

            Assert.Contains("<name>P2P-PEER</name>", profileXml);
            Assert.Contains("<hex>0a41</hex>", profileXml);
            Assert.Contains("<keyMaterial>" + WiFiScanerWindow.WLAN_PASSPHRASE + "</keyMaterial>", profileXml);
            Assert.Contains("<authentication>WPA2PSK</authentication>", profileXml);
            Assert.False(wifiProfile.isProfileExist(wlanIface, "P2P-PEER"));
            Assert.Equal(Wlan.WlanReasonCode.Success, wlanIface.SetProfile(Wlan.WlanProfileFlags.AllUser, profileXml, true));
            Assert.True(wifiProfile.isProfileExist(wlanIface, "P2P-PEER"));
            Assert.False(wifiProfile.isProfileExist(wlanIface, "P2P-OTHER"));
        }

        [Fact]
        public void NoProfileIsMadeForANetworkWithoutAPassphrase()
        {
            // An open network is expected to give an empty string instead of a profile.
            Assert.Equal("", new WirelessProfile().CreateWirelessProfile("Cafe", "43616665", WiFiScanerWindow.WLAN_PASSPHRASE, Wlan.Dot11AuthAlgorithm.IEEE80211_Open));
        }

        [Fact]
        public void PeerNetworksAreThoseWithTheP2PPrefix()
        {
            Assert.True(Wifi.IsPrefixP2P("P2P-DESKTOP"));
            // The prefix has to start the SSID, and RemovePrefixP2P gives "" for a name without
            // it.
            Assert.False(Wifi.IsPrefixP2P("HomeNet-P2P-"));
            Assert.Equal("DESKTOP", Wifi.RemovePrefixP2P("P2P-DESKTOP"));
            Assert.Equal("", Wifi.RemovePrefixP2P("HomeNet"));
        }
    }
}
