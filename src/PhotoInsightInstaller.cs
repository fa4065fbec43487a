/*
 * Registers the service with Windows on install: RunInstaller(true) lets the install tooling find
 * this class, whose constructor adds a LocalSystem process installer and a service installer that
 * starts the service automatically.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using PhotoInsightService.Properties;

namespace PhotoInsightService
{
    [RunInstaller(true)]
    public class PhotoInsightInstaller : Installer
    {
        public PhotoInsightInstaller()
        {
            var process = new ServiceProcessInstaller();
            // The service name comes from the same ServiceName setting that the service and its
            // command-line controller read, so all three address one service.
            var service = new ServiceInstaller();

            //# Service Account Information
            process.Account = ServiceAccount.LocalSystem;
            //# Service Information
            service.ServiceName = Settings.Default.ServiceName;
            service.DisplayName = Settings.Default.ServiceDisplayName;
            service.Description = "PhotoInsight discovery service";
            service.StartType = ServiceStartMode.Automatic;

            //# Add installers to collection. Order is not important.
            Installers.Add(process);
            Installers.Add(service);
        }

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
        }
    }
}
