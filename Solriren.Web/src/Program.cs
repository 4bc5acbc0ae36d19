/*
 * Builds and starts the web host. CreateApp binds each settings class to a configuration section
 * of the same name and sets up SignalR. It adds the sprayer worker and, when the data module
 * enables it, the cloud sync job. It also registers the services in an Autofac container, each as
 * one shared instance. Main initialises the database context before running the app.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Serilog;
using Solriren.Data;
using Solriren.Data.Database;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.Cloud;
using Solriren.Domain.Mapping;
using Solriren.Domain.Mapping.Boundary;
using Solriren.Domain.Overlap;
using Solriren.Domain.Updates;
using Solriren.Shared.Models;
using Solriren.Shared.Settings;
using Solriren.Web.Cloud;
using Solriren.Web.Hubs;
using Solriren.Web.Services;
using Solriren.Web.Settings;

namespace Solriren.Web;

public class Program
{
    public static async Task Main(string[] args)
    {
        var app = CreateApp(args);
        // Hosted services start inside RunAsync, so they only begin once this initialisation has
        // finished.
        await app.Services.GetRequiredService<IMongoDbContext>().InitializeAsync();
        await app.RunAsync();
    }

    /// <summary>
    /// Builds the program: settings from appsettings.json, the container, the hubs and the
    /// background work.
    /// </summary>
    public static WebApplication CreateApp(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var config = builder.Configuration;
        // CloudSyncJob's Log.Error writes to this static logger. UseSerilog also routes the
        // framework's logging through it.
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(config).CreateLogger();
        builder.Host.UseSerilog();

        // Each class reads the section named after it; for example, GatewayServiceSettings reads
        // the "GatewayServiceSettings" section. Renaming a class changes which section it reads.
        builder.Services.Configure<MongoDbOptions>(config.GetSection(nameof(MongoDbOptions)));
        builder.Services.Configure<GatewayServiceSettings>(config.GetSection(nameof(GatewayServiceSettings)));
        builder.Services.Configure<FieldChunkSettings>(config.GetSection(nameof(FieldChunkSettings)));
        builder.Services.Configure<MappingServiceSettings>(config.GetSection(nameof(MappingServiceSettings)));
        builder.Services.Configure<OverlapServiceSettings>(config.GetSection(nameof(OverlapServiceSettings)));
        builder.Services.Configure<BoundaryMapRecorderSettings>(config.GetSection(nameof(BoundaryMapRecorderSettings)));
        builder.Services.Configure<SystemUpdateSettings>(config.GetSection(nameof(SystemUpdateSettings)));
        builder.Services.Configure<FileTransferOptions>(config.GetSection(nameof(FileTransferOptions)));
        builder.Services.Configure<WebSettings>(config.GetSection(nameof(WebSettings)));
        builder.Services.Configure<CloudSyncJobSettings>(config.GetSection(nameof(CloudSyncJobSettings)));

        // Tuples, such as recorded boundary points, are serialised by their fields.
        builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.IncludeFields = true);
        builder.Services.AddHostedService<SprayerWorker>();
        // Bound straight from configuration because the flag is needed before the container
        // exists. A missing section gives a default module.
        var dataModule = config.GetSection(nameof(DependencyModule)).Get<DependencyModule>() ?? new DependencyModule();
        // Only the job depends on this flag. CloudSyncService and CloudClient are registered
        // either way.
        if (dataModule.CloudSyncEnabled)
        {
            builder.Services.AddHostedService<CloudSyncJob>();
        }

        // Autofac replaces the default provider, and the services added to builder.Services above
        // are carried into it.
        builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
        builder.Host.ConfigureContainer<ContainerBuilder>(container =>
        {
            container.RegisterModule(dataModule);
            // Every registration here is SingleInstance. GatewayService therefore exists once,
            // with one gateway state and one client whose UDP socket binds the local endpoint a
            // single time.
            container.RegisterType<GatewayClientFactory>().As<IGatewayClientFactory>().SingleInstance();
            container.RegisterType<GatewayService>().As<IGatewayService>().SingleInstance();
            container.RegisterType<SpraySessionService>().As<ISpraySessionService>().SingleInstance();
            container.RegisterType<BoundaryMapService>().As<IBoundaryMapService>().SingleInstance();
            container.RegisterType<BoundaryMapRecorderService>().As<IBoundaryMapRecorderService>().SingleInstance();
            container.RegisterType<PrescriptionMapService>().As<IPrescriptionMapService>().SingleInstance();
            container.RegisterType<RegionService>().As<IRegionService>().SingleInstance();
            // Resolving either SprayCoordinateBuffer or IFieldChunkService gives the same object.
            container.RegisterType<SprayCoordinateBuffer>().AsSelf().As<IFieldChunkService>().SingleInstance();
            container.RegisterType<MappingService>().As<IMappingService>().SingleInstance();
            container.RegisterType<OverlapService>().As<IOverlapService>().SingleInstance();
            container.RegisterType<EventLogService>().As<IEventLogService>().SingleInstance();
            container.RegisterType<UpdatesService>().As<IUpdatesService>().SingleInstance();
            container.RegisterType<CloudSyncService>().As<ICloudSyncService>().SingleInstance();
            container.RegisterType<CloudClient>().As<ICloudClient>().SingleInstance();
        });

        var app = builder.Build();
        // Clients connect by these paths, so renaming a path cuts off clients that still use the
        // old one.
        app.MapHub<BoundaryMapWebSocketHub>("/api/hubs/boundary-map");
        app.MapHub<PrescriptionMapWebSocketHub>("/api/hubs/prescription-map");
        app.MapHub<LogHub>("/api/hubs/log");
        return app;
    }
}
