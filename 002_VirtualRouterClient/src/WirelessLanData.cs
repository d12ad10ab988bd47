namespace VirtualRouterClient
{
    /// <summary>
    /// One available wireless network, a row of the window's list.
    /// </summary>
    public class WirelessLanData
    {
        public WirelessLanData(string ssid)
        {
            serviceSetId = ssid;
        }

        public string serviceSetId { get; private set; }

        public override string ToString()
        {
            return serviceSetId;
        }
    }
}
