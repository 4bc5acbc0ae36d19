/*
 * Builds the whole program against MongoStandIn with the settings from HubSocket, then checks how
 * the dependency container is wired and what the database seed contains. The test initializes the
 * database context first. It then resolves each service interface, checks that one object backs
 * two registrations, and builds the three hubs from the container. Last, it queries the seeded
 * GatewayErrors collection.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MongoDB.Driver;
using Solriren.Data.Database;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.Cloud;
using Solriren.Domain.Mapping;
using Solriren.Domain.Mapping.Boundary;
using Solriren.Domain.Overlap;
using Solriren.Domain.Updates;
using Solriren.Shared.Models;
using Solriren.Web.Hubs;
using Solriren.Web.Services;
using Xunit;

namespace Solriren.Tests;

/// <summary>
/// Tests in the "database" collection run one at a time, and each gets the shared MongoStandIn
/// through its constructor.
/// </summary>
[Collection("database")]
public class ProgramTests
{
    private readonly MongoStandIn mongo;

    public ProgramTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
    }

    [Fact]
    public async Task ContainerResolvesTheHubsAndServicesAndTheDatabaseIsSeeded()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        var services = app.Services;

        // Seeding happens in this call, so the GatewayErrors checks below depend on it having run.
        await services.GetRequiredService<IMongoDbContext>().InitializeAsync();

        foreach (var type in new[]
        {
            typeof(IGatewayService), typeof(ISpraySessionService), typeof(IBoundaryMapService), typeof(IBoundaryMapRecorderService),
            typeof(IPrescriptionMapService), typeof(IRegionService), typeof(IFieldChunkService), typeof(IMappingService),
            typeof(IOverlapService), typeof(IEventLogService), typeof(IUpdatesService), typeof(ICloudSyncService),
        })
        {
            Assert.NotNull(services.GetRequiredService(type));
        }

        // The field chunk service and the coordinate buffer must resolve to one object, not to two
        // separately built instances.
        Assert.Same(services.GetRequiredService<IFieldChunkService>(), services.GetRequiredService<SprayCoordinateBuffer>());
        Assert.Single(services.GetServices<IHostedService>().OfType<SprayerWorker>());
        // ActivatorUtilities builds each hub from container services, so this fails if any
        // constructor dependency is unregistered.
        Assert.NotNull(ActivatorUtilities.CreateInstance<BoundaryMapWebSocketHub>(services));
        Assert.NotNull(ActivatorUtilities.CreateInstance<PrescriptionMapWebSocketHub>(services));
        Assert.NotNull(ActivatorUtilities.CreateInstance<LogHub>(services));
        var errors = services.GetRequiredService<IMongoDbContext>().GetDatabase().GetCollection<GatewayError>("GatewayErrors");
        // SingleAsync throws on zero matches or on several, so this code must be seeded exactly
        // once.
        var error = await errors.Find(e => e.ErrorCode == "DROP_PWR_SHORT7").SingleAsync();
        Assert.Equal("VcmDropErrors", error.Fault);
        Assert.Equal(130, await errors.CountDocumentsAsync(FilterDefinition<GatewayError>.Empty));
    }
}
