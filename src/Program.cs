/*
 * Entry point that either runs the service or, in an interactive session, acts as its command-line
 * controller. A first argument of --start, --install, --restart, --uninstall or --listen starts
 * the service, installs and starts it, restarts it, uninstalls it, or runs it in the foreground;
 * any other argument does nothing. A service launch, or an interactive run without arguments,
 * hands a new service instance to ServiceBase.Run. Unhandled exceptions are logged and set a
 * failing exit code.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.ServiceProcess;
using NLog;
using PhotoInsight.Common.Helper;
using PhotoInsightService.Properties;
using Process = System.Diagnostics.Process;

namespace PhotoInsightService
{
    static class Program
    {
        /// <summary>
        /// Name of the process that --uninstall kills when its executable lies in this assembly's
        /// folder.
        /// </summary>
        private const string EverythingProcessName = "Everything";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        static void Main(string[] args)
        {
            // Registered before any command runs, so failures in the commands below are logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomainOnFirstChanceException;

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // Only the first argument selects a command; only --listen reads a second one.
            if (Environment.UserInteractive && args.Length > 0)
            {
                switch (args[0])
                {
                    case "--start":
                        // ToString(3) logs major.minor.build and drops the revision.
                        Logger.Info("Start PhotoInsight service v" + version.ToString(3));
                        using (var sc = new ServiceController(Settings.Default.ServiceName))
                        {
                            sc.Start();
                        }
                        break;

                    case "--install":
                        Logger.Info("Installing PhotoInsight service v" + version.ToString(3));
                        // InstallHelper runs the RunInstaller classes of this assembly, so the
                        // service is registered with the account and start mode from its installer
                        // and then started at once.
                        ManagedInstallerClass.InstallHelper(new[] {Assembly.GetExecutingAssembly().Location});
                        using (var sc = new ServiceController(Settings.Default.ServiceName))
                        {
                            sc.Start();
                        }
                        break;

                    case "--restart":
                        Logger.Info("Restart PhotoInsight service v" + version.ToString(3));
                        using (var sc = new ServiceController(Settings.Default.ServiceName))
                        {
                            // A service that is already stopped takes no Stop, so it is only started.
                            if (sc.Status != ServiceControllerStatus.Stopped)
                                sc.Stop();
                            // Waits without a timeout until the service reports Stopped.
                            sc.WaitForStatus(ServiceControllerStatus.Stopped);
                            sc.Start();
                        }
                        break;

                    //use unix style to disambiguate uninstall vs. unintsall     
                    case "--uninstall":
                        // The process is killed before the uninstall runs.
                        KillEverythingProcess();
                        Logger.Info("Uninstall PhotoInsight service v" + version.ToString(3));
                        ManagedInstallerClass.InstallHelper(new[] {"/u", Assembly.GetExecutingAssembly().Location});
                        break;

                    case "--listen":
                        // An optional second argument overrides the program path before the
                        // service is built.
                        if (args.Length > 1)
                            FolderHelper.OverrideProgramPath(args[1]);
                        var service = new PhotoInsightService();
                        // Daemon never returns, so this process stays in the foreground until it
                        // is killed.
                        service.Daemon();
                        break;
                }
            }
            else
            {
                Logger.Debug("Running PhotoInsight service");
                ServiceBase.Run(new PhotoInsightService());
            }
        }

        private static void KillEverythingProcess()
        {
            Process[] processes = Process.GetProcessesByName(EverythingProcessName);
            // Compares directories only, so a process of that name started from another folder is
            // left alone.
            Process everythingProcess = processes.SingleOrDefault(x => (Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) == Path.GetDirectoryName(x.MainModule.FileName)));
            if (everythingProcess != null)
            {
                everythingProcess.Kill();
            }
        }

        [HandleProcessCorruptedStateExceptions]
        private static void CurrentDomainOnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
        }

        [HandleProcessCorruptedStateExceptions]
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The exit code is set to -1 before logging, which marks the run as failed.
            Environment.ExitCode = -1;
            //since every exception we *expect* to be caught should be handled by the try-catch block  any outstanding exception
            //here is unhandled. Of course, the application should know best and terminate itself rather than waiting for this
            //to happen. Also, if it terminates anyway I don't know of a valid reason to catch this and invoke a shutdown
            var exception = (Exception)e.ExceptionObject;
            Logger.Error(exception, "PhotoInsight service domain exception\n" + exception.StackTrace);
        }
    }
}
