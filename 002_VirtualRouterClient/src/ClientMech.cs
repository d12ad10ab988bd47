using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using AirSmartInstall;
using VirtualRouterClient.Properties;

namespace VirtualRouterClient
{
    public enum ClientMechState
    {
        CMS_DISCONNECTED,   // not connected to the peer
        CMS_CONNECTED,      // connected, nothing asked yet
        CMS_WAITING,        // the request went out, the peer's user has not answered
        CMS_OPENED,         // allowed: the files are being copied
        CMS_CLOSED          // done, refused, or the connection was lost
    }

    /// <summary>
    /// Sends files to a peer: asks its permission over TCP (see ClientClassEx for the exchange),
    /// then copies the files into the peer's share.
    /// </summary>
    public class ClientMech
    {
        private TcpClient _client;
        private StreamWriter _writer;
        private string _ipAddress = "";
        private volatile ClientMechState _state = ClientMechState.CMS_DISCONNECTED;

        // 0 once connected, non-zero when the peer can't be reached.
        public int Connect(string ipAddress, int port)
        {
            _client = new TcpClient();
            try
            {
                _client.Connect(ipAddress, port);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.Message);
                _client.Close();
                return -1;
            }
            _ipAddress = ipAddress;
            _state = ClientMechState.CMS_CONNECTED;
            return 0;
        }

        // Sends the request and returns once it went out; the answer is awaited and the files
        // are copied on a thread of its own, whose progress CheckUploadStatus gives.
        public bool StartAsynUploadFile(StringCollection files, string shareFolder)
        {
            string[] fileList = new string[files.Count];
            files.CopyTo(fileList, 0);
            try
            {
                _writer = new StreamWriter(_client.GetStream(), new UTF8Encoding(false));
                _writer.NewLine = "\n";
                _writer.WriteLine(RetrieveMacAddress());
                _writer.WriteLine(Settings.Default.P2P_SSID);
                foreach (string file in fileList)
                {
                    _writer.WriteLine(Path.GetFileName(file));
                }
                _writer.WriteLine();
                _writer.Flush();
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.Message);
                return false;
            }

            _state = ClientMechState.CMS_WAITING;
            Thread thread = new Thread(() => UploadFiles(fileList, shareFolder));
            thread.IsBackground = true;
            thread.Start();
            return true;
        }

        public ClientMechState CheckUploadStatus()
        {
            return _state;
        }

        public void StopAsynUploadFile()
        {
            _client.Close();
        }

        private void UploadFiles(string[] files, string shareFolder)
        {
            try
            {
                StreamReader reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
                if (reader.ReadLine() == ClientClassEx.ALLOW_SENDING_FILE)
                {
                    _state = ClientMechState.CMS_OPENED;
                    // Signs in to the peer's share as the user that AirSmartInstall created there.
                    NetApi.NetApi_NetUseAdd(_ipAddress);
                    foreach (string file in files)
                    {
                        File.Copy(file, @"\\" + _ipAddress + @"\" + shareFolder + @"\" + Path.GetFileName(file), true);
                    }
                    _writer.WriteLine(ClientClassEx.END_SENDING_FILE);
                    _writer.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.Message);
            }
            _state = ClientMechState.CMS_CLOSED;
        }

        // The MAC of the adapter that carries the connection, in the form of the router
        // service's ConnectedPeer.MacAddress.
        private string RetrieveMacAddress()
        {
            IPAddress localAddress = ((IPEndPoint)_client.Client.LocalEndPoint).Address;
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation uni in ni.GetIPProperties().UnicastAddresses)
                {
                    if (uni.Address.Equals(localAddress))
                        return ni.GetPhysicalAddress().ToString().ToUpperInvariant();
                }
            }
            return "";
        }
    }
}
