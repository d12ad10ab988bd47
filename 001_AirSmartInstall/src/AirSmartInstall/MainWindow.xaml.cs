/*
 * Performs every setup step in the window constructor and then closes the window. It makes the
 * local account and a download folder under Documents, and grants full control on that folder when
 * the account step succeeded. It then re-creates the network share, writes a random 192.168.x.1
 * address into the shared-access DHCP parameters, and replaces the inbound firewall rule for the
 * client program. The folder must exist before its ACL is changed and before the share points at
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;
using System.Net.NetworkInformation;

namespace AirSmartInstall
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// The %ProgramFiles% variables are left unexpanded and are passed as-is as the firewall
        /// rule's application path.
        /// </summary>
        public const string VR_CLIENT_PATHx86 = @"%ProgramFiles%\GIGABYTE\WiFiShare\WiFiShare.exe";
        /// <summary>
        /// Chosen when the process is 64-bit, or is 32-bit on 64-bit Windows, where 32-bit programs
        /// install under Program Files (x86).
        /// </summary>
        public const string VR_CLIENT_PATHx64 = @"%ProgramFiles(x86)%\GIGABYTE\WiFiShare\WiFiShare.exe";   
        public const string VR_CLIENT_FRIENDLY_NAME = "AirSmart Manager";
        public const string VR_CLIENT_GROUP_NAME = "AirSmart";
        public const string VR_CLIENT_DESCRIPTION = "AirSmart is the simplest way to send files wirelessly to anyone around you.";

        public MainWindow()
        {
            InitializeComponent();

            // Add User
            bool isUserAdded = NetApi.NetApi_NetUserAdd();

            // Path to Shared Folder
            string downloadFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            downloadFolder += @"\" + NetApi.LOCAL_FILE_DOWNLOAD;

            // Make the Directory
            if (!Directory.Exists(downloadFolder))
            {
                Directory.CreateDirectory(downloadFolder);
            }

            // Give Priviledge for Read, Write, only to an account that is there
            if (isUserAdded)
            {
                // Skipped when NetApi_NetUserAdd returned false. The entry is granted to the name
                // in VR_CLIENT_GROUP_NAME, which equals NetApi.LOCAL_USER, and it inherits to
                // subfolders and files.
                NetApi.AddDirectorySecurity(downloadFolder,VR_CLIENT_GROUP_NAME, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow);
            }

            // Share Network
            NetApi.NetApi_NetShareDel();
            // The delete runs first and its result is ignored, so a share left by an earlier setup
            // does not make this add fail as a duplicate.
            NetApi.NetApi_NetShareAdd();

            //Change DHCP Range
            ChangeDHCPRange();


            // Make a Window exception
            int iErrorCode = 0;
            NetFirewallApplicationRule netFirewalRuleObj = new NetFirewallApplicationRule();

            // An older rule with the same name is removed so that a repeated setup leaves a single
            // rule. A failed removal is reported, but the add still runs.
            if (netFirewalRuleObj.IsExist(VR_CLIENT_FRIENDLY_NAME))
            {
                iErrorCode = netFirewalRuleObj.RemoveRule(VR_CLIENT_FRIENDLY_NAME);
                if (iErrorCode != 0)
                {
                    MessageBox.Show("Remove application firewall rule is failed.", "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            iErrorCode = netFirewalRuleObj.AddRule(VR_CLIENT_FRIENDLY_NAME, VR_CLIENT_GROUP_NAME, VR_CLIENT_DESCRIPTION,AirSmartProgramFiles());
            if (iErrorCode != 0)
            {
                MessageBox.Show("Add application firewall rule is failed.", "", MessageBoxButton.OK, MessageBoxImage.Error);
            }


            // All work is finished by this point, so the window closes as soon as it is
            // constructed.
            Close();

        }

        #region Helper Methods

        static String AirSmartProgramFiles()
        {
            // IntPtr.Size 8 means a 64-bit process. PROCESSOR_ARCHITEW6432 is set for a 32-bit
            // process running under WOW64, so either test means 64-bit Windows.
            if (IntPtr.Size == 8 ||
          (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return VR_CLIENT_PATHx64;
            }
            else
            {
                // 32-bit code here
                return VR_CLIENT_PATHx86;

            }


        }


        /// just generate a random number , according to the "judgment value"
        private int RandomNumber(int min, int max)
        {
            // Random.Next excludes max, so RandomNumber(1, 254) yields 1 through 253. A draw of
            // 173 or 137 is repeated until another value comes up.
            Random _rdm = new Random();
            int iBack = 0;
            do
            {
                iBack = _rdm.Next(min, max);
            } while (iBack == 173 || iBack == 137);

            return iBack;
        }


        /// <summary>
        /// Picks a random 192.168.x.1 address for the shared access DHCP range
        /// </summary>
        private void ChangeDHCPRange()
        {
            Console.WriteLine("StandaloneDhcpAddress Value={0}", Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\SharedAccess\\Parameters", "StandaloneDhcpAddress", "Default if StandaloneDhcpAddress does not exist."));

            // Example: a draw of 42 gives 192.168.42.1.
            string hostname = "192.168." + RandomNumber(1, 254).ToString() + ".1";


            // The same address goes into all three SharedAccess values under HKLM, which needs
            // administrator rights. The Console lines before and after only log the old and new
            // StandaloneDhcpAddress.
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\SharedAccess\\Parameters", "StandaloneDhcpAddress", hostname, RegistryValueKind.String);
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\SharedAccess\\Parameters", "ScopeAddress", hostname, RegistryValueKind.String);
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\SharedAccess\\Parameters", "ScopeAddressBackup", hostname, RegistryValueKind.String);

            Console.WriteLine("new StandaloneDhcpAddress Value={0}", Registry.GetValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\SharedAccess\\Parameters", "StandaloneDhcpAddress", "Default if StandaloneDhcpAddress does not exist."));


        }

        #endregion;


    }

}
