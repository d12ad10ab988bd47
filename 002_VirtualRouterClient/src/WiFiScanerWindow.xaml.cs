/*
 * Lists nearby wireless networks and sends files dropped on a network row to the computer behind
 * that network, while a tray icon switches a hosted network between hotspot, file-transfer and
 * plain WiFi modes. A drop runs CopyFileOperation, which connects the WLAN interface to the row's
 * SSID and looks for the remote gateway on a background thread; DoAcceptFileTransferCallback then
 * snapshots the queued paths and starts a HandleFileOperation upload thread. Upload threads are
 * registered by ManagedThreadId in _ActiveThreadFileTransmissions under a lock, and the last one
 * to finish calls DisconnectToSSID. Settings.Default.Mode (0 hotspot, 1 file transfer, 2 WiFi)
 * drives sethostednetwork, which in mode 1 also starts a TCP listener thread on WLAN_HOST_PORT. A
 * five-second UI thread and a one-second timer push list refreshes, tray state and the TX/RX
 * lights onto the dispatcher, and every worker thread updates controls only through
 * Dispatcher.Invoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using NativeWifi;
using VirtualRouterClient.Properties;
using VirtualRouterClient.VirtualRouterService;
using WPF.JoshSmith.Controls.Utilities;
using Application = System.Windows.Application;
using Match = System.Text.RegularExpressions.Match;
using MessageBox = System.Windows.MessageBox;
using Regex = System.Text.RegularExpressions.Regex;


namespace VirtualRouterClient
{
    /// <summary>
    /// Interaction logic for WiFiScanerWindow.xaml
    /// </summary>
    public partial class WiFiScanerWindow : Window
    {
        /// <summary>
        /// Shared key. Loaded writes it into both the hotspot and the P2P password settings, and
        /// ConnectToSSID uses it as the key of every profile it creates for an SSID that has no
        /// profile yet.
        /// </summary>
        public const string WLAN_PASSPHRASE = "1234567890";
        /// <summary>
        /// Destination folder name handed to ClientMech.StartAsynUploadFile for every upload batch.
        /// </summary>
        public const string WLAN_SHARE_FOLDER = "AirFileShare";
        /// <summary>
        /// Caption used by the error, question and result message boxes in this window.
        /// </summary>
        public const string WLAN_PRODUCT_NAME = "Wi-Fi Share";
        /// <summary>
        /// The same port serves both directions: HandleFileOperation connects to it on the remote
        /// gateway, and ServerProcessThread listens on it locally in file-transfer mode.
        /// </summary>
        public const int WLAN_HOST_PORT = 1986; // port number of remote computer

        /// <summary>
        /// Sentinel meaning no list row. retrieveIndexUnderDragCursor returns it when the cursor is
        /// over no rendered row, and _listViewDropIndex holds it until CopyFileOperation stores a
        /// real row.
        /// </summary>
        public const int LISTVIEW_UNSELECTED_INDEX = -1;

        /// <summary>
        /// WndProc reacts only to this message. The MF_ flags below are combined for InsertMenu in
        /// AddSystemMenuItems, where MF_BYPOSITION makes the position argument an index into the
        /// menu.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int MF_SEPARATOR = 0x00000800;
        public const int MF_BYPOSITION = 0x00000400;
        public const int MF_STRING = 0x00000000;

        // These constants for SystemController
        private const int _AboutSysMenuID = 1001;
        /// <summary>
        /// WndProc compares the system command's wParam directly against these ids, so the two
        /// values must stay distinct.
        /// </summary>
        private const int _UpdateSysMenuID = 1002;

        /// <summary>
        /// threadUpdateUI runs UpdateUIThread until Closed aborts it. threadServer runs
        /// ServerProcessThread in mode 1, and sethostednetwork checks its state before stopping
        /// Listener.
        /// </summary>
        private Thread threadUpdateUI;
        private Thread threadServer;
        private WpfNotifyIcon trayIcon;

        /// <summary>
        /// Native WiFi client whose Interfaces array nearly every WLAN method enumerates. It is
        /// created in the constructor, and if that fails the window closes at once.
        /// </summary>
        private WlanClient _wlanScaner;

        /// <summary>
        /// Row of the last drop, stored by CopyFileOperation and read later by
        /// DoAcceptFileTransferCallback(Guid) after the interface has connected and obtained an
        /// address.
        /// </summary>
        private int _listViewDropIndex;
        /// <summary>
        /// SSID of the network files are being sent to. CopyFileOperation refuses a drop on another
        /// SSID while uploads run, and DisconnectToSSID deletes the profile only of an interface
        /// connected to this SSID.
        /// </summary>
        private string _targetSelectedSsid;
        /// <summary>
        /// Gateway IPv4 of the remote computer. It is written by the search thread in
        /// CopyFileOperation or by DoAcceptFileTransferCallback(Guid) and read by every
        /// HandleFileOperation thread.
        /// </summary>
        private string _targetIPAddress;

        /// <summary>
        /// Created by ServerProcessThread; sethostednetwork and the Closed handler stop it, which
        /// ends the blocking accept loop.
        /// </summary>
        private TcpListener Listener;

        [DllImport("user32.dll", EntryPoint = "GetSystemMenu")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", EntryPoint = "InsertMenu")]
        private static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);

        /// <summary>
        /// The running App, which exposes the router service connection state, its events and the
        /// VirtualRouter proxy.
        /// </summary>
        private App myApp = (App)Application.Current;

        /// <summary>
        /// While false, Closing cancels the close and only hides the window. The Exit menu item and
        /// a constructor failure set it to true so that the window really closes.
        /// </summary>
        private bool m_bCloseMainWindow = false;

        /// <summary>
        /// Maps a MAC address to the SSID that sender announced.
        /// tcplistener_OnAddSenderSsidInCollection adds entries, UpdateDisplay removes keys that
        /// match no connected peer, and IsConnectedBySsid tests drop rows against its values.
        /// </summary>
        private Dictionary<string, string> _SenderCollection = new Dictionary<string, string>();
        /// <summary>
        /// Source of the network rows. wlanListView row indexes are used as indexes into this
        /// collection, so both must list the networks in the same order.
        /// </summary>
        private ObservableCollection<WirelessLanData> _WirelessLanCollection = new ObservableCollection<WirelessLanData>();
        /// <summary>
        /// Paths waiting to be sent. DoAcceptFileTransferCallback(StringCollection) copies them
        /// into a new collection for each upload thread and then empties this one.
        /// </summary>
        private StringCollection _FileDropCollection = null;

        // There may be occurring many thread for uploading files, so need to separate each one
        private Dictionary<int, Thread> _ActiveThreadFileTransmissions = null;

        /// <summary>
        /// Written by UpdateUIDisplay from the router's IsStarted result. The method also declares
        /// a local of the same name.
        /// </summary>
        private bool isVirtualRouterRunning = false;

        public WiFiScanerWindow()
        {
            InitializeComponent();

            // The one-second timer starts here, before _ActiveThreadFileTransmissions is created
            // further down. TimerCallbackFun reads that dictionary inside a try, so a tick that
            // comes early only logs.
            InitializeStatusBar();

            // Closing hides the window instead of closing it. Loaded does the rest of the setup,
            // which needs the window handle and the settings.
            Loaded += WiFiScanerWindow_Loaded;
            Closing += WiFiScanerWindow_Closing;
            
            // The window-level DragEnter only restores the window and brings it forward, so a drag
            // from another application can reach the network list.
            AllowDrop = true;
            DragEnter += WiFiScanerWindow_DragEnter;
            // After a resume, the handler reapplies the saved hosted-network mode once the router
            // service is reachable again.
            Microsoft.Win32.SystemEvents.PowerModeChanged +=
                    new Microsoft.Win32.PowerModeChangedEventHandler(WiFiScanerWindow_PowerModeChanged);

            // The list's drag handlers set Copy or None row by row, and Drop starts the send path
            // for the row under the cursor.
            wlanListView.AllowDrop = true;
            wlanListView.DragEnter += wlanListView_DragEnter;
            wlanListView.DragOver += wlanListView_DragOver;
            wlanListView.DragLeave += wlanListView_DragLeave;
            wlanListView.Drop += wlanListView_Drop;

            _listViewDropIndex = LISTVIEW_UNSELECTED_INDEX;
            _targetSelectedSsid = "";
            _targetIPAddress = "";

            // Create a wireless client.
            try
            {
                // If creating the client or reading its interfaces throws, the catch below reports
                // that no wireless card was found and closes the window.
                _wlanScaner = new WlanClient();

                WlanClient.WlanInterface[] wlanInterfaces = _wlanScaner.Interfaces;
                foreach (WlanClient.WlanInterface wlanIface in wlanInterfaces)
                {
                    // Every interface reports to wlanIface_WlanNotification, which only logs. The
                    // list is refreshed by polling in UpdateUIThread.
                    wlanIface.WlanNotification += new WlanClient.WlanInterface.WlanNotificationEventHandler(wlanIface_WlanNotification);
                }

                // Fills the list and the active-network labels once before the window appears;
                // UpdateUIThread repeats this every five seconds afterwards.
                UpdateSsidListView();
                UpdateActiveWirelessNetworkInformation();

                // Both collections are created only when the WLAN setup above succeeded; on
                // failure the window closes before they are needed.
                _FileDropCollection = new StringCollection();
                _ActiveThreadFileTransmissions = new Dictionary<int, Thread>();
            }
            catch(Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());

                string msg = "Unable to detect the wireless network card!";
                MessageBox.Show(msg, Title);
                // The flag is set before Close so that the Closing handler lets the close go
                // through instead of hiding the window.
                m_bCloseMainWindow = true;
                Close();
            }
        }

        /// <summary>
        /// Resets the shared receive counter and starts a repeating one-second timer. The timer is
        /// only a local, and its Elapsed event runs on a thread-pool thread, which is why
        /// TimerCallbackFun changes images only through Dispatcher.Invoke.
        /// </summary>
        private void InitializeStatusBar()
        {
            Global.iReceiveCount = 0;

            System.Timers.Timer t = new System.Timers.Timer(1000);//implement an event on Tick
            t.Elapsed += new System.Timers.ElapsedEventHandler(TimerCallbackFun);
            t.AutoReset = true;
            t.Enabled = true;
        }
        /// <summary>
        /// Maps Global.iReceiveCount onto the RX image: a positive count lights it, zero darkens
        /// it, and a negative count is clamped back to 0 and darkens it. For example, 3 gives
        /// RX_light and -1 becomes 0 with RX_dark. The TX image is light while any upload thread is
        /// registered.
        /// </summary>
        public void TimerCallbackFun(object source, System.Timers.ElapsedEventArgs e)
        { 
            String statusDescription = "";

            if (Global.iReceiveCount > 0)
            {
                Dispatcher.Invoke(new OnDisplayWlanNotification(ImageRxLight_OnDisplayWlanNotification), new object[] { statusDescription });
            }
            else if (Global.iReceiveCount == 0)
            {
                statusDescription = "";
                Dispatcher.Invoke(new OnDisplayWlanNotification(ImageRxDark_OnDisplayWlanNotification), new object[] { statusDescription });
            }
            else if (Global.iReceiveCount < 0)
            {
                Global.iReceiveCount = 0;
                statusDescription = "";
                Dispatcher.Invoke(new OnDisplayWlanNotification(ImageRxDark_OnDisplayWlanNotification), new object[] { statusDescription });
            }

            try
            {
                // The TX light follows whether at least one upload thread is still registered, so
                // it goes dark on the first tick after the last thread removes itself.
                if (_ActiveThreadFileTransmissions.Count == 0)
                {
                    Dispatcher.Invoke(new OnDisplayWlanNotification(ImageTxDark_OnDisplayWlanNotification), new object[] { statusDescription });
                }
                else
                {
                    Dispatcher.Invoke(new OnDisplayWlanNotification(ImageTxLight_OnDisplayWlanNotification), new object[] { statusDescription });
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }
 
        }

        /// <summary>
        /// Unless m_bCloseMainWindow was set, the close is cancelled and the window is only hidden.
        /// The tray's Manage item shows it again, and the tray keeps the program running.
        /// </summary>
        void WiFiScanerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_bCloseMainWindow == true)
            {
                return;
            }

            e.Cancel = true;
            Hide();
        }

        void WiFiScanerWindow_DragEnter(object sender, DragEventArgs e)
        {
            // Setting Topmost to true and back to false brings the window in front of others
            // without leaving it always on top.
            this.WindowState = WindowState.Normal;
            this.Topmost = true;
            this.Topmost = false;
        }

        /// <summary>
        /// On resume, polls once a second, up to 10 times, for the router service to reconnect and
        /// then calls sethostednetwork either way. If the service is back after 3 s, the call
        /// happens on the third check; if it never returns, the call comes after about 10 s and
        /// sethostednetwork saves Mode 2.
        /// </summary>
        void WiFiScanerWindow_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                Console.WriteLine("Suspend");
            }
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                int iCount = 0;

                Console.WriteLine("Resume");

                do
                {
                    if (myApp.IsVirtualRouterServiceConnected == true)
                    {
                        sethostednetwork();
                        return;
                    }
                    // This sleep blocks the thread that raised the power event for up to ten
                    // seconds.
                    Thread.Sleep(1*1000);
                    iCount++;
                } while (iCount<10);

                sethostednetwork();
            }
        }

        void WiFiScanerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Overwrites the saved SSIDs and passwords on every load: the hotspot SSID becomes
                // the machine name and the P2P SSID becomes "P2P-" plus the machine name. On a
                // machine named LAB1 they become LAB1 and P2P-LAB1, so edits from the settings
                // window last only until the next start.
                Settings.Default.SSID = System.Environment.MachineName;
                Settings.Default.Password = WLAN_PASSPHRASE;
                Settings.Default.P2P_SSID = "P2P-" + System.Environment.MachineName;
                Settings.Default.P2P_Password = WLAN_PASSPHRASE;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }

            string[] args = Environment.GetCommandLineArgs();
            // Any command-line argument containing "/min", in any letter case, starts the window
            // minimized and off the taskbar; "/MIN" and "/minimized" both match.
            string minimizeOption = args.Where(a => a.ToLowerInvariant().Contains("/min")).FirstOrDefault();
            if ((minimizeOption != null) && (!string.IsNullOrEmpty(minimizeOption)))
            {
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;
            }

            // The tray starts with the disabled icon and text; UpdateUIDisplay replaces both every
            // five seconds according to the router state.
            System.IO.Stream iconStream = Application.GetResourceStream(new Uri("icons/virtualrouterdisabled.ico", UriKind.Relative)).Stream;
            System.Drawing.Icon icon = new System.Drawing.Icon(iconStream);

            trayIcon = new WpfNotifyIcon();
            trayIcon.Icon = icon;
            trayIcon.Show();
            trayIcon.Text = "Wi-Fi Share (Disabled)";
            trayIcon.DoubleClick += new EventHandler(trayIcon_DoubleClick);
            myApp.VirtualRouterServiceConnected += myApp_VirtualRouterServiceConnected;
            myApp.VirtualRouterServiceDisconnected += myApp_VirtualRouterServiceDisconnected;

            System.Windows.Forms.ContextMenuStrip trayMenu = new System.Windows.Forms.ContextMenuStrip();
            trayMenu.Items.Add("&Manage Wi-Fi Share...", null, new EventHandler(TrayIcon_Menu_Manage));
            trayMenu.Items.Add("&Local Share Directory...", null, new EventHandler(TrayIcon_Menu_LocalShareDirectory));
            trayMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());

            // The three items added here are replaced by TrayIcon_Menu_ModeChoice each time the
            // submenu opens, so that the checkmark follows the current Settings.Default.Mode.
            System.Windows.Forms.ToolStripMenuItem modeChoiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem("&Mode Choice");
            modeChoiceToolStripMenuItem.DropDownOpened += new EventHandler(TrayIcon_Menu_ModeChoice);
            modeChoiceToolStripMenuItem.DropDownItems.Add("Hotspot", null, new EventHandler(TrayIcon_Menu_ModeChoice_SoftAP));
            modeChoiceToolStripMenuItem.DropDownItems.Add("File Transfer", null, new EventHandler(TrayIcon_Menu_ModeChoice_AirFile));
            modeChoiceToolStripMenuItem.DropDownItems.Add("WiFi", null, new EventHandler(TrayIcon_Menu_ModeChoice_Disable));
            trayMenu.Items.Add(modeChoiceToolStripMenuItem);

            trayMenu.Items.Add("&Setting...", null, new EventHandler(TrayIcon_Menu_Settings));
            trayMenu.Items.Add("&Reset Router...", null, new EventHandler(TrayIcon_Menu_ResetRouter));
            trayMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            trayMenu.Items.Add("&Live Update...", null, new EventHandler(TrayIcon_Menu_LiveUpdate));
            trayMenu.Items.Add("&Help...", null, new EventHandler(TrayIcon_Menu_Help));
            trayMenu.Items.Add("&About...", null, new EventHandler(TrayIcon_Menu_About));
            trayMenu.Items.Add("&Exit", null, new EventHandler(TrayIcon_Menu_Exit));
            trayIcon.ContextMenuStrip = trayMenu;

            // When minimized, the window leaves the taskbar and only the tray icon remains.
            StateChanged += new EventHandler(WindowMain_StateChanged);

            // Forcing Mode 2 at every start makes sethostednetwork stop any hosted network that is
            // running and return early. Hotspot or file transfer must then be chosen again from
            // the tray.
            Settings.Default.Mode = 2;
            sethostednetwork();

            // AddSystemMenuItems needs the native window handle, which exists by the time Loaded
            // is raised.
            AddSystemMenuItems();

            // A foreground thread that never ends on its own, which is why the Closed handler
            // aborts it.
            threadUpdateUI = new Thread(UpdateUIThread);
            threadUpdateUI.Start();

            this.Closed += new EventHandler(WiFiScanerWindow_Closed);
        }

        #region WlanNotification

        /// <summary>
        /// Only logs. ACM notifications print their code, ScanComplete included, and MSM
        /// notifications are ignored, so no list refresh or connection step depends on this
        /// handler.
        /// </summary>
        void wlanIface_WlanNotification(Wlan.WlanNotificationData notifyData)
        {
            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] source = " + notifyData.notificationSource.ToString());
            if (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM)
            {
                switch ((Wlan.WlanNotificationCodeAcm)notifyData.notificationCode)
                {
                    case Wlan.WlanNotificationCodeAcm.ScanComplete:
                        Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] " + notifyData.NotificationCode.ToString());
                        break;
                    default:
                        Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] ACM-default case = {0}.", notifyData.NotificationCode.ToString());
                        break;
                }
            }//end of (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM)
            else if (notifyData.notificationSource == Wlan.WlanNotificationSource.MSM)
            {
            }//end of (notifyData.notificationSource == Wlan.WlanNotificationSource.MSM)
        }

        /// <summary>
        /// Logs the source and code of a connection notification and does nothing else.
        /// </summary>
        void wlanIface_WlanConnectionNotification(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] source = " + notifyData.notificationSource.ToString());
            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] NotificationCode = " + notifyData.NotificationCode.ToString());
        }

        void wlanIface_OnSignalQualityChange()
        {
        }

        /// <summary>
        /// Refreshes the active-network labels.
        /// </summary>
        void wlanIface_OnConnected()
        {
            UpdateActiveWirelessNetworkInformation();
        }

        /// <summary>
        /// Runs on the UI thread when WaitForObtainDhcpIpAddressThread invokes it through the
        /// dispatcher. If a connected interface has a usable IPv4 address and its gateway answers
        /// IsRemoteComputerAccessible, it starts the upload through DoAcceptFileTransferCallback;
        /// otherwise it starts another DHCP wait thread and returns. Drops stay disabled on the
        /// early returns.
        /// </summary>
        void wlanIface_OnConnectedEx(Guid interfaceGuid)
        {
            bool retVal = false;
            int retryIdx = 0;
            string statusDescription = "";

            // Disable drop operation
            wlanListView.AllowDrop = false;

            retVal = UpdateActiveWirelessNetworkInformation();

            if (retVal == true)
            {
                // RetrieveGatewayIPAddress matches NetworkInterface.Name, so the GUID must first
                // be turned into the interface's name.
                String interfaceName = Wifi.GetInterfaceName(interfaceGuid);
                String remoteGatewayIP = "";
                if (interfaceName.Length > 0)
                {
                    // An empty gateway and a gateway that does not answer are handled the same
                    // way; only the log line differs.
                    remoteGatewayIP = RetrieveGatewayIPAddress(interfaceName);
                    if (remoteGatewayIP.Length == 0 || Wifi.IsRemoteComputerAccessible(remoteGatewayIP) == false)
                    {
                        if (remoteGatewayIP.Length == 0)
                        {
                            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] The ip address of remote computer is empty.(interface: {0})", interfaceName);
                        }
                        else
                        {
                            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] The remote computer is not accessible.({0}:{1})", interfaceName, remoteGatewayIP);
                        }

                        // The wait runs on a background thread so the dispatcher stays free. That
                        // thread invokes this method again once an address and a reachable gateway
                        // appear.
                        Thread workerThread = new Thread(WaitForObtainDhcpIpAddressThread);
                        workerThread.IsBackground = true;
                        workerThread.Start(interfaceGuid);
                        return;
                    }
                    else
                    {
                        Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] The remote computer({0}:{1}) is accessible.", interfaceName, remoteGatewayIP);
                    }
                }
                else
                {
                    string msg = string.Format("Unable to get interface name for specific devuce GUID({0}).", interfaceGuid.ToString());
                    // A GUID with no interface name ends the attempt with an error box; the queued
                    // files stay in _FileDropCollection.
                    MessageBox.Show(msg, WLAN_PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                Thread workerThread = new Thread(WaitForObtainDhcpIpAddressThread);
                workerThread.IsBackground = true;
                workerThread.Start(interfaceGuid);
                return;
            }
            try
            {
                if (retVal == true)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] update info is completed.(retryIdx = {0})", retryIdx);

                    // Uses the interface GUID to find the dropped row's SSID, records the target
                    // SSID and gateway, and starts an upload thread for the queued paths.
                    DoAcceptFileTransferCallback(interfaceGuid);
                }
                else
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] update info is incompleted.(retryIdx = {0})", retryIdx);

                    string msg = string.Format("Unable to get IP address from remote computer.({0}). Please try again.", interfaceGuid.ToString());
                    MessageBox.Show(msg, WLAN_PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                    DisconnectToSSID();
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }

            // Enable drop operation
            wlanListView.AllowDrop = true;
        }

        /// <summary>
        /// Sets all four labels back to "-".
        /// </summary>
        void wlanIface_OnDisconnected()
        {
            ClearWirelessNetworkInformation();
        }

        #endregion

        /// <summary>
        /// Decodes only the first SSIDLength bytes of the fixed SSID buffer as ASCII, so bytes
        /// above 127 come out as '?' and such an SSID does not compare equal to its UTF-8 text.
        /// </summary>
        private string ConvertToString_SSID(Wlan.Dot11Ssid ssid)
        {
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        /// <summary>
        /// Builds the SSID as two lowercase hex digits per byte; "AB" (0x41 0x42) gives "4142".
        /// ConnectToSSID passes the result to CreateWirelessProfile.
        /// </summary>
        private string ConvertToHex_SSID(Wlan.Dot11Ssid ssid)
        {
            string hexStr = "";
            int hexLen = (int)ssid.SSIDLength;
            for (int idx = 0; idx < hexLen; idx++)
            {
                hexStr += string.Format("{0:x2}", ssid.SSID[idx]);
            }
            return hexStr;
        }

        /// <summary>
        /// Allows a drop only when the cursor is over a rendered row, the data is a file list, the
        /// event's sender differs from its source, and IsConnectedBySsid accepts that row.
        /// </summary>
        private bool IsAllowFileDrop(object sender, DragEventArgs e)
        {
            bool retVal = false;
            int RowIndex = retrieveIndexUnderDragCursor();

            // retreieve the index of first item in the listview
            // that's intersecting the location
            if (RowIndex == LISTVIEW_UNSELECTED_INDEX)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "]  the drop location is unrecognized.");
                return retVal;
            }

            // the location's data is file format.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) == true && sender != e.Source)
            {
                // Restrictions:
                // 1. Allow drop operation if ssid is connect with device(SSID).
                // 2. Allow drop file(s) if it to exist file(s), too.
                //
                retVal = IsConnectedBySsid(RowIndex);
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Returns true in every case it cannot judge: no row, an empty list, an index past the
        /// end, no announced senders, or an empty SSID. Only with senders known and a usable SSID
        /// must the row's SSID equal one of their values; with senders {AA: P2P-LAB1}, row P2P-LAB1
        /// passes and P2P-LAB2 fails.
        /// </summary>
        private bool IsConnectedBySsid(int dropRowIndex)
        {
            bool retVal = true;

            if (dropRowIndex == LISTVIEW_UNSELECTED_INDEX)
                return true;

            if (_WirelessLanCollection.Count == 0)
                return true;
            else if (dropRowIndex >= _WirelessLanCollection.Count)
                return true;

            // With no announced sender a row is allowed too, like the unknown cases above.
            if (_SenderCollection.Count == 0)
            {
                return retVal;
            }

            WirelessLanData item = _WirelessLanCollection[dropRowIndex];
            if (item.serviceSetId.Length == 0)
            {
                // The empty SSID is logged and still allowed, because retVal is still true at this
                // point.
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: serviceSetId is empty");
                return retVal;
            }
            else
            {
                retVal = false;
                // A linear search of the values; several MAC keys may map to the same SSID, and
                // one match is enough.
                Dictionary<string, string>.ValueCollection valueCol = _SenderCollection.Values;
                foreach (var v in valueCol)
                {
                    if (v == item.serviceSetId)
                    {
                        retVal = true;
                        break;
                    }
                }
                return retVal;
            }
        }

        /// <summary>
        /// True when the network list has no rows.
        /// </summary>
        private bool IsSsidListViewEmpty()
        {
            return _WirelessLanCollection.Count == 0;
        }

        /// <summary>
        /// Supplies a name for the drop prompt: the text Wifi.RemovePrefixP2P returns for the row's
        /// SSID. It returns false on a bad index, an empty SSID or an empty result, and Drop then
        /// asks without a name.
        /// </summary>
        private bool RetrieveComputerNameFromWlanCollection(int dropRowIndex, out string computerName)
        {
            bool retVal = false;
            WirelessLanData item;
            string tempStr = "";

            computerName = "";

            if (dropRowIndex == LISTVIEW_UNSELECTED_INDEX)
                return retVal;

            if (_WirelessLanCollection.Count == 0)
                return retVal;
            else if (dropRowIndex >= _WirelessLanCollection.Count)
                return retVal;

            item = _WirelessLanCollection[dropRowIndex];
            if (item.serviceSetId.Length == 0)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: serviceSetId is empty");
                return retVal;
            }
            else
            {
                tempStr = Wifi.RemovePrefixP2P(item.serviceSetId);
                if (tempStr.Length == 0)
                    return retVal;

                else
                {
                    retVal = true;
                    computerName = tempStr;
                    return retVal;
                }
            }
        }

        //----------------------------------------------------------------------------------------

        private void UpdateSsidListView()
        {
            Console.WriteLine("[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[");

            // Rebuilds _WirelessLanCollection from InterfaceService.GetWifiInfo. Clearing and
            // re-adding raise change notifications that refresh the bound list. Because rows are
            // replaced every five seconds, a row index refers to the same network only until the
            // next refresh.
            try
            {
                InterfaceService interfaceService = new InterfaceService();
                IEnumerable _WirelessInfos = interfaceService.GetWifiInfo();

                Console.WriteLine(string.Format("{0}", _WirelessInfos));

                if (_WirelessLanCollection.Count > 0)
                    _WirelessLanCollection.Clear();

                // Each item is cast to WirelessLanData. A different type throws, and the catch
                // leaves the collection partly filled until the next refresh.
                foreach (WirelessLanData _WirelessInfo in _WirelessInfos)
                {
                    _WirelessLanCollection.Add(_WirelessInfo);
                }

                Console.WriteLine(string.Format("[{0}] _WirelessLanCollection.Count = {1}", MethodBase.GetCurrentMethod().Name, _WirelessLanCollection.Count));
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }

            Console.WriteLine("444444444444444444444444444444444444444444");
        }

        private bool UpdateActiveWirelessNetworkInformation()
        {
            string wlanName = "";
            string wlanSsid = "";
            string wlanIpAddress = "";
            int wlanChannel = -1;
            int signalQuality = -1;
            bool isExist = false;

            try
            {
                WlanClient.WlanInterface[] wlanInterfaces = _wlanScaner.Interfaces;
                foreach (WlanClient.WlanInterface wlanIface in wlanInterfaces)
                {
                    // Only the first connected interface is read; any later ones are ignored.
                    if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                    {
                        isExist = true;
                        wlanName = wlanIface.InterfaceName;
                        wlanIpAddress = RetrieveIPAddress(wlanName);
                        wlanChannel = wlanIface.Channel;
                        wlanSsid = ConvertToString_SSID(wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                        signalQuality = (int)wlanIface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality;
                        break;
                    }
                }

                // With no connected interface every label shows "-" and the result is false.
                if (isExist == false)
                {
                    m_lblWlanNameData.Content = "-";
                    m_lblWlanIpAddressData.Content = "-";
                    m_lblWlanChannelData.Content = "-";
                    m_lblWlanSignalStrengthData.Content = "-";
                    return isExist;
                }

                // A label changes only when its value was found, so an empty IP address leaves the
                // previous label text.
                if (wlanSsid.Length > 0)
                {
                    m_lblWlanNameData.Content = wlanSsid;
                }

                if (wlanIpAddress.Length > 0)
                    m_lblWlanIpAddressData.Content = wlanIpAddress;

                if (wlanChannel > -1)
                    m_lblWlanChannelData.Content = wlanChannel.ToString();

                if (signalQuality > -1)
                    m_lblWlanSignalStrengthData.Content = signalQuality.ToString();

                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] ipAddr = " + wlanIpAddress);
                if (wlanIpAddress == "0.0.0.0")
                    isExist = false;
                if (wlanIpAddress.IndexOf("169.") == 0)
                    isExist = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }

            return isExist;
        }

        private void ClearWirelessNetworkInformation()
        {
            m_lblWlanNameData.Content = "-";
            m_lblWlanIpAddressData.Content = "-";
            m_lblWlanChannelData.Content = "-";
            m_lblWlanSignalStrengthData.Content = "-";
        }

        private bool RetrieveActiveWirelessNetworkInformation(out string wlanName, out string wlanIpAddress, out int wlanChannel, out int signalQuality)
        {
            bool retVal = false;
            string interfaceName = "";
            string wlanSsid = "";
            string ipAddr = "";
            int channel = -1;
            int quality = -1;

            wlanName = "";
            wlanIpAddress = "";
            wlanChannel = -1;
            signalQuality = -1;

            try
            {
                WlanClient.WlanInterface[] wlanInterfaces = _wlanScaner.Interfaces;
                foreach (WlanClient.WlanInterface wlanIface in wlanInterfaces)
                {
                    if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                    {
                        retVal = true;
                        interfaceName = wlanIface.InterfaceName;
                        ipAddr = RetrieveIPAddress(interfaceName);
                        channel = wlanIface.Channel;
                        wlanSsid = ConvertToString_SSID(wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                        quality = (int)wlanIface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality;
                        break;
                    }
                }
                if (retVal == false)
                    return retVal;


                if (wlanSsid.Length > 0)
                    wlanName = wlanSsid;

                if (ipAddr.Length > 0)
                    wlanIpAddress = ipAddr;

                if (channel > -1)
                    wlanChannel = channel;

                if (quality > -1)
                    signalQuality = quality;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// The network rows, exposed for binding.
        /// </summary>
        public ObservableCollection<WirelessLanData> WirelessLanCollection
        {
            get
            {
                return _WirelessLanCollection;
            }
        }

        /// <summary>
        /// Second step of a drop, after the interface has a usable address. It finds the interface
        /// by GUID, looks up the dropped row's SSID in that interface's network list, records the
        /// gateway as _targetIPAddress and the SSID as _targetSelectedSsid, then hands the queued
        /// paths to the StringCollection overload.
        /// </summary>
        private void DoAcceptFileTransferCallback(Guid interfaceGuid)
        {
            WlanClient.WlanInterface iface = null;
            Wlan.WlanAvailableNetwork network;
            int dropRowIndex = -1;
            bool isExist = false;

            // With nothing queued, or with no row stored, there is nothing to send and the method
            // returns quietly.
            if (_FileDropCollection.Count == 0)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] _FileDropCollection.Count = 0");
                return;
            }

            if (_listViewDropIndex == LISTVIEW_UNSELECTED_INDEX)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: _listViewDropIndex = 0");
                return;
            }

            dropRowIndex = _listViewDropIndex;
            try
            {
                WlanClient.WlanInterface[] wlanInterfaces = _wlanScaner.Interfaces;
                foreach (WlanClient.WlanInterface wlanIface in wlanInterfaces)
                {
                    if (wlanIface.InterfaceGuid == interfaceGuid)
                    {
                        iface = wlanIface;
                        isExist = true;
                        break;
                    }
                }
                if(isExist == false)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: Unable to find interface " + interfaceGuid.ToString());
                    return;
                }

                if(iface == null)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: targetIface is null");
                    return;
                }

                // If the row's SSID is missing from this list, First below throws
                // InvalidOperationException; the catch only logs, and the files stay in
                // _FileDropCollection.
                Wlan.WlanAvailableNetwork[] wlanBssEntries = iface.GetAvailableNetworkList(0);
                // dropRowIndex is the list row stored by CopyFileOperation. Its SSID is looked up in
                // the interface's current available-network list, whose order may differ.
                network = wlanBssEntries.First(entry => ConvertToString_SSID(entry.dot11Ssid) == _WirelessLanCollection[dropRowIndex].serviceSetId);

                // The interface's IPv4 gateway is taken as the remote computer's address, and an
                // empty string means none was found.
                _targetIPAddress = RetrieveGatewayIPAddress(iface.InterfaceName);
                _targetSelectedSsid = ConvertToString_SSID(network.dot11Ssid);

                Console.WriteLine("["+MethodBase.GetCurrentMethod().Name+"]" + _targetSelectedSsid + ", " + _targetIPAddress);

                DoAcceptFileTransferCallback(_FileDropCollection);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Snapshots the queued paths into a new collection and clears the shared one, so the
        /// thread keeps its own batch and the next drop starts fresh. It sets image2 and must
        /// therefore run on the UI thread.
        /// </summary>
        private void DoAcceptFileTransferCallback(StringCollection fileCollection)
        {
            if (fileCollection.Count == 0)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] fileCollection is empty.");
                return;
            }

            try
            {
                StringCollection newFileCollection = new StringCollection();
                string[] fileList = new string[fileCollection.Count];
                fileCollection.CopyTo(fileList, 0);
                newFileCollection.AddRange(fileList);
                fileCollection.Clear();

                // The connect icon stays only until the next timer tick replaces it with the TX
                // light.
                image2.Source = new BitmapImage(new Uri("pack://application:,,,/Icons/ssid-connect.ico"));

                Thread thread = new Thread(new ParameterizedThreadStart(HandleFileOperation));
                thread.IsBackground = true;

                // Add backgroud thread object into managed collection before it starts, so that
                // its removal can't come first
                lock (_ActiveThreadFileTransmissions)
                    _ActiveThreadFileTransmissions.Add(thread.ManagedThreadId, thread);
                thread.Start(newFileCollection);
            }
            catch(Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Upload worker for one batch. It connects to the target gateway with retries, starts the
        /// asynchronous upload, polls its state every second and writes status text through the
        /// dispatcher. Every path out removes the thread from _ActiveThreadFileTransmissions, and
        /// only the thread that leaves the registry empty disconnects.
        /// </summary>
        private void HandleFileOperation(object client)
        {
            int retVal = 0;
            int iRetryIndex = 0;

            ClientMech clientMech = new ClientMech();
            StringCollection uploadFileCollection = (StringCollection)client;
            string labelStr = "";
            int idx = 0;
            bool isUploadStarted = false;
            ClientMechState status = ClientMechState.CMS_DISCONNECTED;

            // Rejects the pre-DHCP addresses before any connect attempt; an empty address is not
            // caught by this check.
            if (_targetIPAddress == "0.0.0.0" || _targetIPAddress.IndexOf("169.") == 0)
            {
                string msg = "Unable to connect remote computer. Please try again.";
                // The error box is shown from this worker thread and blocks it until dismissed.
                MessageBox.Show(msg, WLAN_PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                labelStr = " ";
                Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { labelStr });
                lock (_ActiveThreadFileTransmissions)
                    _ActiveThreadFileTransmissions.Remove(Thread.CurrentThread.ManagedThreadId);
                return;
            }

            try
            {
                // This loop tries to connect every 3 seconds. It stops on success (retVal 0) or
                // once iRetryIndex reaches 10, so it waits about 30 seconds at most before giving
                // up.
                do
                {
                    retVal = clientMech.Connect(_targetIPAddress, WLAN_HOST_PORT);
                    if (retVal == 0)
                    {
                        break;
                    }
                    else if (iRetryIndex == 10)
                    {
                        break;
                    }

                    // The number of dots cycles 1, 2, 3 as iRetryIndex counts up, so the status line
                    // visibly animates between attempts.
                    idx = iRetryIndex % 3;
                    if (idx == 0)
                        labelStr = "Connecting.";
                    else if (idx == 1)
                        labelStr = "Connecting..";
                    else if (idx == 2)
                        labelStr = "Connecting...";
                    Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { labelStr });

                    Thread.Sleep(3 * 1000);

                    iRetryIndex = iRetryIndex + 1;
                    isUploadStarted = true;
                } while (true);

                if (retVal == 0)
                {
                    labelStr = "Waiting for permission ...";
                    Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { labelStr });

                    // A false result means the upload never began, and the status bar shows the
                    // failure text.
                    isUploadStarted = clientMech.StartAsynUploadFile(uploadFileCollection, WLAN_SHARE_FOLDER);
                    if (isUploadStarted == true)
                    {
                        // idx becomes a countdown of 15 one-second polls spent waiting for the
                        // remote side. It drops only while the status is neither CMS_OPENED nor
                        // CMS_CLOSED, so time spent sending does not use it up.
                        idx = 15;
                        int idx2 = 0;
                        do
                        {
                            Thread.Sleep(1 * 1000);
                            status = clientMech.CheckUploadStatus();
                            // CMS_CLOSED ends the loop as the normal finish. After a timeout idx
                            // is 0 and the label after the loop says that sending failed.
                            if (status == ClientMechState.CMS_CLOSED)
                            {
                                clientMech.StopAsynUploadFile();
                                break;
                            }
                            else if (status == ClientMechState.CMS_OPENED)
                            {
                                // idx2 cycles 0, 1, 2 to animate one to three dots. The trailing
                                // spaces keep the three texts the same length.
                                if (idx2 == 0)
                                {
                                    labelStr = "Sending file(s).  ";
                                    idx2 = idx2 + 1;
                                }
                                else if (idx2 == 1)
                                {
                                    labelStr = "Sending file(s).. ";
                                    idx2 = idx2 + 1;
                                }
                                else if (idx2 == 2)
                                {
                                    labelStr = "Sending file(s)...";
                                    idx2 = 0;
                                }

                                Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { labelStr });
                            }
                            else
                            {
                                // Counting down from 15 gives remainders 0, 2, 1, so the texts
                                // show one, two, then three dots in turn.
                                if (idx % 3 == 0)
                                {
                                    labelStr = "Waiting for permission .  ";
                                }
                                else if (idx % 3 == 1)
                                {
                                    labelStr = "Waiting for permission ...";
                                }
                                else if (idx % 3 == 2)
                                {
                                    labelStr = "Waiting for permission ..";
                                }
                                idx = idx - 1;

                                Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { labelStr });

                                if (idx == 0)
                                {
                                    string msg = "Timeout! The remote computer don't respond in 15 seconds and Wi-Fi Share has cancelled this operation.";
                                    MessageBox.Show(msg, "Error");
                                    clientMech.StopAsynUploadFile();
                                    break;
                                }
                            }
                        } while (true);

                        labelStr = (idx == 0) ? "Sending file(s) is failed." : "Sending file(s) is completed.";
                        Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { labelStr });
                    }
                    else
                    {
                        labelStr = "Sending file(s) is failed.";
                        Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { labelStr });
                    }
                }
                else
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: unable to connect target computer.");

                    string statusDescription = "Unable to connect remote computer(" + _targetIPAddress + ").";
                    MessageBox.Show(statusDescription, WLAN_PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Last, Remove backgroud thread object whose transmission was completed
                lock (_ActiveThreadFileTransmissions)
                    _ActiveThreadFileTransmissions.Remove(Thread.CurrentThread.ManagedThreadId);
                // Only the last thread to leave disconnects, so a batch added while another is
                // still running keeps the connection up.
                if (IsActiveThreadFileTransmissionsEmpty() == true)
                {
                    labelStr = "Disconnect with remote computer.";
                    Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { labelStr });

                    // Deletes the profile of whichever connected interface is on
                    // _targetSelectedSsid.
                    DisconnectToSSID();
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
                // The exception path removes the thread without updating the status bar or
                // disconnecting.
                lock (_ActiveThreadFileTransmissions)
                    _ActiveThreadFileTransmissions.Remove(Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        /// Polls up to 20 times, 2 s apart (about 40 s), until the connected interface has a usable
        /// IPv4 address and the gateway of the GUID's interface answers. On success it shows the
        /// address and calls wlanIface_OnConnectedEx again; on failure it clears the queue,
        /// disconnects and re-enables drops.
        /// </summary>
        private void WaitForObtainDhcpIpAddressThread(object param)
        {
            bool retVal = false;
            int iRetryIndex = 0;
            string interfaceName = "";
            string ipAddr = "";
            int channel = -1;
            int quality = -1;
            Guid interfaceGuid = (Guid)param;
            string statusDescription = "";
            int idx = 0;
            // The name is resolved once from the GUID for the gateway lookups, while the address
            // check uses whichever interface is connected first.
            String interfaceName_tempo = Wifi.GetInterfaceName(interfaceGuid);
            String candidateIPAddress = "";

            for (iRetryIndex = 0; iRetryIndex < 20; iRetryIndex++)
            {
                retVal = RetrieveActiveWirelessNetworkInformation(out interfaceName, out ipAddr, out channel, out quality);
                if (retVal == true)
                {
                    if (ipAddr == "0.0.0.0")
                        retVal = false;
                    else if (ipAddr.IndexOf("169.") == 0)
                        retVal = false;
                    else
                    {
                        candidateIPAddress = RetrieveGatewayIPAddress(interfaceName_tempo);
                        if (Wifi.IsRemoteComputerAccessible(candidateIPAddress) == false)
                            retVal = false;
                    }
                }
                if (retVal == true)
                    break;

                // The dot count cycles with the attempt number. iRetryIndex is passed to Format,
                // but the texts have no placeholder for it.
                idx = iRetryIndex % 3;
                if (idx == 0)
                    statusDescription = string.Format("Waiting for DHCP address.", iRetryIndex);
                else if (idx == 1)
                    statusDescription = string.Format("Waiting for DHCP address..", iRetryIndex);
                else if (idx == 2)
                    statusDescription = string.Format("Waiting for DHCP address...", iRetryIndex);
                Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { statusDescription });

                Thread.Sleep(2 * 1000);
            }

            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] retry index = {0} ({1}, {2}, {3}, {4})", iRetryIndex, interfaceName, ipAddr, channel, quality);

            // These checks are repeated on the last values after the loop. They can only turn
            // success into failure, since retVal is never set true here, so an exhausted loop
            // stays failed.
            if (ipAddr == "0.0.0.0" || ipAddr.IndexOf("169.") == 0)
            {
                retVal = false;
            }
            else
            {
                candidateIPAddress = RetrieveGatewayIPAddress(interfaceName_tempo);
                if (Wifi.IsRemoteComputerAccessible(candidateIPAddress) == false)
                {
                    retVal = false;
                }
            }

            // is dhcp success?
            if (retVal == true)
            {
                statusDescription = string.Format("IP address: {0}", ipAddr);
                Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { statusDescription });

                Thread.Sleep(1);
                // Invoke runs wlanIface_OnConnectedEx synchronously on the UI thread. It repeats
                // the checks and may start another instance of this thread if they fail again.
                Dispatcher.Invoke(new OnConnectedCallbackProc(wlanIface_OnConnectedEx), new object[] { interfaceGuid });
            }
            else
            {
                // The computer name appears in the message only when the last target SSID carries
                // the P2P prefix.
                if (_targetSelectedSsid.Length > 0 && Wifi.IsPrefixP2P(_targetSelectedSsid) == true)
                {
                    string computerName = Wifi.RemovePrefixP2P(_targetSelectedSsid);
                    statusDescription = string.Format("Unable to get IP address from {0} computer. Please try again.", computerName);
                }
                else
                {
                    statusDescription = "Unable to get IP address from remote computer. Please try again.";
                }
                Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { "" });
                MessageBox.Show(statusDescription, WLAN_PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Error);

                // Clearing the queue before disconnecting means a later drop starts with only its
                // own files.
                ClearFileDropCollection();
                DisconnectToSSID();
                // Undoes the AllowDrop = false that wlanIface_OnConnectedEx set before handing
                // work to this thread.
                Dispatcher.Invoke(new Action(wlanListView_EnableAllowDrop));
            }
        }

        /// <summary>
        /// Empties the queued paths; it is called before each drop prompt and after a failed DHCP
        /// wait.
        /// </summary>
        private void ClearFileDropCollection()
        {
            if (_FileDropCollection.Count > 0)
                _FileDropCollection.Clear();
        }

        private bool IsFileDropCollectionEmpty()
        {
            return _FileDropCollection.Count == 0;
        }

        /// <summary>
        /// Clears the registry without taking the lock that the upload threads use.
        /// </summary>
        private void ClearActiveThreadFileTransmissions()
        {
            if (_ActiveThreadFileTransmissions.Count > 0)
                _ActiveThreadFileTransmissions.Clear();
        }

        /// <summary>
        /// True when no upload thread is registered. It decides whether a drop joins a running
        /// upload and whether a finishing thread disconnects.
        /// </summary>
        private bool IsActiveThreadFileTransmissionsEmpty()
        {
            return _ActiveThreadFileTransmissions.Count == 0;
        }

        /// <summary>
        /// Brings the window forward, then sets the drop effect for the row under the cursor.
        /// Handled stops the event from routing further.
        /// </summary>
        void wlanListView_DragEnter(object sender, DragEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            this.Topmost = true;
            this.Topmost = false;

            if (IsAllowFileDrop(sender, e) == true)
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Recomputes the effect when the drag leaves the list, using the same test as DragOver.
        /// </summary>
        void wlanListView_DragLeave(object sender, DragEventArgs e)
        {
            if (IsAllowFileDrop(sender, e) == true)
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on every mouse move during a drag, so the cursor switches between Copy and None as
        /// it crosses rows that pass or fail IsAllowFileDrop.
        /// </summary>
        void wlanListView_DragOver(object sender, DragEventArgs e)
        {
            if (IsAllowFileDrop(sender, e) == true)
            {
                e.Effects = DragDropEffects.Copy;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles a drop on the list. It checks the row again, confirms with a Yes/No box whose
        /// default is Yes, then calls CopyFileOperation, which starts the connect and search steps.
        /// </summary>
        void wlanListView_Drop(object sender, DragEventArgs e)
        {
            int RowIndex = retrieveIndexUnderDragCursor();
            // ensure that you get the dropped index only if you
            // have dropped the Item the ListView not in btw.
            if (RowIndex == LISTVIEW_UNSELECTED_INDEX)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "]  the drop location is unrecognized.");
                return;
            }
            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "]  row index = " + RowIndex.ToString());

            if (e.Data.GetDataPresent(DataFormats.FileDrop) == false)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "]  DataFormat is not DataFormats.FileDrop");
                return;
            }

            // Paths still queued from an earlier drop that has not started uploading are dropped
            // here, before the user answers.
            ClearFileDropCollection();

            MessageBoxResult res = MessageBoxResult.No;
            string computerName = "";
            string msg = "";
            if (RetrieveComputerNameFromWlanCollection(RowIndex, out computerName) == true)
            {
                msg = string.Format("Do you want to send file(s) to {0}?", computerName);
            }
            else
            {
                msg = "Do you want to send file(s)?";
            }
            // The prompt blocks the UI thread; No or closing the box leaves the queue empty.
            res = MessageBox.Show(msg, WLAN_PRODUCT_NAME, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
            if (res != MessageBoxResult.Yes)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "]  Sending file(s) is cancel.");
                return;
            }

            statusbar_OnDisplayWlanNotification("Prepare for uploading files to remote computer.");
            CopyFileOperation(e, RowIndex);
        }

        /// <summary>
        /// Re-enables drops; worker threads call it through Dispatcher.Invoke.
        /// </summary>
        void wlanListView_EnableAllowDrop()
        {
            wlanListView.AllowDrop = true;
        }

        void wlanListView_DisableAllowDrop()
        {
            wlanListView.AllowDrop = false;
        }

        /// <summary>
        /// Writes the first status label. Worker threads reach it through Dispatcher.Invoke with
        /// the OnDisplayWlanNotification delegate.
        /// </summary>
        private void statusbar_OnDisplayWlanNotification(string statusDescription)
        {
            lblStatus1.Content = statusDescription;
        }

        private void statusbar3_OnDisplayWlanNotification(string statusDescription)
        {
        }

        /// <summary>
        /// Each image method takes a string only to fit the OnDisplayWlanNotification delegate; the
        /// argument is ignored.
        /// </summary>
        private void ImageTxDark_OnDisplayWlanNotification(string statusDescription)
        {
            image2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Icons/TX_dark.png"));
        }

        private void ImageTxLight_OnDisplayWlanNotification(string statusDescription)
        {
            image2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Icons/TX_light.png"));
        }

        private void ImageRxDark_OnDisplayWlanNotification(string statusDescription)
        {
            image3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Icons/RX_dark.png"));
        }

        private void ImageRxLight_OnDisplayWlanNotification(string statusDescription)
        {
            image3.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Icons/RX_light.png"));
        }

        /// <summary>
        /// First step of a send. It stores the drop row, finds which interface and list position
        /// hold the row's SSID, and then either adds the files to an upload already running to the
        /// same SSID, or connects and searches for the remote computer on a background thread.
        /// </summary>
        private void CopyFileOperation(DragEventArgs e, int dropRowIndex)
        {
            int idx = 0;
            string ssid = "";
            bool isExist = false;
            WirelessLanData item;
            WlanClient.WlanInterface iface;
            Wlan.WlanAvailableNetwork network;
            int idx2 = 0;
            string statusDescription = "";

            if (dropRowIndex == LISTVIEW_UNSELECTED_INDEX)
                return;

            _listViewDropIndex = dropRowIndex;
            item = _WirelessLanCollection[dropRowIndex];
            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] serviceSetId = " + item.serviceSetId);
            if (item.serviceSetId.Length == 0)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] serviceSetId is empty");
                return;
            }

            // idx2 ends as the interface index and idx as the position in that interface's network
            // list; a match on the third entry of the second interface gives idx2 1 and idx 2.
            idx2 = 0;
            WlanClient.WlanInterface[] wlanInterfaces = _wlanScaner.Interfaces;
            foreach (WlanClient.WlanInterface wlanIface in wlanInterfaces)
            {
                Wlan.WlanAvailableNetwork[] wlanBssEntries = wlanIface.GetAvailableNetworkList(0);
                idx = 0;
                foreach (Wlan.WlanAvailableNetwork wlanBssEntry in wlanBssEntries)
                {
                    ssid = ConvertToString_SSID(wlanBssEntry.dot11Ssid);
                    ssid.Trim();
                    if (ssid == item.serviceSetId)
                    {
                        isExist = true;
                        break;
                    }
                    idx++;
                }
                if (isExist == true)
                {
                    break;
                }
                idx2++;
            }
            if (isExist == false)
            {
                statusDescription = "Remote computer is not found.";
                statusbar_OnDisplayWlanNotification(statusDescription);
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: " + statusDescription);
                return;
            }

            statusbar_OnDisplayWlanNotification("Remote computer is found.");

            // The list is fetched again and indexed by idx, so the position found above must still
            // hold the same network.
            iface = _wlanScaner.Interfaces[idx2];
            Wlan.WlanAvailableNetwork[] wlanBssEntries2 = iface.GetAvailableNetworkList(0);
            network = wlanBssEntries2[idx];

            int iRetryIndex = 0;
            string[] myDroppedFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
            // While uploads run, a new drop is accepted only for the same SSID on a connected
            // interface, and its files start at once on a new thread. A different SSID gets a
            // status message; a disconnected interface gets nothing.
            if (IsActiveThreadFileTransmissionsEmpty() == false)
            {
                if (iface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                {
                    string currSSID = ConvertToString_SSID(network.dot11Ssid);
                    if (currSSID == _targetSelectedSsid)
                    {
                        statusDescription = string.Format("Ask permission before sending file to remote computer. (Total = {0})", myDroppedFiles.Count());
                        statusbar_OnDisplayWlanNotification(statusDescription);
                        Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] " + statusDescription);

                        _FileDropCollection.AddRange(myDroppedFiles);
                        DoAcceptFileTransferCallback(_FileDropCollection);
                    }
                    else
                    {
                        statusDescription = string.Format("Cannot copy file(s) to {0}, becuase file is copying to {1}.", currSSID, _targetSelectedSsid);
                        statusbar_OnDisplayWlanNotification(statusDescription);
                        Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] " + statusDescription);
                    }
                }
            }
            else
            {
                _FileDropCollection.AddRange(myDroppedFiles);
                Console.WriteLine("["+MethodBase.GetCurrentMethod().Name+"]  StringCollection.Count = " + _FileDropCollection.Count);

                Wlan.WlanInterfaceState state;
                // ConnectToSSID returns Connected, Disconnected or NotReady, and each case is
                // handled below.
                state = ConnectToSSID(iface, network);
                if (state == Wlan.WlanInterfaceState.Connected)
                {
                    Ping pingSender = new Ping();

                    statusDescription = string.Format("The WLAN interface is {0}.", state.ToString());
                    statusbar_OnDisplayWlanNotification(statusDescription);

                    // The remote computer is searched for on a thread of its own, so the window goes
                    // on answering. Drops wait until the search ends.
                    wlanListView_DisableAllowDrop();
                    Thread searchThread = new Thread(() =>
                    {
                        do
                        {
                            statusDescription = "Searching for the remote computer...";
                            Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { statusDescription });

                            _targetIPAddress = RetrieveGatewayIPAddress(iface.InterfaceName);
                            iRetryIndex = iRetryIndex + 1;
                            // The counter rises before this check, so the 20th pass gives up: that
                            // is 19 lookups with pings and 19 three-second sleeps, about 57 s plus
                            // ping time. iRetryIndex and statusDescription are locals captured by
                            // the lambda.
                            if (iRetryIndex == 20)
                            {
                                iRetryIndex = 0;
                                statusDescription = "Unable to connect to the remote computer. Please try again.";
                                // On giving up, the queued paths stay in _FileDropCollection until
                                // the next drop clears them.
                                MessageBox.Show(statusDescription, WLAN_PRODUCT_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                                statusDescription = " ";
                                Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { statusDescription });
                                Dispatcher.Invoke(new Action(wlanListView_EnableAllowDrop));
                                return;
                            }
                            // Only an address that is neither empty nor pre-DHCP is pinged; the
                            // first successful reply ends the search.
                            if (_targetIPAddress.Length > 0 && _targetIPAddress != "0.0.0.0" && _targetIPAddress.IndexOf("169.") != 0)
                            {
                                PingReply pingReply = pingSender.Send(_targetIPAddress);
                                if (pingReply.Status == IPStatus.Success)
                                {
                                    break;
                                }
                            }
                            Thread.Sleep(3 * 1000);
                        } while (true);

                        // Bind the actual target ssid for uploading files operation
                        _targetSelectedSsid = ConvertToString_SSID(network.dot11Ssid);
                        // DoAcceptFileTransferCallback sets image2, so it must run on the UI
                        // thread. This path goes straight to the StringCollection overload and
                        // skips the GUID lookup.
                        Dispatcher.Invoke(new Action(() => DoAcceptFileTransferCallback(_FileDropCollection)));
                        Dispatcher.Invoke(new Action(wlanListView_EnableAllowDrop));
                    });
                    searchThread.IsBackground = true;
                    searchThread.Start();
                }
                else if (state == Wlan.WlanInterfaceState.Disconnected)
                {
                    statusDescription = string.Format("The WLAN interface is {0}.", state.ToString());
                    statusbar_OnDisplayWlanNotification(statusDescription);
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] " + statusDescription);
                }
                else if (state == Wlan.WlanInterfaceState.NotReady)
                {
                    statusDescription = string.Format("The WLAN interface is {0}.", state.ToString());
                    statusbar_OnDisplayWlanNotification(statusDescription);
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: " + statusDescription);
                    _FileDropCollection.Clear();
                }
            }
        }

        /// <summary>
        /// Scans the rendered row containers in order and returns the first whose bounds contain
        /// the mouse, or -1. While containers are still being generated every lookup returns null,
        /// so the result is -1.
        /// </summary>
        private int retrieveIndexUnderDragCursor()
        {
            int RowIndex = LISTVIEW_UNSELECTED_INDEX;

            // Loop through all SSIDs in the ListView
            for (int idx = 0; idx < wlanListView.Items.Count; ++idx)
            {
                ListBoxItem item = RetrieveListBoxItem(idx);
                if (item == null)
                    continue; // Item has not been rendered yet. Can happen if mouse is dragged over before listview is completely rendered
                // check whether the Item bound is the same as the entire listview's bounds
                // basically tells us whether the Item is being dragged under the listview
                // or it is floating outside the bounds of the listview.
                // Floating ListView items are not counted.
                if (IsMouseCursorOver(item))
                {
                    RowIndex = idx;
                    break;
                }
            }
            return RowIndex;
        }

        /// <summary>
        /// Returns null until the generator reports ContainersGenerated, and for an index whose
        /// container is not realized.
        /// </summary>
        private ListViewItem RetrieveListViewItem(int index)
        {
            if (this.wlanListView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;

            return this.wlanListView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        /// <summary>
        /// ListViewItem derives from ListBoxItem, so this cast matches the list's row containers.
        /// It returns null under the same conditions as RetrieveListViewItem.
        /// </summary>
        private ListBoxItem RetrieveListBoxItem(int index)
        {
            if (this.wlanListView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return null;

            return this.wlanListView.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        /// <summary>
        /// GetDescendantBounds is in the target's own coordinates and the mouse position is taken
        /// relative to the target, so both are in the same space. Bounds 0,0,300,24 with the mouse
        /// at 10,30 give false.
        /// </summary>
        private bool IsMouseCursorOver(Visual target)
        {
            if (target == null)
            {
                return false;
            }

            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            Point mousePos = MouseUtilities.GetMousePosition(target);
            return bounds.Contains(mousePos);
        }

        /// <summary>
        /// Same ASCII decoding as ConvertToString_SSID, but static, for the static print helper
        /// below.
        /// </summary>
        static string GetStringForSSID(Wlan.Dot11Ssid ssid)
        {
            return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        }

        /// <summary>
        /// Writes the adapter's DNS, anycast, multicast and unicast addresses to the console. Each
        /// null collection is skipped.
        /// </summary>
        public static void ShowIPAddresses(IPInterfaceProperties adapterProperties)
        {
            IPAddressCollection dnsServers = adapterProperties.DnsAddresses;
            if (dnsServers != null)
            {
                foreach (IPAddress dns in dnsServers)
                {
                    Console.WriteLine("  DNS Servers ............................. : {0}", dns.ToString());
                }
            }

            IPAddressInformationCollection addressInfo = adapterProperties.AnycastAddresses;
            if (addressInfo != null)
            {
                foreach (IPAddressInformation address in addressInfo)
                {
                    Console.WriteLine("  Anycast Address .......................... : {0} {1} {2}",
                        address.Address,
                        address.IsTransient ? "Transient" : "",
                        address.IsDnsEligible ? "DNS Eligible" : "");
                }
                Console.WriteLine();
            }

            MulticastIPAddressInformationCollection multicast = adapterProperties.MulticastAddresses;
            if (multicast != null)
            {
                foreach (IPAddressInformation multicastIPInfo in multicast)
                {
                    Console.WriteLine("  Multicast Address ....................... : {0} {1} {2}",
                        multicastIPInfo.Address,
                        multicastIPInfo.IsTransient ? "Transient" : "",
                        multicastIPInfo.IsDnsEligible ? "DNS Eligible" : "");
                }
                Console.WriteLine();
            }

            UnicastIPAddressInformationCollection uniCast = adapterProperties.UnicastAddresses;
            if (uniCast != null)
            {
                string longForm = "dddd, MMMM dd, yyyy  hh:mm:ss tt";
                foreach (UnicastIPAddressInformation uniCastIPInfo in uniCast)
                {
                    Console.WriteLine("  Unicast Address ......................... : {0}",
                        uniCastIPInfo.Address);
                    Console.WriteLine("     Prefix Origin ........................ : {0}",
                        uniCastIPInfo.PrefixOrigin);
                    Console.WriteLine("     Suffix Origin ........................ : {0}",
                        uniCastIPInfo.SuffixOrigin);
                    Console.WriteLine("     Duplicate Address Detection .......... : {0}",
                        uniCastIPInfo.DuplicateAddressDetectionState);

                    // Lifetimes are seconds from now, converted to a local time; a valid lifetime
                    // of 86400 prints a moment one day ahead.
                    DateTime expires = DateTime.UtcNow + TimeSpan.FromSeconds(uniCastIPInfo.AddressValidLifetime);
                    expires = expires.ToLocalTime();
                    Console.WriteLine("     Valid Life Time ...................... : {0}",
                        expires.ToString(longForm, CultureInfo.CurrentCulture));

                    expires = DateTime.UtcNow + TimeSpan.FromSeconds(uniCastIPInfo.AddressPreferredLifetime);
                    expires = expires.ToLocalTime();
                    Console.WriteLine("     Preferred life time .................. : {0}",
                        expires.ToString(longForm, CultureInfo.CurrentCulture));

                    expires = DateTime.UtcNow + TimeSpan.FromSeconds(uniCastIPInfo.DhcpLeaseLifetime);
                    expires = expires.ToLocalTime();
                    Console.WriteLine("     DHCP Leased Life Time ................ : {0}",
                        expires.ToString(longForm, CultureInfo.CurrentCulture));
                }
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Console dump of one interface's radio and connection fields, followed by its IP
        /// properties.
        /// </summary>
        static void print_wlanIface_info(WlanClient.WlanInterface wlanIface)
        {
            Console.WriteLine(" wlanIface.Channel={0}\n", wlanIface.Channel);
            Console.WriteLine(" wlanIface.BssType={0}\n", wlanIface.BssType);
            Console.WriteLine(" wlanIface.Autoconf={0}\n", wlanIface.Autoconf);

            Console.WriteLine("wlanIface.CurrentOperationMode={0}\n", wlanIface.CurrentOperationMode);
            Console.WriteLine(" wlanIface.CurrentConnection.wlanConnectionMode={0}", wlanIface.CurrentConnection.wlanConnectionMode);
            Console.WriteLine(" wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid={0}", GetStringForSSID(wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid));
            Console.WriteLine(" wlanIface.CurrentConnection.wlanConnectionMode={0}", GetStringForSSID(wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid));
            Console.WriteLine(" wlanIface.CurrentConnection.wlanConnectionMode={0}", wlanIface.CurrentConnection.wlanAssociationAttributes.wlanSignalQuality);
            Console.WriteLine("wlanIface.RSSI={0}\n", wlanIface.RSSI);
            Console.WriteLine("wlanIface.RadioState={0}\n", wlanIface.RadioState.numberofItems);

            IPInterfaceProperties properties = wlanIface.NetworkInterface.GetIPProperties();
            ShowIPAddresses(properties);
        }

        /// <summary>
        /// Returns Connected at once when the interface is already on the same SSID. Otherwise a
        /// network flagged exactly HasProfile gets one synchronous connect by its profile name. Any
        /// other network gets a new profile with WLAN_PASSPHRASE if none exists and up to two
        /// connects. Profile failure or an exception yields NotReady.
        /// </summary>
        private Wlan.WlanInterfaceState ConnectToSSID(WlanClient.WlanInterface wlanIface, Wlan.WlanAvailableNetwork network)
        {
            Wlan.WlanInterfaceState retVal = new Wlan.WlanInterfaceState();
            // When a profile already exists this keeps its default value, and the connect loop
            // below runs only if that default equals Success.
            Wlan.WlanReasonCode reasonCode = new Wlan.WlanReasonCode();
            try
            {
                retVal = wlanIface.InterfaceState;

                if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                {
                    string currSSID = ConvertToString_SSID(wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                    string selectSSID = ConvertToString_SSID(network.dot11Ssid);
                    if (currSSID == selectSSID)
                    {
                        Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "]" + retVal.ToString());
                        return retVal;
                    }
                }

                retVal = Wlan.WlanInterfaceState.Disconnected;
                // An equality test, not a bit test: HasProfile combined with any other flag takes
                // the else branch.
                if (network.flags == Wlan.WlanAvailableNetworkFlags.HasProfile)
                {
                    bool isConnectSynchronously = wlanIface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, network.profileName, 5000);
                    if (isConnectSynchronously == true)
                    {
                        Console.WriteLine("connection complete");
                        retVal = Wlan.WlanInterfaceState.Connected;
                    }
                    else
                        Console.WriteLine("* no connection complete *");
                }
                else
                {
                    string ssid = ConvertToString_SSID(network.dot11Ssid);
                    WirelessProfile wifiProfile = new WirelessProfile();
                    bool isExist = wifiProfile.isProfileExist(wlanIface, ssid);
                    if (isExist == false)
                    {
                        string new_SsidHexadecimal = ConvertToHex_SSID(network.dot11Ssid);
                        string new_SsidPassword = WLAN_PASSPHRASE;
                        // An empty XML result skips SetProfile, so reasonCode keeps its default
                        // value.
                        string new_profileXml = wifiProfile.CreateWirelessProfile(ssid, new_SsidHexadecimal, new_SsidPassword, network.dot11DefaultAuthAlgorithm);
                        if (new_profileXml.Length > 0)
                        {
                            // Stores the profile for all users and allows it to overwrite an
                            // existing one.
                            reasonCode = wlanIface.SetProfile(Wlan.WlanProfileFlags.AllUser, new_profileXml, true);
                        }
                    }

                    if (reasonCode == Wlan.WlanReasonCode.Success)
                    {
                        int trycount = 0;
                        do
                        {
                            // The SSID text is passed as the profile name, so the profile must be
                            // registered under that name. The loop makes at most two attempts,
                            // each with a 5000 timeout.
                            bool isConnectSynchronously = wlanIface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid, 5000);
                            if (isConnectSynchronously == true)
                            {
                                Console.WriteLine("connection complete");
                                retVal = Wlan.WlanInterfaceState.Connected;
                            }
                            else
                            {
                                Console.WriteLine("* no connection complete *");
                                retVal = Wlan.WlanInterfaceState.Disconnected;
                            }

                            trycount++;

                        } while (retVal == Wlan.WlanInterfaceState.Disconnected && trycount < 2);
                    }
                    else
                    {
                        Console.WriteLine("["+MethodBase.GetCurrentMethod().Name+"] create wireless profile is failed w/err "+reasonCode+".");
                        retVal = Wlan.WlanInterfaceState.NotReady;
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
                retVal = Wlan.WlanInterfaceState.NotReady;
            }

            return retVal;
        }

        /// <summary>
        /// Deletes the profile of every connected interface whose SSID equals _targetSelectedSsid.
        /// An empty target does nothing, and _targetSelectedSsid stays set afterwards.
        /// </summary>
        private void DisconnectToSSID()
        {
            string targetSsid = "";
            string currSsid = "";
            string profileName = "";
            bool isSuccess = false;

            try
            {
                targetSsid = _targetSelectedSsid;
                if (targetSsid.Length == 0)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] targetSsid is empty.");
                    return;
                }

                WlanClient.WlanInterface[] wlanInterfaces = _wlanScaner.Interfaces;
                foreach (WlanClient.WlanInterface wlanIface in wlanInterfaces)
                {
                    if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected)
                    {
                        currSsid = ConvertToString_SSID(wlanIface.CurrentConnection.wlanAssociationAttributes.dot11Ssid);
                        if (currSsid == targetSsid)
                        {
                            profileName = wlanIface.CurrentConnection.profileName;
                            wlanIface.DeleteProfile(profileName);
                            isSuccess = true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }

            if (isSuccess == true)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Disconnect with {0}.", targetSsid);
            }
            else
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Unable to disconnect with {0}.", targetSsid);
            }
        }

        /// <summary>
        /// Uses its own WlanClient. On each interface it deletes the first profile whose XML
        /// contains ssid as a substring, so "P2P-LAB1" also matches a profile for "P2P-LAB10". With
        /// bPrefixP2P, ssid must contain "P2P-".
        /// </summary>
        private void DeleteWirelessProfile(string ssid, bool bPrefixP2P)
        {
            WlanClient myScaner;
            bool isExist = false;
            string profileName = "";

            string xmlContent = "";

            if (ssid.Length == 0)
                return;

            string tmpSsid = ssid;

            try
            {
                // This function supports the following profile management functions:
                // * Creating and deleting profiles.
                // * Reading the contents of a profile.
                // * Listing all profiles on a specified interface.

                if (ssid.Length == 0)
                    return;

                if (bPrefixP2P == true)
                {
                    if (ssid.IndexOf("P2P-") == -1)
                        return;
                }

                // Create a Native WiFi client
                myScaner = new WlanClient();

                WlanClient.WlanInterface[] wlanInterfaces = myScaner.Interfaces;
                foreach (WlanClient.WlanInterface wlanIface in wlanInterfaces)
                {
                    Wlan.WlanProfileInfo[] profileInfos = wlanIface.GetProfiles();
                    foreach (Wlan.WlanProfileInfo profileInfo in profileInfos)
                    {
                        xmlContent = "";
                        xmlContent = wlanIface.GetProfileXml(profileInfo.profileName);
                        if (xmlContent.Length == 0)
                            continue;

                        // condition #2                    
                        if (xmlContent.IndexOf(ssid) != -1)
                        {
                            isExist = true;
                            profileName = profileInfo.profileName;
                            wlanIface.DeleteProfile(profileInfo.profileName);
                            // This break leaves only the profile loop, so at most one profile is
                            // deleted per interface.
                            break;
                        }
                    }
                }

                if (isExist == true)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] The {0}'s {1} wireless profile is deleted. (condition #2)", tmpSsid, profileName);
                }
                else
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] The {0}'s wireless profile is not deleted. (condition #2)", tmpSsid);
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Returns the first IPv4 unicast address of the adapter whose Name equals interfaceName,
        /// or "" when there is none.
        /// </summary>
        private string RetrieveIPAddress(string interfaceName)
        {
            string ipAddr;
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            ipAddr = "";
            foreach (NetworkInterface ni in nis)
            {
                if (ni.Name == interfaceName)
                {
                    IPInterfaceProperties properties = ni.GetIPProperties();
                    UnicastIPAddressInformationCollection unicast = properties.UnicastAddresses;
                    if (unicast == null)
                    {
                        break;
                    }
                    foreach (UnicastIPAddressInformation uni in unicast)
                    {
                        if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddr = uni.Address.ToString();
                            break;
                        }
                    }
                    if (ipAddr.Length > 0)
                    {
                        break;
                    }
                }
            }

            return ipAddr;
        }

        /// <summary>
        /// Returns the first IPv4 gateway of the named adapter, or "" when none is assigned yet, as
        /// happens before DHCP completes.
        /// </summary>
        private string RetrieveGatewayIPAddress(string interfaceName)
        {
            string ipAddr;
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            ipAddr = "";
            foreach (NetworkInterface ni in nis)
            {
                if (ni.Name == interfaceName)
                {
                    GatewayIPAddressInformationCollection gatewaysCol = ni.GetIPProperties().GatewayAddresses;
                    if (gatewaysCol == null)
                    {
                        break;
                    }
                    foreach (GatewayIPAddressInformation gateway in gatewaysCol)
                    {
                        if (gateway.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddr = gateway.Address.ToString();
                            break;
                        }
                    }
                    if (ipAddr.Length > 0)
                    {
                        break;
                    }
                }
            }

            return ipAddr;
        }

        /// <summary>
        /// Checks both values and packs them as "mac,ssid" for the single-string delegate.
        /// Dispatcher.Invoke then runs the add on the UI thread, where UpdateDisplay also changes
        /// _SenderCollection.
        /// </summary>
        public void tcplistener_OnServerSenderAddSsid(string macAddress, string ssid)
        {
            if (macAddress.Length == 0)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] ipAddress is empty.");
                return;
            }
            if (ssid.Length == 0)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] ssid is empty.");
                return;
            }

            string keyAndValue = macAddress + "," + ssid;
            this.Dispatcher.Invoke(new OnAddSenderSsidInCollectionCallbackProc(tcplistener_OnAddSenderSsidInCollection), new object[] { keyAndValue });
        }

        /// <summary>
        /// Splits on commas and keeps parts 0 and 1, so an SSID containing a comma is cut at it:
        /// "AA-BB,P2P-LAB1" gives key AA-BB and value P2P-LAB1. A MAC already present keeps its
        /// first SSID.
        /// </summary>
        private void tcplistener_OnAddSenderSsidInCollection(string keyAndValue)
        {
            string mac = "";
            string ssid = "";
            string[] pairs = keyAndValue.Split(new char[] { ',' });
            mac = pairs[0];
            ssid = pairs[1];

            if (_SenderCollection.Count == 0)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Add {0}:{1}", mac, ssid);
                // Both branches add the same way; a new key is added whether or not the dictionary
                // is empty.
                _SenderCollection.Add(mac, ssid);
            }
            else
            {
                string tmpValue = "";
                if (_SenderCollection.TryGetValue(mac, out tmpValue) == true)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] {0}:{1} is exist.", mac, ssid);
                }
                else
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Add {0}:{1}.", mac, ssid);
                    _SenderCollection.Add(mac, ssid);
                }
            }
        }

        /// <summary>
        /// Asks each interface to scan; results appear in later list refreshes. UpdateUIThread
        /// calls this on every 12th cycle, about once a minute.
        /// </summary>
        private void RequestScanForAvailableNetworks()
        {
            WlanClient.WlanInterface[] wlanInterfaces = _wlanScaner.Interfaces;
            foreach (WlanClient.WlanInterface wlanIface in wlanInterfaces)
            {
                wlanIface.Scan();
            }
        }

        /// <summary>
        /// Refreshes the network rows and the active-connection labels together.
        /// </summary>
        private void UpdateAvailableNetworks()
        {
            UpdateSsidListView();
            UpdateActiveWirelessNetworkInformation();
        }

        #region TrayIcon Menu

        // Exit
        private void TrayIcon_Menu_Exit(object sender, EventArgs e)
        {
            // Stops a running hosted network, then sets the flag so Closing allows the close and
            // Closed runs its cleanup.
            if (myApp.IsVirtualRouterServiceConnected)
            {
                if (myApp.VirtualRouter.IsStarted())
                {
                    myApp.VirtualRouter.Stop();
                }
            }
            m_bCloseMainWindow = true;
            this.Close();
        }

        // LiveUpdate
        private static void TrayIcon_Menu_LiveUpdate(object sender, EventArgs e)
        {
            // Starts the external update program through the shell; a failure to start is only
            // logged.
            try
            {
                System.Diagnostics.Process.Start("UpdExe.exe", "/wfs");
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }
        }

        // Help
        private void TrayIcon_Menu_Help(object sender, EventArgs e)
        {
            try
            {
                // Opens the help file through the shell's file association; a failure is only
                // logged.
                System.Diagnostics.Process.Start("WiFiShare.chm");
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }
        }

        // Check for updates
        private static void TrayIcon_Menu_CheckforUpdates(object sender, EventArgs e)
        {
            // Static so the static WndProc can call it from the system menu.
            TrayIcon_Menu_LiveUpdate(sender, e);
        }

        // About
        private void TrayIcon_Menu_About(object sender, EventArgs e)
        {
            ShowAboutBox();
        }

        // Windows explorer
        private void TrayIcon_Menu_Manage(object sender, EventArgs e)
        {
            // Restores the window, brings it forward, and shows it again if Closing hid it.
            this.WindowState = WindowState.Normal;
            this.Topmost = true;
            this.Topmost = false;

            if (this.Visibility == Visibility.Hidden)
                this.Show();
        }

        // User download directory
        private void TrayIcon_Menu_LocalShareDirectory(object sender, EventArgs e)
        {
            // Opens the AirFileDownloads folder under the user's Documents folder; if it is
            // missing, Process.Start throws and the error is only logged.
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            path += @"\AirFileDownloads";

            try
            {
                System.Diagnostics.Process.Start(path);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the submenu each time it opens so that only the item for the current Mode is
        /// checked: 0 Hotspot, 1 File Transfer, 2 WiFi. Any other value checks nothing.
        /// </summary>
        private void TrayIcon_Menu_ModeChoice(object sender, EventArgs e)
        {
            System.Windows.Forms.ToolStripMenuItem thisToolStripMenuItem;
            thisToolStripMenuItem = (System.Windows.Forms.ToolStripMenuItem)sender;

            thisToolStripMenuItem.DropDownItems.Clear();

            System.Windows.Forms.ToolStripMenuItem itemSoftAP = new System.Windows.Forms.ToolStripMenuItem("Hotspot");
            System.Windows.Forms.ToolStripMenuItem itemAirFile = new System.Windows.Forms.ToolStripMenuItem("File Transfer");
            System.Windows.Forms.ToolStripMenuItem itemDisable = new System.Windows.Forms.ToolStripMenuItem("WiFi");
            itemSoftAP.Click += new EventHandler(TrayIcon_Menu_ModeChoice_SoftAP);
            itemAirFile.Click += new EventHandler(TrayIcon_Menu_ModeChoice_AirFile);
            itemDisable.Click += new EventHandler(TrayIcon_Menu_ModeChoice_Disable);

            switch (Settings.Default.Mode)
            {
                case 0: itemSoftAP.Checked = true; break;
                case 1: itemAirFile.Checked = true; break;
                case 2: itemDisable.Checked = true; break;
            }
            thisToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { itemSoftAP, itemAirFile, itemDisable });
        }

        /// <summary>
        /// Applies Settings.Default.Mode. It first stops a running hosted network and the listener,
        /// then for mode 0 or 1 sets the SSID and password and starts the router on the sharable
        /// connection with the matching Guid. If the router is not running afterwards, Mode falls
        /// back to 2. In mode 1 it also starts the TCP listener thread.
        /// </summary>
        private void sethostednetwork()
        {
            if (myApp.IsVirtualRouterServiceConnected)
            {
                if (myApp.VirtualRouter.IsStarted())
                {
                    myApp.VirtualRouter.Stop();
                }
                lblStatus.Content = "Mode : WiFi";
                if (threadServer != null)
                {
                    if (threadServer.ThreadState == ThreadState.Running)
                    {
                        Listener.Stop();
                    }
                }

                int Mode = Settings.Default.Mode;
                string SSID = "";
                string Password = "";
                // In mode 1 the Guid stays Guid.Empty, so Start is called only for a sharable
                // connection whose Guid is empty; with none, IsStarted stays false and the mode
                // falls back to 2.
                Guid Guid = Guid.Empty;
                switch (Mode)
                {
                    case 0: SSID = Settings.Default.SSID;
                        Password = Settings.Default.Password;
                        Guid = Settings.Default.SharedConGuid;
                        break;
                    case 1: SSID = Settings.Default.P2P_SSID;
                        Password = Settings.Default.P2P_Password;
                        break;
                    // Mode 2 returns here, leaving the router stopped and the label on "Mode :
                    // WiFi".
                    case 2: return;
                }
                myApp.VirtualRouter.SetConnectionSettings(SSID, 100);
                myApp.VirtualRouter.SetPassword(Password);

                if (myApp.IsVirtualRouterServiceConnected)
                {
                    SharableConnection[] shareableConnections = myApp.VirtualRouter.GetSharableConnections();

                    foreach (SharableConnection connection in shareableConnections)
                    {
                        if (connection.Guid == Guid)
                        {
                            if (!myApp.VirtualRouter.Start(connection))
                            {
                                string str = "Wi-Fi Share SoftAP could not be started!";
                                lblStatus.Content = str;
                                System.Windows.MessageBox.Show(str, this.Title);
                            }
                            break;
                        }
                    }
                    if (myApp.VirtualRouter.IsStarted() == false)
                    {
                        Settings.Default.Mode = 2;
                        Settings.Default.Save();
                        return;
                    }
                }

                if (Mode == 0)
                    lblStatus.Content = "Mode : Hotspot" + "\t" + "SSID : " + SSID;
                else
                    lblStatus.Content = "Mode : File Transfer" + "\t" + "SSID : " + SSID;

                if (Mode == 1)
                {
                    // A new listener thread is created each time mode 1 is applied; the previous
                    // listener was stopped above.
                    threadServer = new Thread(ServerProcessThread);
                    threadServer.Start();
                }
            }
            else
            {
                Settings.Default.Mode = 2;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Listens on WLAN_HOST_PORT on every local address and hands each accepted client to a
        /// background HandleServerRequestThread. The loop ends only through an exception, for
        /// example when Listener.Stop makes the blocking accept throw; it is logged.
        /// </summary>
        private void ServerProcessThread()
        {
            string statusDescription = "";
            IPAddress IpAddress = Dns.GetHostEntry("localhost").AddressList[0];

            try
            {
                Listener = new TcpListener(WLAN_HOST_PORT);
                Listener.Start();

                Console.WriteLine("Server is up at port {0}", WLAN_HOST_PORT);
                Console.WriteLine("Waiting for the connection...");
                // Waits three seconds before posting the first status text.
                Thread.Sleep(3 * 1000);

                do
                {
                    statusDescription = "Waiting for incoming connection requests";
                    Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { statusDescription });

                    TcpClient connection = Listener.AcceptTcpClient();

                    statusDescription = "Accepts a pending connection request.";
                    Dispatcher.Invoke(new OnDisplayWlanNotification(statusbar_OnDisplayWlanNotification), new object[] { statusDescription });

                    Thread thread1 = new Thread(new ParameterizedThreadStart(HandleServerRequestThread));
                    thread1.IsBackground = true;
                    thread1.Start(connection);
                } while(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Passes the client to ClientClassEx.startListen, then checks once a second until its
        /// status reports a closed connection or a refused file, the socket reports disconnected,
        /// or a socket error other than WouldBlock occurs.
        /// </summary>
        private void HandleServerRequestThread(object param)
        {
            TcpClient connection = (TcpClient)param;

            Socket s;
            Byte[] b = new Byte[1];
            ClientClassEx clientClassEx = new ClientClassEx();

            clientClassEx.startListen(connection);

            do
            {
                if (clientClassEx.Status == ServerListenerState.SLS_RECEIVE_CLOSE_CONNECTION)
                    break;
                if (clientClassEx.Status == ServerListenerState.SLS_DISALLOW_SENDING_FILE)
                    break;

                try
                {
                    s = connection.Client;
                    if (!connection.Connected)
                    {
                        Console.WriteLine("Disconnected! LV");
                        break;
                    }

                    // The remote address is read each second, which also tests that the socket
                    // still answers; the value itself is not used.
                    string remoteIp = ((IPEndPoint)s.RemoteEndPoint).Address.ToString();

                    Console.WriteLine("Connected!");
                }
                catch (SocketException e)
                {
                    // WouldBlock (Winsock error 10035) means the socket is still alive, so only
                    // other errors end the loop.
                    if (e.SocketErrorCode == SocketError.WouldBlock)
                        Console.WriteLine("Still Connected, but the Send would block");
                    else
                    {
                        Console.WriteLine("Disconnected: error code {0}!", e.NativeErrorCode);
                        break;
                    }
                }
                Thread.Sleep(1000);
            } while (true);
        }

        /// <summary>
        /// Each mode item saves its mode before sethostednetwork reads it back.
        /// </summary>
        private void TrayIcon_Menu_ModeChoice_SoftAP(object sender, EventArgs e)
        {
            Settings.Default.Mode = 0;
            Settings.Default.Save();

            sethostednetwork();
        }

        private void TrayIcon_Menu_ModeChoice_AirFile(object sender, EventArgs e)
        {
            Settings.Default.Mode = 1;
            Settings.Default.Save();

            sethostednetwork();
        }

        private void TrayIcon_Menu_ModeChoice_Disable(object sender, EventArgs e)
        {
            Settings.Default.Mode = 2;
            Settings.Default.Save();

            sethostednetwork();
        }

        /// <summary>
        /// The mode settings are reapplied only when the dialog closes with a true result.
        /// </summary>
        private void TrayIcon_Menu_Settings(object sender, EventArgs e)
        {
            WindowSettings window = new WindowSettings();
            window.ShowDialog();
            if (window.DialogResult.HasValue && window.DialogResult.Value)
            {
                sethostednetwork();
            }
        }

        // Reset Router
        private void TrayIcon_Menu_ResetRouter(object sender, EventArgs e)
        {
            // Stops the router, starts the reset program and reapplies the mode. Process.Start
            // does not wait, so sethostednetwork runs while the reset program may still be
            // working.
            if (myApp.IsVirtualRouterServiceConnected)
            {
                if (myApp.VirtualRouter.IsStarted())
                {
                    myApp.VirtualRouter.Stop();
                }

                try
                {
                    System.Diagnostics.Process.Start("AirSmartReset.exe");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
                }
                sethostednetwork();
            }
        }

        /// <summary>
        /// Minimizing removes the taskbar button, and any other state restores it; the tray icon
        /// stays either way.
        /// </summary>
        private void WindowMain_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                this.ShowInTaskbar = false;
            }
            else
            {
                this.ShowInTaskbar = true;
            }
        }

        #endregion

        // MouseDoubleClick
        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            // Toggles between Normal and Minimized. A maximized window counts as not Normal and is
            // restored to Normal.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Minimized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
                this.Topmost = true;
                this.Topmost = false;
            }
        }

        void WiFiScanerWindow_Closed(object sender, EventArgs e)
        {
            // Aborts the foreground refresh thread, which never ends on its own.
            threadUpdateUI.Abort();
            // A listener exists once File Transfer mode was chosen. The saved mode may have been
            // reset to 2 since, while the server thread still listens.
            if (Listener != null)
            {
                Listener.Stop();
            }
            trayIcon.Hide();
            // Hiding and disposing the icon removes it from the tray at once.
            trayIcon.Dispose();
        }

        /// <summary>
        /// Every five seconds refreshes the network list, the labels and the tray state on the UI
        /// thread; a scan is requested when idx is 0, 12, 24 and so on, about once a minute. Each
        /// Invoke blocks until the UI thread has run the call.
        /// </summary>
        private void UpdateUIThread()
        {
            int idx = 0;
            while (true)
            {
                if ((idx % 12) == 0)
                    this.Dispatcher.Invoke(new Action(RequestScanForAvailableNetworks));
                idx++;
                this.Dispatcher.Invoke(new Action(UpdateAvailableNetworks));
                this.Dispatcher.Invoke(new Action(UpdateDisplay));
                Thread.Sleep(1000 * 5);
            }
        }

        void myApp_VirtualRouterServiceDisconnected(object sender, EventArgs e)
        {
            // Only the tray text changes; UpdateUIDisplay also reacts on its next cycle.
            trayIcon.Text = "Disabled";
        }

        void myApp_VirtualRouterServiceConnected(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// After refreshing the tray, prunes _SenderCollection: a key stays only if a connected
        /// peer's uppercased MAC equals it, and no peers at all clears it. Keys A and B with one
        /// peer "a" keep A and remove B, so keys must be stored in uppercase to survive.
        /// </summary>
        private void UpdateDisplay()
        {
            UpdateUIDisplay();

            if (myApp.IsVirtualRouterServiceConnected)
            {
                // Check whether SenderCollection's key in peers collection
                if (_SenderCollection.Count > 0)
                {
                    ConnectedPeer[] peers = myApp.VirtualRouter.GetConnectedPeers();
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] peers.count = {0}", peers.Count());
                    if (peers.Count() > 0)
                    {
                        bool isExist = false;
                        // The loop walks a copy of the keys, because removing entries while
                        // enumerating Keys directly would throw.
                        var keyCol = _SenderCollection.Keys.ToList();
                        try
                        {
                            foreach (string key in keyCol)
                            {
                                isExist = false;
                                foreach (ConnectedPeer peer in peers)
                                {
                                    if (key == peer.MacAddress.ToUpper())
                                    {
                                        isExist = true;
                                        break;
                                    }
                                }

                                if (isExist == false)
                                {
                                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Remove the value with the " + key + " key from the _SenderCollection object.");
                                    _SenderCollection.Remove(key);
                                }

                                if (_SenderCollection.Count == 0)
                                {
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
                        }
                    }
                    else
                    {
                        if (_SenderCollection.Count > 0)
                        {
                            Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Remove all keys and values from _SenderCollection object.");
                            _SenderCollection.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs the window handle, so Loaded calls it. Items go in by position 5 to 7, and the
        /// hook below sends their commands to WndProc.
        /// </summary>
        private void AddSystemMenuItems()
        {
            // Obtain the window handle for WPF application
            IntPtr mainWindowPtr = (new WindowInteropHelper(this)).Handle;

            // Get the system menu HMENU for this window
            IntPtr sysMenu = GetSystemMenu(mainWindowPtr, false);

            // Append separator
            InsertMenu(sysMenu, 5, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);

            // Append menu items
            InsertMenu(sysMenu, 6, MF_BYPOSITION, _UpdateSysMenuID, "Check for Updates...");
            InsertMenu(sysMenu, 7, MF_BYPOSITION, _AboutSysMenuID, "About...");

            // Hook WndProc, it will allow us queueing the messages for the menu items
            HwndSource source = HwndSource.FromHwnd(mainWindowPtr);
            source.AddHook(new HwndSourceHook(WndProc));
        }

        // WndProc is a window procedure. It handles and processes all messages that come to a particular window.
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam,
                                      IntPtr lParam, ref bool handled)
        {
            // wParam is compared directly with the two ids. Setting handled stops default
            // processing for those commands only, and all other messages pass through untouched.
            if (msg == WM_SYSCOMMAND)
            {
                switch (wParam.ToInt32())
                {
                    case _AboutSysMenuID:
                        ShowAboutBox();
                        handled = true;
                        break;
                    case _UpdateSysMenuID:
                        TrayIcon_Menu_CheckforUpdates(null, EventArgs.Empty);
                        handled = true;
                        break;
                    default:
                        // Not our menu items, do nothing
                        break;
                }
            }

            return IntPtr.Zero;
        }

        private static void ShowAboutBox()
        {
            MessageBox.Show(
                AssemblyAttributes.AssemblyProduct + " " +
                AssemblyAttributes.AssemblyVersion + Environment.NewLine +
                Environment.NewLine +
                "Licensed under the Microsoft Public License (Ms-PL)" +
                Environment.NewLine +
                Environment.NewLine +
                AssemblyAttributes.AssemblyCopyright +
                Environment.NewLine,
                "About " + AssemblyAttributes.AssemblyProduct + "...");
        }

        /// <summary>
        /// Sets the tray text and icon from the router state every cycle. Whenever the service is
        /// disconnected or the router is not started, Mode is set to 2 and saved, so a mode that
        /// failed to start reverts within five seconds.
        /// </summary>
        private void UpdateUIDisplay()
        {
            bool isVirtualRouterRunning = false;
            bool isSsidRunning = false;

            if (myApp.IsVirtualRouterServiceConnected)
            {
                isVirtualRouterRunning = true;
                try
                {
                    if (myApp.VirtualRouter.IsStarted())
                    {
                        isSsidRunning = false;
                        trayIcon.Text = " Wi-Fi share (Running)";
                        // A new Icon is built from the resource stream on every cycle that reaches
                        // this branch.
                        trayIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("icons/virtualrouterenabled.ico", UriKind.Relative)).Stream);
                        this.isVirtualRouterRunning = true;
                    }
                    else
                    {
                        Settings.Default.Mode = 2;
                        Settings.Default.Save();
                        isSsidRunning = true;
                        trayIcon.Text = "Wi-Fi Share (Disabled)";
                        trayIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("icons/virtualrouterdisabled.ico", UriKind.Relative)).Stream);
                        this.isVirtualRouterRunning = false;
                    }
                }
                catch
                {
                    isVirtualRouterRunning = false;
                    isSsidRunning = false;
                }
            }
            else
            {
                Settings.Default.Mode = 2;
                Settings.Default.Save();
                trayIcon.Text = "Wi-Fi Share (Disabled)";
                trayIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("icons/virtualrouterdisabled.ico", UriKind.Relative)).Stream);
            }
        }

        /// <summary>
        /// Does the same as the tray's Reset Router item: stop, launch the reset program, reapply
        /// the mode.
        /// </summary>
        private void ResetBtn_Click(object sender, RoutedEventArgs e)
        {
            if (myApp.IsVirtualRouterServiceConnected)
            {
                if (myApp.VirtualRouter.IsStarted())
                {
                    myApp.VirtualRouter.Stop();
                }

                try
                {
                    System.Diagnostics.Process.Start("AirSmartReset.exe");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[" + MethodBase.GetCurrentMethod().Name + "] Error: {0}", ex.ToString());
                }

                sethostednetwork();
            }
        }

        /// <summary>
        /// Carries the packed "mac,ssid" string so the add can be dispatched with a single
        /// argument.
        /// </summary>
        public delegate void OnAddSenderSsidInCollectionCallbackProc(string keyAndValue);

        /// <summary>
        /// Lets WaitForObtainDhcpIpAddressThread run wlanIface_OnConnectedEx on the UI thread with
        /// the interface GUID.
        /// </summary>
        public delegate void OnConnectedCallbackProc(Guid interfaceGuid);

        /// <summary>
        /// Shared single-string delegate through which worker threads update the status label and
        /// the TX/RX images.
        /// </summary>
        private delegate void OnDisplayWlanNotification(string statusDescription);
    }
}
