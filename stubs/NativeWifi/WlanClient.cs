// Stand-in for WlanClient of the NativeWifi library (managed wrapper of Windows' Native Wifi API),
// which no package registry serves, over a Wi-Fi adapter that this machine lacks. It simulates one
// wireless interface, named after a real local network interface so that its IP address can be
// looked up. The networks in the air around it are read, at each call, from the plain text file
// that the environment variable WLAN_STUB_AIR names, one network a line, tab-separated:
//     SSID    signal quality (0-100)    Wlan.Dot11AuthAlgorithm name    [channel]
// Profiles are kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NativeWifi
{
    /// <summary>
    /// Answers the wrapper's interface queries without any radio. ConnectSynchronously succeeds
    /// only when the SSID of a stored profile appears in the air file, and GetAvailableNetworkList
    /// marks each listed network by a matching profile and by the current connection.
    /// </summary>
    public class WlanClient
    {
        public const string AIR_FILE_VARIABLE = "WLAN_STUB_AIR";

        // Like the adapter, the simulated interface is one for the whole process.
        private static readonly WlanInterface _interface = new WlanInterface();

        public WlanInterface[] Interfaces
        {
            get { return new WlanInterface[] { _interface }; }
        }

        public class WlanInterface
        {
            public delegate void WlanNotificationEventHandler(Wlan.WlanNotificationData notifyData);

            public event WlanNotificationEventHandler WlanNotification;

            private readonly NetworkInterface _networkInterface;
            private readonly Dictionary<string, string> _profiles = new Dictionary<string, string>();
            private Wlan.WlanInterfaceState _state = Wlan.WlanInterfaceState.Disconnected;
            private Wlan.WlanConnectionAttributes _connection;
            private int _channel;

            internal WlanInterface()
            {
                NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
                _networkInterface = nis.FirstOrDefault(ni => ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.OperationalStatus == OperationalStatus.Up) ?? nis.First();
            }

            public string InterfaceName
            {
                get { return _networkInterface.Name; }
            }

            public Guid InterfaceGuid
            {
                get
                {
                    Guid id;
                    Guid.TryParse(_networkInterface.Id, out id);
                    return id;
                }
            }

            public NetworkInterface NetworkInterface
            {
                get { return _networkInterface; }
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { return _state; }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get { return _connection; }
            }

            public int Channel
            {
                get { return _channel; }
            }

            public int RSSI
            {
                // RSSI is derived from the connected network's signal quality instead of being
                // read from the driver as in the library: quality 80 gives 80 / 2 - 100 = -60.
                get { return (int)_connection.wlanAssociationAttributes.wlanSignalQuality / 2 - 100; }
            }

            public Wlan.Dot11BssType BssType
            {
                get { return Wlan.Dot11BssType.Infrastructure; }
            }

            public bool Autoconf
            {
                get { return true; }
            }

            public Wlan.Dot11OperationMode CurrentOperationMode
            {
                get { return Wlan.Dot11OperationMode.ExtensibleStation; }
            }

            public Wlan.WlanRadioState RadioState
            {
                get { return new Wlan.WlanRadioState { numberofItems = 1 }; }
            }

            public void Scan()
            {
                // Raises ScanComplete at once on the calling thread, whereas the library's scan
                // only asks for one and its notification arrives later.
                WlanNotification?.Invoke(new Wlan.WlanNotificationData { notificationSource = Wlan.WlanNotificationSource.ACM, notificationCode = (int)Wlan.WlanNotificationCodeAcm.ScanComplete, interfaceGuid = InterfaceGuid });
            }

            /// <summary>
            /// The flags argument is ignored here, while the library passes it to the native call.
            /// </summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(int flags)
            {
                return ReadAir().Select(fields =>
                {
                    Wlan.WlanAvailableNetwork network = new Wlan.WlanAvailableNetwork();
                    network.dot11Ssid = ToDot11Ssid(fields[0]);
                    network.wlanSignalQuality = uint.Parse(fields[1]);
                    network.dot11DefaultAuthAlgorithm = (Wlan.Dot11AuthAlgorithm)Enum.Parse(typeof(Wlan.Dot11AuthAlgorithm), fields[2]);
                    network.profileName = _profiles.Keys.FirstOrDefault(name => ProfileSsid(_profiles[name]) == fields[0]) ?? "";
                    if (network.profileName.Length > 0)
                        network.flags |= Wlan.WlanAvailableNetworkFlags.HasProfile;
                    if (_state == Wlan.WlanInterfaceState.Connected && network.profileName == _connection.profileName)
                        network.flags |= Wlan.WlanAvailableNetworkFlags.Connected;
                    return network;
                }).ToArray();
            }

            public Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                string name;
                try
                {
                    name = XDocument.Parse(profileXml).Root.Elements().First(e => e.Name.LocalName == "name").Value;
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
                {
                    return Wlan.WlanReasonCode.InvalidProfileSchema;
                }
                if (overwrite || !_profiles.ContainsKey(name))
                    _profiles[name] = profileXml;
                return Wlan.WlanReasonCode.Success;
            }

            public Wlan.WlanProfileInfo[] GetProfiles()
            {
                return _profiles.Keys.Select(name => new Wlan.WlanProfileInfo { profileName = name }).ToArray();
            }

            public string GetProfileXml(string profileName)
            {
                string profileXml;
                // An unknown profile name gives "" in this stub, whereas the library throws.
                return _profiles.TryGetValue(profileName, out profileXml) ? profileXml : "";
            }

            public void DeleteProfile(string profileName)
            {
                _profiles.Remove(profileName);
                // Deleting the profile in use ends the connection.
                if (_state == Wlan.WlanInterfaceState.Connected && _connection.profileName == profileName)
                    _state = Wlan.WlanInterfaceState.Disconnected;
            }

            /// <summary>
            /// connectTimeout and bssType are ignored, and nothing waits: the result depends only
            /// on the stored profile and the air file.
            /// </summary>
            public bool ConnectSynchronously(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, int connectTimeout)
            {
                string profileXml;
                string[] fields = null;
                if (_profiles.TryGetValue(profile, out profileXml))
                    fields = ReadAir().FirstOrDefault(f => f[0] == ProfileSsid(profileXml));
                if (fields == null)
                {
                    _state = Wlan.WlanInterfaceState.Disconnected;
                    return false;
                }

                _connection = new Wlan.WlanConnectionAttributes();
                _connection.isState = Wlan.WlanInterfaceState.Connected;
                _connection.wlanConnectionMode = connectionMode;
                _connection.profileName = profile;
                _connection.wlanAssociationAttributes.dot11Ssid = ToDot11Ssid(fields[0]);
                _connection.wlanAssociationAttributes.wlanSignalQuality = uint.Parse(fields[1]);
                _channel = fields.Length > 3 ? int.Parse(fields[3]) : 0;
                _state = Wlan.WlanInterfaceState.Connected;
                return true;
            }

            private static List<string[]> ReadAir()
            {
                string path = Environment.GetEnvironmentVariable(AIR_FILE_VARIABLE);
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                    return new List<string[]>();
                return File.ReadAllLines(path).Select(line => line.Split('\t')).Where(fields => fields.Length >= 3).ToList();
            }

            private static string ProfileSsid(string profileXml)
            {
                XElement name = XDocument.Parse(profileXml).Descendants().Where(e => e.Name.LocalName == "SSID").Elements().FirstOrDefault(e => e.Name.LocalName == "name");
                return name == null ? "" : name.Value;
            }

            private static Wlan.Dot11Ssid ToDot11Ssid(string ssid)
            {
                Wlan.Dot11Ssid dot11Ssid = new Wlan.Dot11Ssid();
                dot11Ssid.SSID = new byte[32];
                dot11Ssid.SSIDLength = (uint)Encoding.ASCII.GetBytes(ssid, 0, ssid.Length, dot11Ssid.SSID, 0);
                return dot11Ssid;
            }
        }
    }
}
