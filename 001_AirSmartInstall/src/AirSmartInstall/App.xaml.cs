using System.Windows;

namespace AirSmartInstall
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // MainWindow does the whole setup in its constructor and closes itself, so it is
            // never shown.
            new MainWindow();
            Shutdown();
        }
    }
}
