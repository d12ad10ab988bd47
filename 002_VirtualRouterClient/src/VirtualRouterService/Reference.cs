// The client of the router service, a Windows service outside this source that runs the hosted
// network. Its endpoint is set in App.config. The stand-in stubs/VirtualRouterHost links this file
// and serves the same contract.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace VirtualRouterClient.VirtualRouterService
{
    [DataContract]
    public class SharableConnection
    {
        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class ConnectedPeer
    {
        // Twelve hex digits with no separators, as PhysicalAddress.ToString() writes them.
        // WiFiScanerWindow.UpdateDisplay compares it, upper-cased, with the MAC that a sender
        // announces, so ClientMech writes the sender's MAC in this form, in upper case.
        [DataMember]
        public string MacAddress { get; set; }
    }

    [ServiceContract(ConfigurationName = "VirtualRouterService.IVirtualRouterHost")]
    public interface IVirtualRouterHost
    {
        [OperationContract]
        bool IsStarted();

        [OperationContract]
        bool Start(SharableConnection sharedConnection);

        [OperationContract]
        bool Stop();

        [OperationContract]
        bool SetConnectionSettings(string ssid, int maxPeerCount);

        [OperationContract]
        bool SetPassword(string password);

        [OperationContract]
        SharableConnection[] GetSharableConnections();

        [OperationContract]
        ConnectedPeer[] GetConnectedPeers();
    }

    public partial class VirtualRouterHostClient : ClientBase<IVirtualRouterHost>, IVirtualRouterHost
    {
        public bool IsStarted()
        {
            return Channel.IsStarted();
        }

        public bool Start(SharableConnection sharedConnection)
        {
            return Channel.Start(sharedConnection);
        }

        public bool Stop()
        {
            return Channel.Stop();
        }

        public bool SetConnectionSettings(string ssid, int maxPeerCount)
        {
            return Channel.SetConnectionSettings(ssid, maxPeerCount);
        }

        public bool SetPassword(string password)
        {
            return Channel.SetPassword(password);
        }

        public SharableConnection[] GetSharableConnections()
        {
            return Channel.GetSharableConnections();
        }

        public ConnectedPeer[] GetConnectedPeers()
        {
            return Channel.GetConnectedPeers();
        }
    }
}
