/*
 * Edits the saved hosted-network SSID and password and the connection to share. The constructor
 * fills the fields from Settings.Default and, while the router service is connected, lists the
 * service's sharable connections. OK writes the fields back and saves them, while Cancel changes
 * nothing. Setting DialogResult closes a dialog opened with ShowDialog and hands it the outcome.
 */
using System.Linq;
using System.Windows;
using VirtualRouterClient.Properties;
using VirtualRouterClient.VirtualRouterService;

namespace VirtualRouterClient
{
    /// <summary>
    /// Interaction logic for WindowSettings.xaml
    /// </summary>
    public partial class WindowSettings : Window
    {
        private App myApp = (App)Application.Current;

        public WindowSettings()
        {
            InitializeComponent();

            txtSsid.Text = Settings.Default.SSID;
            txtPassword.Text = Settings.Default.Password;

            // The connections to share come from the router service, so they are listed only
            // while it is connected.
            if (myApp.IsVirtualRouterServiceConnected)
            {
                SharableConnection[] connections = myApp.VirtualRouter.GetSharableConnections();
                cmbSharedConnection.ItemsSource = connections;
                // When no listed connection has the saved Guid, FirstOrDefault gives null and
                // nothing is selected.
                cmbSharedConnection.SelectedItem = connections.FirstOrDefault(c => c.Guid == Settings.Default.SharedConGuid);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.SSID = txtSsid.Text;
            Settings.Default.Password = txtPassword.Text;
            // With no selection (the service was not connected, or nothing was picked), the saved
            // Guid is kept, not cleared.
            SharableConnection connection = cmbSharedConnection.SelectedItem as SharableConnection;
            if (connection != null)
            {
                Settings.Default.SharedConGuid = connection.Guid;
            }
            // Without Save the new values would last only until the program exits.
            Settings.Default.Save();
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
