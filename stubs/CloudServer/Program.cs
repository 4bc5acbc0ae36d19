// Stand-in for the cloud server, which can't be had here: a SignalR hub with MessagePack at
// /api/hubs/cloud whose Sync<TypeName> methods store what the cab computer sends in the stand-in's
// own database, through CloudSyncService over CloudMongoDbContext (the cloud side of Solriren.Data).
using Autofac;
using Autofac.Extensions.DependencyInjection;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;
using Microsoft.AspNetCore.SignalR;
using MongoDB.Bson;
using Solriren.Data;
using Solriren.Domain.Gateway.Cloud;
using Solriren.Shared.Interfaces;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;
using Solriren.Shared.Models.ShapeFile;

namespace Solriren.CloudStandIn;

public class Program
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.Configure<MongoDbOptions>(builder.Configuration.GetSection(nameof(MongoDbOptions)));
        // The container answers for any ICollection<T>, so hub arguments are not taken from it.
        builder.Services.AddSignalR(o => o.DisableImplicitFromServicesParameters = true).AddMessagePackProtocol(o => o.SerializerOptions = MessagePackSerializerOptions.Standard
            .WithResolver(CompositeResolver.Create(new IMessagePackFormatter[] { new ObjectIdFormatter() }, new IFormatterResolver[] { ContractlessStandardResolver.Instance }))
            .WithSecurity(MessagePackSecurity.UntrustedData));
        builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
        builder.Host.ConfigureContainer<ContainerBuilder>(container =>
        {
            container.RegisterModule(new DependencyModule { IsCloudApp = true });
            container.RegisterType<CloudSyncService>().As<ICloudSyncService>();
        });
        var app = builder.Build();
        app.MapHub<CloudHub>("/api/hubs/cloud");
        return app;
    }
}

/// <summary>
/// Stores the documents of each collection under their own ids; log events are added.
/// </summary>
public class CloudHub : Hub
{
    private readonly ICloudSyncService sync;

    public CloudHub(ICloudSyncService sync)
    {
        this.sync = sync;
    }

    public Task SyncSpraySession(ICollection<SpraySession> data, string collectionName) => Store(data, collectionName);

    public Task SyncFieldChunk(ICollection<FieldChunk> data, string collectionName) => Store(data, collectionName);

    public Task SyncBoundaryMap(ICollection<BoundaryMap> data, string collectionName) => Store(data, collectionName);

    public Task SyncShapeFile(ICollection<ShapeFile> data, string collectionName) => Store(data, collectionName);

    public Task SyncLogEvent(ICollection<LogEvent> data, string collectionName) => sync.InsertMany(data);

    private async Task Store<T>(ICollection<T> data, string collectionName) where T : IIdentifiable<ObjectId>
    {
        foreach (var document in data)
        {
            await sync.ReplaceOne<T, ObjectId>(document, collectionName);
        }
    }
}

/// <summary>
/// The client's MessagePack resolver writes an ObjectId as the map of its parts; this reads it
/// back into the same id.
/// </summary>
public class ObjectIdFormatter : IMessagePackFormatter<ObjectId>
{
    public void Serialize(ref MessagePackWriter writer, ObjectId value, MessagePackSerializerOptions options)
    {
        writer.Write(value.ToString());
    }

    public ObjectId Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options)
    {
        var parts = new Dictionary<string, long>();
        for (var count = reader.ReadMapHeader(); count > 0; count--)
        {
            parts[reader.ReadString()] = reader.ReadInt64();
        }

#pragma warning disable CS0618 // the constructor from the same parts the client sent
        return new ObjectId((int)parts["Timestamp"], (int)parts["Machine"], (short)parts["Pid"], (int)parts["Increment"]);
#pragma warning restore CS0618
    }
}
