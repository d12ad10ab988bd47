// Stand-in for the types of the NativeWifi library (managed wrapper of Windows' Native Wifi API),
// which no package registry serves: only the members that Wi-Fi Share uses. See WlanClient.cs.
using System;

namespace NativeWifi
{
    public static class Wlan
    {
        public enum WlanNotificationSource
        {
            ACM = 0x08,
            MSM = 0x10
        }

        public enum WlanNotificationCodeAcm
        {
            ScanComplete = 7
        }

        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;

            public object NotificationCode
            {
                get
                {
                    // An MSM code comes back here as a plain int, unlike the NativeWifi library,
                    // which casts it to its WlanNotificationCodeMsm enum; in this stub only ACM
                    // codes become an enum.
                    if (notificationSource == WlanNotificationSource.ACM)
                        return (WlanNotificationCodeAcm)notificationCode;
                    return notificationCode;
                }
            }
        }

        public struct WlanConnectionNotificationData
        {
            public string profileName;
        }

        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            Disconnected = 4
        }

        public enum WlanReasonCode
        {
            Success = 0,
            InvalidProfileSchema = 0x80000 + 2
        }

        public enum WlanConnectionMode
        {
            Profile = 0
        }

        public enum Dot11BssType
        {
            Infrastructure = 1,
            Any = 3
        }

        public enum Dot11OperationMode : uint
        {
            ExtensibleStation = 0x00000001
        }

        public enum Dot11AuthAlgorithm : uint
        {
            IEEE80211_Open = 1,
            IEEE80211_SharedKey = 2,
            WPA = 3,
            WPA_PSK = 4,
            WPA_None = 5,
            RSNA = 6,
            RSNA_PSK = 7
        }

        [Flags]
        public enum WlanAvailableNetworkFlags
        {
            Connected = 0x00000001,
            HasProfile = 0x00000002
        }

        [Flags]
        public enum WlanProfileFlags
        {
            AllUser = 0
        }

        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public WlanAvailableNetworkFlags flags;
            public uint wlanSignalQuality;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
        }

        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public uint wlanSignalQuality;
        }

        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public WlanConnectionMode wlanConnectionMode;
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
        }

        public struct WlanProfileInfo
        {
            public string profileName;
        }

        public struct WlanRadioState
        {
            public int numberofItems;
        }
    }
}
