/*
 * Holds one process-wide SimpleInjector container that Initialize fills with the database loader,
 * the collection of schema upgraders and singleton services. Initialize must run once before
 * anything resolves from Container, because SimpleInjector locks registrations after the first
 * resolve.
 */
using PhotoInsight.Metadata;
using PhotoInsight.Metadata.Interfaces;
using PhotoInsightCore.db;
using PhotoInsightCore.Disk;
using PhotoInsightCore.Servers;
using SimpleInjector;

namespace PhotoInsightCore.ioc
{
    public class IocMapping
    {
        public static IocMapping Instance { get; } = new IocMapping();

        public Container Container { get; } = new Container();

        public void Initialize(bool verify)
        {
            Container.RegisterSingleton<DatabaseLoader>();
            // Upgraders are registered as a collection, so DatabaseLoader receives them as an
            // IEnumerable<IDatabaseUpgrader>; each new schema version needs its type added here.
            Container.Collection.Register<IDatabaseUpgrader>(typeof(DatabaseUpgraderV1));
            Container.RegisterSingleton<IRemovableDiskDetector, RemovableDiskDetector>();
            Container.RegisterSingleton<IEverythingDiskManagement, EverythingDiskManagement>();
            Container.RegisterSingleton<ISettingsServer, SettingsServer>();
            Container.RegisterSingleton<ILicenseServer, LicenseServer>();
            Container.RegisterSingleton<IServiceServer, ServiceServer>();
            Container.RegisterSingleton<IMetadataReader, MetadataReader>();
            Container.RegisterSingleton<IExifToolReader, ExifToolReader>();
            // Verify builds every registration once, so a missing dependency fails at startup
            // rather than at first use.
            if (verify)
                Container.Verify();
        }
    }
}
