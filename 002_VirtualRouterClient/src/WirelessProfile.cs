/*
 * Handles WLAN profiles as XML in the Windows WLAN profile schema. isProfileExist parses each
 * stored profile of an interface and looks for the SSID in it. CreateWirelessProfile builds the
 * XML of a WPA2-personal network from an SSID, its hex form and a passphrase.
 */
using System.Linq;
using System.Xml.Linq;
using NativeWifi;

namespace VirtualRouterClient
{
    /// <summary>
    /// The WLAN profiles with which the window joins a peer's network.
    /// </summary>
    public class WirelessProfile
    {
        /// <summary>
        /// Every lookup and every created element needs this namespace; without it Descendants
        /// would find nothing in a stored profile.
        /// </summary>
        private static readonly XNamespace WLAN_PROFILE_NAMESPACE = "http://www.microsoft.com/networking/WLAN/profile/v1";

        public bool isProfileExist(WlanClient.WlanInterface wlanIface, string ssid)
        {
            // Matches on the SSID name inside each profile, not on the profile's name, so a
            // profile saved under another name still counts. Any stops at the first match, so
            // profiles are fetched and parsed only until then. An interface with no profiles gives
            // false.
            return wlanIface.GetProfiles().Any(profileInfo =>
                XDocument.Parse(wlanIface.GetProfileXml(profileInfo.profileName)).Descendants(WLAN_PROFILE_NAMESPACE + "SSID")
                    .Elements(WLAN_PROFILE_NAMESPACE + "name").Any(name => name.Value == ssid));
        }

        // Only WPA2-personal, the security of the peers' hosted networks, can be joined with a
        // passphrase; for any other algorithm the profile is empty.
        public string CreateWirelessProfile(string ssid, string hexSsid, string password, Wlan.Dot11AuthAlgorithm authAlgorithm)
        {
            if (authAlgorithm != Wlan.Dot11AuthAlgorithm.RSNA_PSK)
                return "";

            XNamespace ns = WLAN_PROFILE_NAMESPACE;
            // The profile is named after the SSID itself. The manual connectionMode means Windows
            // joins this network only when asked. Because protected is false, keyMaterial carries
            // the passphrase as given.
            XElement profile = new XElement(ns + "WLANProfile",
                new XElement(ns + "name", ssid),
                new XElement(ns + "SSIDConfig",
                    new XElement(ns + "SSID",
                        new XElement(ns + "hex", hexSsid),
                        new XElement(ns + "name", ssid))),
                new XElement(ns + "connectionType", "ESS"),
                new XElement(ns + "connectionMode", "manual"),
                new XElement(ns + "MSM",
                    new XElement(ns + "security",
                        new XElement(ns + "authEncryption",
                            new XElement(ns + "authentication", "WPA2PSK"),
                            new XElement(ns + "encryption", "AES"),
                            new XElement(ns + "useOneX", "false")),
                        new XElement(ns + "sharedKey",
                            new XElement(ns + "keyType", "passPhrase"),
                            new XElement(ns + "protected", "false"),
                            new XElement(ns + "keyMaterial", password)))));
            return profile.ToString();
        }
    }
}
