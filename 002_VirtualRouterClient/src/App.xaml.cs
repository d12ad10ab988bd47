using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using VirtualRouterClient.VirtualRouterService;

namespace VirtualRouterClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        // While the router service is not connected, it is tried again this often.
        private const int VIRTUAL_ROUTER_RETRY_INTERVAL = 5 * 1000;

        private readonly object _connectLock = new object();
        private Timer _connectTimer;

        public VirtualRouterHostClient VirtualRouter { get; private set; }
        public bool IsVirtualRouterServiceConnected { get; private set; }

        public event EventHandler VirtualRouterServiceConnected;
        public event EventHandler VirtualRouterServiceDisconnected;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ConnectToVirtualRouterService(null);
            // The retries run on a thread-pool thread, so they go on while the window waits on
            // the UI thread after a resume from sleep.
            _connectTimer = new Timer(ConnectToVirtualRouterService, null, VIRTUAL_ROUTER_RETRY_INTERVAL, VIRTUAL_ROUTER_RETRY_INTERVAL);

            WiFiScanerWindow window = new WiFiScanerWindow();
            // The window closes itself in its constructor when no wireless client is found, and
            // a closed window can't be shown.
            if (Windows.Count == 0)
            {
                Shutdown();
                return;
            }
            window.Show();
        }

        private void ConnectToVirtualRouterService(object state)
        {
            lock (_connectLock)
            {
                if (IsVirtualRouterServiceConnected)
                    return;

                VirtualRouterHostClient client = new VirtualRouterHostClient();
                try
                {
                    client.Open();
                    client.IsStarted();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.Message);
                    client.Abort();
                    return;
                }
                client.InnerChannel.Faulted += VirtualRouter_Faulted;
                VirtualRouter = client;
                IsVirtualRouterServiceConnected = true;
            }
            Dispatcher.BeginInvoke(new Action(() => VirtualRouterServiceConnected?.Invoke(this, EventArgs.Empty)));
        }

        private void VirtualRouter_Faulted(object sender, EventArgs e)
        {
            lock (_connectLock)
            {
                IsVirtualRouterServiceConnected = false;
                VirtualRouter.Abort();
            }
            Dispatcher.BeginInvoke(new Action(() => VirtualRouterServiceDisconnected?.Invoke(this, EventArgs.Empty)));
        }
    }
}
