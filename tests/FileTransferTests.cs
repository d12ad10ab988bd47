/*
 * Drives the file transfer classes over loopback TCP. A ClientMech sender talks to a bare
 * TcpListener that plays the peer, and a ClientClassEx receiver is fed by a raw TcpClient that
 * plays the sender. The tests read and write the line-based protocol directly, which pins down its
 * wire format. The other side changes state in the background, so the tests poll it through
 * WaitFor.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VirtualRouterClient;
using VirtualRouterClient.Properties;
using Xunit;

namespace Tests
{
    public class FileTransferTests
    {
        /// <summary>
        /// Polls up to 50 times with 100 ms sleeps, about five seconds in all, and returns the
        /// condition's last value, so a timeout shows as false.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void SenderAsksWithItsMacSsidAndFilesAndStopsWhenRefused()
        {
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            Settings.Default.P2P_SSID = "P2P-SENDER";
            ClientMech sender = new ClientMech();

            Assert.Equal(0, sender.Connect("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port));
            using (TcpClient connection = peer.AcceptTcpClient())
            {
                Assert.True(sender.StartAsynUploadFile(new StringCollection { Path.Combine("docs", "a.txt"), Path.Combine("docs", "b.txt") }, WiFiScanerWindow.WLAN_SHARE_FOLDER));
                StreamReader reader = new StreamReader(connection.GetStream(), Encoding.UTF8);
                // The request's first line is expected to be the MAC of the loopback interface,
                // the one this connection runs over.
                string loopbackMac = NetworkInterface.GetAllNetworkInterfaces().First(ni => ni.NetworkInterfaceType == NetworkInterfaceType.Loopback).GetPhysicalAddress().ToString();

                // The request is the MAC, the SSID from settings, each file name without its
                // folder, and an empty line that ends it.
                Assert.Equal(new[] { loopbackMac, "P2P-SENDER", "a.txt", "b.txt", "" }, Enumerable.Range(0, 5).Select(i => reader.ReadLine()));
                Assert.Equal(ClientMechState.CMS_WAITING, sender.CheckUploadStatus());

                byte[] answer = Encoding.UTF8.GetBytes(ClientClassEx.DISALLOW_SENDING_FILE + "\n");
                connection.GetStream().Write(answer, 0, answer.Length);
                Assert.True(WaitFor(() => sender.CheckUploadStatus() == ClientMechState.CMS_CLOSED));
            }
            sender.StopAsynUploadFile();
            peer.Stop();
        }

        [Fact]
        public void SenderCannotConnectToAClosedPort()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            // Binding port 0 and then stopping the listener leaves a port that was just free, so
            // Connect is expected to fail with a nonzero result.
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();

            Assert.NotEqual(0, new ClientMech().Connect("127.0.0.1", port));
        }

        [Fact]
        public void ReceiverClosesWhenTheSenderHangsUpBeforeItsRequestEnds()
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            TcpClient sender = new TcpClient();
            sender.Connect(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port);
            ClientClassEx receiver = new ClientClassEx();
            receiver.startListen(server.AcceptTcpClient());

            // The request stops after one file name with no closing empty line, so the receiver
            // must close without counting a received file.
            byte[] partialRequest = Encoding.UTF8.GetBytes("02FC00000001\nP2P-SENDER\na.txt\n");
            sender.GetStream().Write(partialRequest, 0, partialRequest.Length);
            sender.Close();

            Assert.True(WaitFor(() => receiver.Status == ServerListenerState.SLS_RECEIVE_CLOSE_CONNECTION));
            Assert.Equal(0, Global.iReceiveCount);
            server.Stop();
        }
    }
}
