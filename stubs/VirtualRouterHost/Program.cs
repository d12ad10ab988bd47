// A stand-in for the router service, the Windows service that runs the hosted network for
// Wi-Fi Share. There is no Wi-Fi adapter behind it: it keeps the SSID and password it is given,
// lists this computer's network connections to share, counts the hosted network as started or
// stopped, and never has connected peers. It serves the contract of
// 002_VirtualRouterClient/src/VirtualRouterService/Reference.cs at the address that Wi-Fi Share's
// App.config names, and writes each call to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using VirtualRouterClient.VirtualRouterService;

namespace VirtualRouterHost
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class VirtualRouterHostService : IVirtualRouterHost
    {
        private string ssid;
        private string password;
        private int maxPeerCount;
        private SharableConnection startedOn;

        public bool IsStarted()
        {
            Console.WriteLine("IsStarted: {0}", startedOn != null);
            return startedOn != null;
        }

        public bool Start(SharableConnection sharedConnection)
        {
            SharableConnection connection = sharedConnection == null ? null :
                ListSharableConnections().FirstOrDefault(c => c.Guid == sharedConnection.Guid);
            bool started = !string.IsNullOrEmpty(ssid) && connection != null;
            if (started)
            {
                startedOn = connection;
            }
            Console.WriteLine("Start on {0}: {1}", connection == null ? "an unknown connection" : connection.Name, started);
            return started;
        }

        public bool Stop()
        {
            startedOn = null;
            Console.WriteLine("Stop");
            return true;
        }

        public bool SetConnectionSettings(string ssid, int maxPeerCount)
        {
            this.ssid = ssid;
            this.maxPeerCount = maxPeerCount;
            Console.WriteLine("SetConnectionSettings: SSID {0}, at most {1} peers", ssid, maxPeerCount);
            return true;
        }

        public bool SetPassword(string password)
        {
            this.password = password;
            Console.WriteLine("SetPassword");
            return true;
        }

        public SharableConnection[] GetSharableConnections()
        {
            SharableConnection[] connections = ListSharableConnections().ToArray();
            Console.WriteLine("GetSharableConnections: {0}", string.Join(", ", connections.Select(c => c.Name)));
            return connections;
        }

        public ConnectedPeer[] GetConnectedPeers()
        {
            Console.WriteLine("GetConnectedPeers: none");
            return new ConnectedPeer[0];
        }

        // Sharing no connection first, then each local interface that is up, is not loopback and
        // has a GUID for its Id.
        private static IEnumerable<SharableConnection> ListSharableConnections()
        {
            yield return new SharableConnection { Guid = Guid.Empty, Name = "(no connection)" };
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                Guid id;
                if (ni.OperationalStatus == OperationalStatus.Up &&
                    ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    Guid.TryParse(ni.Id, out id))
                {
                    yield return new SharableConnection { Guid = id, Name = ni.Name };
                }
            }
        }
    }

    public static class Program
    {
        private const string Address = "net.pipe://localhost/VirtualRouterHost";

        public static void Main()
        {
            using (ServiceHost host = new ServiceHost(new VirtualRouterHostService()))
            {
                host.AddServiceEndpoint(typeof(IVirtualRouterHost), new NetNamedPipeBinding(), Address);
                host.Open();
                Console.WriteLine("Router service stand-in at {0}. Press Enter to stop.", Address);
                Console.ReadLine();
            }
        }
    }
}
