/*
 * Tests the event log against a program with a database of its own for each test. Error bits sent
 * by HubSocket pass through the gateway service into the event log's error state and its
 * GatewaySystemErrorChanged event. They are also stored as log events tied to the spray session
 * and field chunk. The other tests write log events straight into the repository to check sorting,
 * paging, text counts, zone errors without a description and marking events as synced. xUnit
 * builds a new instance per test, so each test gets its own program and hub, torn down in Dispose.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;
using Solriren.Data;
using Solriren.Data.Database;
using Solriren.Data.Database.Repository;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.State;
using Solriren.Domain.Mapping;
using Solriren.Shared.Models;
using Solriren.Web.Services;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class EventLogTests : IDisposable
{
    private readonly HubSocket hub = new();
    private readonly WebApplication app;
    private readonly IEventLogService eventLog;
    private readonly IMongoCollection<LogEvent> log;

    public EventLogTests(MongoStandIn mongo)
    {
        // The tag lookup table is static and shared between tests, so it is emptied before this
        // program builds its gateway state.
        GatewayState.DynamicTagsAndProperties.Clear();
        app = mongo.CreateProgram(hub.ProgramSettings);
        // A constructor cannot await, so it blocks on the database initialization before any test
        // touches the log collection.
        app.Services.GetRequiredService<IMongoDbContext>().InitializeAsync().Wait();
        eventLog = app.Services.GetRequiredService<IEventLogService>();
        // A direct handle on the stored "log" collection lets the tests count documents without
        // going through the service.
        log = app.Services.GetRequiredService<IMongoDbContext>().GetDatabase().GetCollection<LogEvent>("log");
    }

    public void Dispose()
    {
        app.DisposeAsync().AsTask().Wait();
        hub.Dispose();
    }

    [Fact]
    public async Task ErrorBitsBecomeErrorsAndLogEventsUntilCleared()
    {
        var raised = new List<Error>();
        // The handler returns a task that records each error, so raised ends up holding one entry
        // per time the event fired.
        eventLog.GatewaySystemErrorChanged += (_, e) => Task.Run(() => raised.Add(e.GatewaySystemError));
        var gateway = app.Services.GetRequiredService<IGatewayService>();
        var session = app.Services.GetRequiredService<ISpraySessionService>().GetCurrentSpraySession();

        // Three error bits across tags 786, 788 and 790, with 755 as east position 70000 and 754
        // as north position 1000, which places the errors in chunk "64000 0".
        await hub.SendAsync(new() { { 786, 1u << 11 }, { 788, 1u << 7 }, { 790, 1u << 16 }, { 755, 70000 }, { 754, 1000 } });
        await gateway.ReceiveAsync();
        // Waits until all three errors are stored, one log document each.
        await Eventually.True(async () => await log.CountDocumentsAsync(FilterDefinition<LogEvent>.Empty) == 3);

        var errors = eventLog.GetErrorState().Errors;
        // No sort and no filter, skipping 0 and taking 10.
        var events = await eventLog.Find(new(), null, 0, 10);
        var stored = events.Single(e => (string)e.Properties["ErrorCode"] == "CORE_FLASH_WR");
        var zoneErrors = await eventLog.GetFieldChunkSystemErrors("64000 0", session.SpraySessionId);
        // The query point is 1000 away in x from where the errors were logged.
        var closest = await app.Services.GetRequiredService<IMappingService>().GetClosestError(69000, 1000);
        // Clearing tag 786 removes only CORE_FLASH_WR from the error state, as the assertions
        // below show, while the stored log count stays at three.
        await hub.SendAsync(new() { { 786, 0u } });
        await gateway.ReceiveAsync();

        Assert.Equal(new[] { "CORE_FLASH_WR", "DROP_PWR_SHORT7", "SENS_PRESS1_LOW" }, errors.Keys.Order());
        Assert.Equal("Flash write failed", errors["CORE_FLASH_WR"].Description);
        Assert.Equal((70000, 1000), (errors["CORE_FLASH_WR"].Position.X, errors["CORE_FLASH_WR"].Position.Y));
        Assert.Equal(3, raised.Count);
        Assert.Equal(session.SpraySessionId, stored.Properties["SpraySessionId"]);
        Assert.Equal("64000 0", stored.Properties["ZoneKey"]);
        Assert.Equal("System", stored.Properties["ErrorType"]);
        Assert.Equal(3, zoneErrors.Count);
        // The neighbouring chunk "0 0" has no errors, since all three were logged at x 70000.
        Assert.Empty(await eventLog.GetFieldChunkSystemErrors("0 0", session.SpraySessionId));
        Assert.Equal(ErrorType.System, closest.SystemError.ErrorType);
        Assert.Equal(new[] { "DROP_PWR_SHORT7", "SENS_PRESS1_LOW" }, eventLog.GetErrorState().Errors.Keys.Order());
        Assert.Equal(3, await log.CountDocumentsAsync(FilterDefinition<LogEvent>.Empty));
    }

    [Fact]
    public async Task FindOrdersByTheFirstSortThenTheSecondAndCountFilters()
    {
        var repository = app.Services.GetRequiredService<IEventLogRepository>();
        var start = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
        foreach (var (level, minutes) in new[] { ("Warning", 1), ("Error", 2), ("Warning", 3), ("Error", 4) })
        {
            await repository.UpsertLogEvent(new LogEvent { Id = MongoDB.Bson.ObjectId.GenerateNewId(), Level = level, Timestamp = start.AddMinutes(minutes) });
        }

        var sorts = MongoCriteriaProvider<LogEvent>.Sort(new[] { ("Level", "Ascending"), ("Timestamp", "Descending") });
        // Sorted by Level ascending and then Timestamp descending, the four events run Error 4,
        // Error 2, Warning 3, Warning 1; skipping 1 and taking 2 leaves Error 2 and Warning 3.
        var events = await eventLog.Find(sorts, null, 1, 2);
        // "arn" matches only the two Warning levels, so the count is 2.
        var warnings = await eventLog.Count(MongoCriteriaProvider<LogEvent>.ContainsText("Level", "arn"));

        Assert.Equal(new[] { ("Error", 2), ("Warning", 3) }, events.Select(e => (e.Level, e.Timestamp.Minute)));
        Assert.Equal(2, warnings);
    }

    [Fact]
    public async Task LoggedErrorWithoutADescriptionIsStillAZoneError()
    {
        var properties = new Dictionary<string, object>
        {
            { "ErrorType", "System" }, { "ErrorCode", "CORE_FLASH_WR" }, { "FusionPositionEast", 70000 }, { "FusionPositionNorth", 1000 }, { "SpraySessionId", "1" }, { "ZoneKey", "64000 0" },
        };
        // Written straight to the repository, the event has no description;
        // GetFieldChunkSystemErrors still returns it, with a null Description.
        await app.Services.GetRequiredService<IEventLogRepository>().UpsertLogEvent(new LogEvent { Id = MongoDB.Bson.ObjectId.GenerateNewId(), Properties = properties });

        var error = Assert.Single(await eventLog.GetFieldChunkSystemErrors("64000 0", "1"));

        Assert.Equal(("CORE_FLASH_WR", null), (error.ErrorCode, error.Description));
    }

    [Fact]
    public async Task EventsAlreadyMarkedSyncedAreMarkedAgainWithTheRest()
    {
        var repository = app.Services.GetRequiredService<IEventLogRepository>();
        var events = new[] { new LogEvent { Id = MongoDB.Bson.ObjectId.GenerateNewId() }, new LogEvent { Id = MongoDB.Bson.ObjectId.GenerateNewId() } };
        // One of the two events is flagged Synced before both are stored.
        events[0].Properties["Synced"] = true;
        foreach (var logEvent in events)
        {
            await repository.UpsertLogEvent(logEvent);
        }

        // The call is not awaited here, so the check below polls the collection until both events
        // carry Synced set to true.
        repository.SetLogEventsAsSynced(events);

        await Eventually.True(async () => await log.CountDocumentsAsync(Builders<LogEvent>.Filter.Eq("Properties.Synced", true)) == 2);
    }
}
