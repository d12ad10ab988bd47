using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;

namespace VirtualRouterClient
{
    public enum ServerListenerState
    {
        SLS_WAITING_REQUEST,            // reading the sender's request
        SLS_RECEIVING_FILE,             // allowed: the sender copies the files into the share
        SLS_DISALLOW_SENDING_FILE,      // the user refused the files
        SLS_RECEIVE_CLOSE_CONNECTION    // the sender is done or gone
    }

    /// <summary>
    /// Answers one sender that connected to WLAN_HOST_PORT. The exchange is in lines: the sender
    /// writes its MAC, its P2P SSID and the names of its files, then an empty line; the receiver
    /// answers ALLOW_SENDING_FILE or DISALLOW_SENDING_FILE; an allowed sender copies the files
    /// into the receiver's share and ends with END_SENDING_FILE.
    /// </summary>
    public class ClientClassEx
    {
        public const string ALLOW_SENDING_FILE = "ALLOW";
        public const string DISALLOW_SENDING_FILE = "DISALLOW";
        public const string END_SENDING_FILE = "DONE";

        private volatile ServerListenerState _status = ServerListenerState.SLS_WAITING_REQUEST;

        public ServerListenerState Status
        {
            get { return _status; }
        }

        public void startListen(TcpClient connection)
        {
            Thread thread = new Thread(() => Listen(connection));
            thread.IsBackground = true;
            thread.Start();
        }

        private void Listen(TcpClient connection)
        {
            ServerListenerState status = ServerListenerState.SLS_RECEIVE_CLOSE_CONNECTION;
            bool isReceiving = false;
            try
            {
                StreamReader reader = new StreamReader(connection.GetStream(), Encoding.UTF8);
                StreamWriter writer = new StreamWriter(connection.GetStream(), new UTF8Encoding(false));
                writer.NewLine = "\n";

                string macAddress = reader.ReadLine();
                string ssid = reader.ReadLine();
                string fileName;
                do
                {
                    fileName = reader.ReadLine();
                } while (!string.IsNullOrEmpty(fileName));

                // A sender that hangs up before the empty line has asked nothing.
                if (fileName != null)
                {
                    if (AskUser(macAddress, ssid))
                    {
                        writer.WriteLine(ALLOW_SENDING_FILE);
                        writer.Flush();
                        Interlocked.Increment(ref Global.iReceiveCount);
                        isReceiving = true;
                        _status = ServerListenerState.SLS_RECEIVING_FILE;
                        // The sender says when it is done, or hangs up.
                        reader.ReadLine();
                    }
                    else
                    {
                        writer.WriteLine(DISALLOW_SENDING_FILE);
                        writer.Flush();
                        status = ServerListenerState.SLS_DISALLOW_SENDING_FILE;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.Message);
            }

            if (isReceiving)
                Interlocked.Decrement(ref Global.iReceiveCount);
            connection.Close();
            _status = status;
        }

        // Announces the sender to the window, so that its network accepts drops, and asks the
        // user whether to accept its files.
        private bool AskUser(string macAddress, string ssid)
        {
            WiFiScanerWindow window = null;
            Application.Current.Dispatcher.Invoke(new Action(() => window = (WiFiScanerWindow)Application.Current.MainWindow));
            window.tcplistener_OnServerSenderAddSsid(macAddress, ssid);

            string computerName = Wifi.RemovePrefixP2P(ssid);
            string msg = string.Format("Do you want to receive file(s) from {0}?", computerName.Length > 0 ? computerName : ssid);
            MessageBoxResult res = MessageBox.Show(msg, WiFiScanerWindow.WLAN_PRODUCT_NAME, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
            return res == MessageBoxResult.Yes;
        }
    }
}
