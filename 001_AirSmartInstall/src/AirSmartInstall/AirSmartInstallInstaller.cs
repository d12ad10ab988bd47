/*
 * Registers an installer component that, once installation finishes, starts AirSmartInstall.exe
 * from the folder that holds this assembly. Install, Commit and Rollback only defer to the base
 * Installer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Configuration.Install;

namespace AirSmartInstall
{
    [RunInstaller(true)]
    public class AirSmartInstallInstaller : Installer
    {
        public AirSmartInstallInstaller()
            : base()
        {
            // The handler is attached in the constructor, so it is in place before the installer
            // host runs Install.
            this.AfterInstall += new InstallEventHandler(AirSmartInstallInstaller_AfterInstall);
        }

        void AirSmartInstallInstaller_AfterInstall(object sender, InstallEventArgs e)
        {

            try
            {
                // The working directory is set first so the started program resolves relative
                // paths against the install folder. Any failure, such as a missing exe, is
                // swallowed and does not stop setup.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\AirSmartInstall.exe");
            }
            catch
            {
            }        
        }

        public override void Install(IDictionary stateSaver)
        {

            base.Install(stateSaver);
        }

        public override void Commit(IDictionary savedState)
        {

            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {

            base.Rollback(savedState);
        }
    }
}
