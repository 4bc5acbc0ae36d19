using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MongoDB.Driver;
using Solriren.Data.Cloud;
using Solriren.Data.Database;
using Solriren.Data.Database.Repository;
using Solriren.Domain.Gateway.Cloud;
using Solriren.Domain.Mapping;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;
using Solriren.Web.Cloud;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class CloudSyncTests
{
    private readonly MongoStandIn mongo;

    public CloudSyncTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
    }

    [Fact]
    public async Task ChangedSessionIsQueuedSentToTheCloudAndLeavesTheQueue()
    {
        // A fresh database name per run keeps sessions from earlier runs from matching.
        var cloudDatabase = $"cloud{Guid.NewGuid():N}";
        await using var cloud = Solriren.CloudStandIn.Program.Create(new[]
        {
            $"--MongoDbOptions:ConnectionString=mongodb://127.0.0.1:{mongo.Port}", $"--MongoDbOptions:Database={cloudDatabase}", "--Urls=http://127.0.0.1:0",
        });
        await cloud.StartAsync();
        await cloud.Services.GetRequiredService<ICloudSyncService>().InsertMany(new List<LogEvent>());
        using var hub = new HubSocket();
        await using var app = CreateProgram(hub, cloud.Urls.Single());
        var job = app.Services.GetServices<IHostedService>().OfType<CloudSyncJob>().Single();
        var session = app.Services.GetRequiredService<ISpraySessionService>().GetCurrentSpraySession();
        var batches = Batches(app);
        var batch = await QueuedBatch(app);
        var synced = new MongoClient($"mongodb://127.0.0.1:{mongo.Port}").GetDatabase(cloudDatabase).GetCollection<SpraySession>("SpraySessions");

        // Sync is repeated until the queue is empty, since one pass may not reach the cloud.
        await Eventually.True(async () =>
        {
            await job.SyncAsync();
            return await batches.CountDocumentsAsync(FilterDefinition<CloudSyncBatch>.Empty) == 0;
        });

        // The batch names exactly the new session's id.
        Assert.Equal(new[] { session.Id }, batch.BatchIds);
        var stored = await synced.Find(s => s.Id == session.Id).SingleAsync();
        Assert.Equal((session.SpraySessionId, session.FieldChunkSize), (stored.SpraySessionId, stored.FieldChunkSize));
        await cloud.StopAsync();
    }

    [Fact]
    public async Task BatchStaysQueuedWhileTheCloudCannotBeReachedAndGroupsAndDeletesAreNotQueued()
    {
        using var hub = new HubSocket();
        // A free port with nothing listening makes the cloud unreachable.
        await using var app = CreateProgram(hub, $"http://127.0.0.1:{HubSocket.FreePort()}");
        var job = app.Services.GetServices<IHostedService>().OfType<CloudSyncJob>().Single();
        var client = app.Services.GetRequiredService<ICloudClient>();
        app.Services.GetRequiredService<ISpraySessionService>().GetCurrentSpraySession();
        var batch = await QueuedBatch(app);
        var changes = new List<SyncBatchChangedArgs>();
        app.Services.GetRequiredService<IMongoCloudSyncSubscriber>().SyncBatchChanged += (_, change) =>
        {
            changes.Add(change);
            return Task.CompletedTask;
        };
        // A boundary group upsert and delete must raise no batch change.
        await app.Services.GetRequiredService<ISpraySessionRepository>().UpsertBoundaryGroup(new BoundaryGroup { Id = "farm", Name = "farm" });
        await app.Services.GetRequiredService<IMongoDbContext>().GetDatabase().GetCollection<BoundaryGroup>("BoundaryGroups").FindOneAndDeleteAsync(g => g.Id == "farm");

        await job.SyncAsync();

        Assert.Empty(changes);
        // With MaxRetriesBeforeBreakingCircuit=2, failed attempts leave the client unable to sync.
        Assert.False(client.CanSync);
        // The failed batch keeps its id and stays the only one queued.
        Assert.Equal(batch.Id, (await Batches(app).Find(FilterDefinition<CloudSyncBatch>.Empty).SingleAsync()).Id);
    }

    private WebApplication CreateProgram(HubSocket hub, string cloudUrl) =>
        mongo.CreateProgram(hub.ProgramSettings.Concat(new[]
        {
            "--DependencyModule:CloudSyncEnabled=true", $"--WebSettings:CloudAppUrl={cloudUrl}",
            "--CloudSyncJobSettings:MaxRetriesBeforeBreakingCircuit=2", "--CloudSyncJobSettings:SeedDelay=00:00:00.010", "--CloudSyncJobSettings:MaxDelay=00:00:00.020",
        }).ToArray());

    /// <summary>
    /// The batch of the new spray session, once the driver's report of the write has been queued.
    /// </summary>
    private static async Task<CloudSyncBatch> QueuedBatch(WebApplication app)
    {
        CloudSyncBatch batch = null;
        await Eventually.True(async () => (batch = await Batches(app).Find(b => b.CollectionName == "SpraySessions").SingleOrDefaultAsync()) != null);
        return batch;
    }

    private static IMongoCollection<CloudSyncBatch> Batches(WebApplication app) =>
        app.Services.GetRequiredService<IMongoDbContext>().GetDatabase().GetCollection<CloudSyncBatch>("CloudSyncBatchs");
}
