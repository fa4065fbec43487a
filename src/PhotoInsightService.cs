/*
 * Hosts the photo database as a Windows service that keeps the index up to date. Start runs a
 * fixed startup sequence and reports each stage through the service client. It initializes the IoC
 * container, upgrades stored settings, prepares the database folder and validates the database,
 * then starts the disk detector, settings server and license server, opens the database, and
 * starts a Scheduler that calls OnUpdate each period. After that, settings, license and
 * network-share events start different kinds of update on background tasks through
 * RunAsyncStartedIfNeeded, which also keeps the scheduler running. The handlers share the database
 * and scheduler fields, which Start assigns near its end. Unhandled exceptions, unobserved task
 * exceptions and crash recovery all end in HandleException, which logs them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Timers;
using EverythingNet.Core;
using Microsoft.WindowsAPICodePack.ApplicationServices;
using NLog;
using PhotoInsightCore;
using PhotoInsightCore.db;
using PhotoInsightCore.Disk;
using PhotoInsightCore.Extensions;
using PhotoInsightCore.Feedback;
using PhotoInsightCore.Interfaces;
using PhotoInsightCore.ioc;
using PhotoInsightCore.Servers;
using PhotoInsight.Metadata.Interfaces;
using PhotoInsightService.Properties;
using ServiceClient = PhotoInsightCore.Interfaces.ServiceClient;
using Settings = PhotoInsightCore.Servers.Settings;

namespace PhotoInsightService
{
    /// <summary>
    /// Runs either under the service control manager through OnStart and OnStop, or in the
    /// foreground through Daemon; both paths enter Start with the UpdatePeriod setting.
    /// </summary>
    public class PhotoInsightService : ServiceBase
    {
        /// <summary>
        /// Drives OnUpdate periodically; settings changes and ScheduleFullUpdate start and stop it,
        /// and OnStop disposes it.
        /// </summary>
        private Scheduler scheduler;
        /// <summary>
        /// Assigned in Start as a DatabaseClient over a Database; OnStop disposes it only when it
        /// implements IDisposable.
        /// </summary>
        private IDatabase database;
        private IEverythingDiskManagement everythingDiskManagement;
        private ISettingsServer settingsServer;
        private ILicenseServer licenseServer;
        private IServiceClient serviceClient;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// ServiceName must match the name the installer registers, and both come from the
        /// ServiceName setting; AutoLog makes ServiceBase write start and stop entries to the event
        /// log.
        /// </summary>
        public PhotoInsightService()
        {
            ServiceName = Properties.Settings.Default.ServiceName;
            AutoLog = true;
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // UpdatePeriod is in seconds, 60 by default, and is only passed on to the Scheduler
            // built in Start.
            Start(Properties.Settings.Default.UpdatePeriod);
        }

        /// <summary>
        /// The order matters: the IoC container must be initialized before any GetInstance call,
        /// and settings must be upgraded before they are read. The folder must exist before the
        /// database is validated, and each event is subscribed before the server raising it is
        /// started, so early events are not lost.
        /// </summary>
        private void Start(int updatePeriodInSeconds)
        {
            Logger.Warn("Startup");
            EventLog.Log = "Application";
            EverythingState.DateFormatOverride = "yyyyMMddTHH:mm:ss";
            serviceClient = new ServiceClient(31418);
            serviceClient.UpdateStatus(ServiceStatus.Operation.StartServiceClient);
            Logger.Warn("Service client started");
            IocMapping.Instance.Initialize(true);
            Logger.Warn("Ioc initialized");
            serviceClient.UpdateStatus(ServiceStatus.Operation.StartIocContainer);
            UpgradeSettingsIfNeeded();
            Logger.Warn("Settings upgraded");
            CreateDataBaseFolderIfNeeded();
            Logger.Warn("Database folder created");
            // The loader receives every registered upgrader; UpgradeStarted is subscribed only
            // around validation, so BeginUpgradeDatabase is sent only when an upgrade actually
            // starts during this check.
            var databaseLoader = new DatabaseLoader(IocMapping.Instance.Container.GetAllInstances<IDatabaseUpgrader>());
            databaseLoader.UpgradeStarted += OnDatabaseUpgrade;
            DatabaseValidator.IsValid(databaseLoader);
            databaseLoader.UpgradeStarted -= OnDatabaseUpgrade;
            Logger.Warn("Database upgraded");
            // BeginValidateDatabase is sent here and EndValidateDatabase only after every
            // component below has started, so the client sees the rest of startup as validation.
            serviceClient.UpdateStatus(ServiceStatus.Operation.BeginValidateDatabase);
            RegisterEvents();
            Logger.Warn("Registered events");
            // The share credential check runs on a background task, so startup does not wait on
            // network shares, and invalid shares are only logged. With shares A and B invalid, the
            // message ends in a newline, then A, a newline, a tab and B, because the tab sits only
            // in the separator between names.
            Task.Run(() =>
                     {
                         string[] invalids;
                         if (!DirectoryHelper.TryInitAccess(out invalids))
                         {
                             Logger.Warn("Credentials for the following network shares are invalid:\n" +
                                         string.Join("\n\t", invalids));
                         }
                     });
            // Started here and later handed to the Database constructor.
            IRemovableDiskDetector removableDiskDetector = IocMapping.Instance.Container.GetInstance<IRemovableDiskDetector>();
            removableDiskDetector.Start();
            Logger.Warn("Disk detector started");
            everythingDiskManagement = IocMapping.Instance.Container.GetInstance<IEverythingDiskManagement>();
            everythingDiskManagement.NetworkShareReindexed += OnNetworkShareReindexed;
            settingsServer = IocMapping.Instance.Container.GetInstance<ISettingsServer>();
            settingsServer.DatabaseSettingsChanged += OnDatabaseSettingsChanged;
            settingsServer.Start();
            licenseServer = IocMapping.Instance.Container.GetInstance<ILicenseServer>();
            licenseServer.LicenseChanged += OnLicenseChanged;
            licenseServer.Start();
            Logger.Warn("License server started");
            // Runs after settingsServer.Start because a first run resets the settings through that
            // server.
            InitializeDefaultSettings();
            Logger.Warn("Default settings");
            database = new DatabaseClient(new Database(databaseLoader,
                                                       removableDiskDetector,
                                                       IocMapping.Instance.Container.GetInstance<IMetadataReader>(),
                                                       IocMapping.Instance.Container.GetInstance<IExifToolReader>()));
            Logger.Warn("Database opened");
            UpdateDatabasePrivilegeIfNeeded(databaseLoader.GetPath());
            Logger.Warn("Database privilege updated");
            scheduler = new Scheduler(OnUpdate, updatePeriodInSeconds);
            scheduler.Start();
            Logger.Warn("Scheduler started");
            IocMapping.Instance.Container.GetInstance<IServiceServer>().Start();
            serviceClient.UpdateStatus(ServiceStatus.Operation.EndValidateDatabase);
        }

        /// <summary>
        /// The UpgradeRequired flag lives in the core settings but gates both settings classes.
        /// Upgrade copies user settings from the previous installed version, each class is saved,
        /// and the flag is cleared and saved so this runs once per new version.
        /// </summary>
        private void UpgradeSettingsIfNeeded()
        {
            // See https://stackoverflow.com/questions/534261/how-do-you-keep-user-config-settings-across-different-assembly-versions-in-net
            if (PhotoInsightCore.Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.Save();
                PhotoInsightCore.Properties.Settings.Default.Upgrade();
                PhotoInsightCore.Properties.Settings.Default.UpgradeRequired = false;
                PhotoInsightCore.Properties.Settings.Default.Save();
            }
        }

        private void OnDatabaseUpgrade()
        {
            serviceClient.UpdateStatus(ServiceStatus.Operation.BeginUpgradeDatabase);
        }

        /// <summary>
        /// Skips a tick while an update is still running, so the next scheduled update never
        /// overlaps a slow one; the event-driven updates below make no such check.
        /// </summary>
        private void OnUpdate()
        {
            if (database.IsUpdating)
                return;
            database.Update(DatabaseOperation.Update);
        }

        /// <summary>
        /// Maps each settings operation to a kind of update. Additions and config changes run an
        /// incremental Update, deletions and renames a Cleanup, and exclusion changes a full
        /// update; a full-update request also calls ScheduleFullUpdate first. Operations not listed
        /// are ignored.
        /// </summary>
        private void OnDatabaseSettingsChanged(Settings args)
        {
            switch (args.Op)
            {
                case Settings.Operation.UpdatePeriodEnabled:
                    scheduler.Start();
                    break;
                case Settings.Operation.UpdatePeriodDisabled:
                    scheduler.Stop();
                    break;
                case Settings.Operation.IncludedFolderAdded:
                case Settings.Operation.IncludedFolderConfigChange:
                    RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.Update));
                    break;
                case Settings.Operation.IncludedFolderDeleted:
                case Settings.Operation.ExcludedFolderDeleted:
                case Settings.Operation.IncludedFolderRenamed:
                    RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.Cleanup));
                    break;
                case Settings.Operation.FullUpdateRequested:
                    database.ScheduleFullUpdate();
                    RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.FullUpdate));
                    break;
                case Settings.Operation.ExcludedFolderAdded:
                case Settings.Operation.ExcludedFolderChanged:
                    RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.FullUpdate));
                    break;
                case Settings.Operation.IncludedFolderFullUpdate:
                    // Updates only the first folder in IncludedFolders, so the event must carry at
                    // least one.
                    RunAsyncStartedIfNeeded(() => database.Update(args.IncludedFolders.First()));
                    break;
                case Settings.Operation.ShareIsInaccessible:
                    // NOTE: Schedule a full update on share reconnection
                    ScheduleFullUpdate();
                    break;
            }
        }

        /// <summary>
        /// Foreground mode for the --listen command: runs the same startup, then blocks the calling
        /// thread forever in 300 ms sleeps, so OnStop is never reached on this path.
        /// </summary>
        internal void Daemon()
        {
            Start(Properties.Settings.Default.UpdatePeriod);
            while (true)
            {
                System.Threading.Thread.Sleep(300);
            }
        }

        protected override void OnStop()
        {
            // The settings server is stopped first, so no new settings events arrive while the
            // scheduler and database are torn down.
            settingsServer.Stop();
            scheduler.Dispose();
            (database as IDisposable)?.Dispose();
        }

        /// <summary>
        /// A registration or unregistration triggers a full update; other license operations are
        /// ignored.
        /// </summary>
        private void OnLicenseChanged(LicenseMessage message)
        {
            switch (message.Op)
            {
                case LicenseMessage.Operation.Registered:
                case LicenseMessage.Operation.Unregistered:
                    ScheduleFullUpdate();
                    break;
            }
        }

        /// <summary>
        /// Pauses the scheduler during the full update so ticks cannot start overlapping updates,
        /// and the finally block restarts it even when the update throws. RunAsyncStartedIfNeeded
        /// may start the scheduler just before the task stops it.
        /// </summary>
        private void ScheduleFullUpdate()
        {
            RunAsyncStartedIfNeeded(() =>
                                    {
                                        try
                                        {
                                            // NOTE: Schedule full update of files to look for not generated thumbnail for non registered
                                            scheduler.Stop();
                                            database.ScheduleFullUpdate();
                                            database.Update(DatabaseOperation.FullUpdate);
                                        }
                                        finally
                                        {
                                            scheduler.Start();
                                        }
                                    });
        }

        /// <summary>
        /// Queues the work on the thread pool without awaiting it, so its exceptions reach only
        /// OnUnobservedTaskException, and then makes sure the scheduler is running.
        /// </summary>
        private void RunAsyncStartedIfNeeded(Action lambda)
        {
            Task.Run(lambda);
            if (!scheduler.IsStarted)
                scheduler.Start();
        }

        private void RegisterEvents()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            // The recovery callback is registered with a null parameter and a 5000 ms ping
            // interval, and PerformRecovery must keep pinging within that interval.
            ApplicationRestartRecoveryManager.RegisterForApplicationRecovery(
                new RecoverySettings(new RecoveryData(PerformRecovery, null), 5000));
        }

        /// <summary>
        /// Called by Windows Error Reporting after a crash. It keeps pinging, writes a minidump
        /// whose name holds the day's long date in the current culture's format, and logs the
        /// failure; it always reports recovery finished before returning 0.
        /// </summary>
        private int PerformRecovery(object parameter)
        {
            try
            {
                ApplicationRestartRecoveryManager.ApplicationRecoveryInProgress();
                // Pings every 1000 ms, well inside the 5000 ms interval, while the dump is
                // written.
                // Disposed when the try block is left, so the pings stop even if the dump or the log
                // throws.
                using var timer = new System.Timers.Timer(1000) {AutoReset = true};
                timer.Elapsed += (s, e) =>
                                 {
                                     ApplicationRestartRecoveryManager.ApplicationRecoveryInProgress();
                                 };
                timer.Start();
                Logger.Debug($"Recovery parameter: '{parameter}' of type {parameter?.GetType()}");
                MiniDump.CreateMiniDump($"PhotoInsightService_{DateTime.Now.ToLongDateString()}.dmp");
                // The parameter registered in RegisterEvents is null, so this logs a new "Perform
                // Recovery" exception, whose StackTrace is null because it was never thrown.
                HandleException(parameter as Exception ?? new Exception("Perform Recovery"));
                timer.Stop();

            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                // Reported as finished even when the dump or the log failed.
                ApplicationRestartRecoveryManager.ApplicationRecoveryFinished(true);
            }
            return 0;
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs; the runtime still terminates the process after this event.
            HandleException((Exception) e.ExceptionObject);
        }

        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // SetObserved marks the exception as handled, so the runtime's unobserved-task policy
            // does not escalate it.
            e.SetObserved();
            HandleException(e.Exception);
        }

        private void HandleException(Exception e)
        {
            // The log message is the innermost stack trace, not the outer one.
            Logger.Error(e, GetStackTrace(e));
        }

        private string GetStackTrace(Exception e)
        {
            // Follows InnerException to the end: for A wrapping B wrapping C it returns C's
            // StackTrace, which is null for an exception that was never thrown.
            return e.InnerException != null ? GetStackTrace(e.InnerException) : e.StackTrace;
        }

        private void InitializeDefaultSettings()
        {
            // Only on the first run for this settings store: the settings server resets to
            // defaults, and the flag is saved as false so the reset happens once.
            if (Properties.Settings.Default.IsFirstTime)
            {
                settingsServer.ResetSettings();
                Properties.Settings.Default.IsFirstTime = false;
                Properties.Settings.Default.Save();
            }
        }

        private void CreateDataBaseFolderIfNeeded()
        {
            // The folder is the directory part of the database file path built from the core
            // DatabaseName setting.
            string databasePath =
                    Path.GetDirectoryName(
                                          PhotoInsight.Common.Helper.FolderHelper.GetDatabasePath(
                                                                                                  PhotoInsightCore.Properties.Settings.Default.DatabaseName));

            try
            {
                PhotoInsight.Common.Helper.FolderHelper.CreateSharedFolders(databasePath, true);
            }
            catch (Exception e)
            {
                // Wrapping keeps the folder path in the message; the exception leaves Start, so
                // startup fails before the database is opened.
                throw new AggregateException("Could not create database folder: " + databasePath, e);
            }
        }

        /// <summary>
        /// Called on every start with the database file path that the loader resolved, after the
        /// database has been opened.
        /// </summary>
        private void UpdateDatabasePrivilegeIfNeeded(string path)
        {
            // NOTE: Allow privileges for all users. On server, desktop service is Local System while local app is local user
            PhotoInsight.Common.Helper.FolderHelper.CreateSharedFile(path);
        }

        private void OnNetworkShareReindexed(string uncPath)
        {
            // The share path is not used; any reindexed share triggers a full update.
            RunAsyncStartedIfNeeded(() => database.Update(DatabaseOperation.FullUpdate));
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = Properties.Settings.Default.ServiceName;
        }

        #endregion
    }
}
