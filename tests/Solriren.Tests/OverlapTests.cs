/*
 * Tests the overlap cycle of a running program. FirstOverlapWrite answers broadcasts with the two
 * nozzles of TwoNozzles and returns the first write of tag 772, whose bits show which nozzles stay
 * on. Before that call, each test sets up stored coverage, a boundary map or a prescription map.
 * One test runs the cycle in a gateway state that makes it fail and counts the failures it logs in
 * one second. Another checks OverlapState.CheckOverlap directly. The constructor empties the
 * static tag lookup before each test builds its gateway state.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Solriren.Data.Database.Repository;
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;
using Solriren.Domain.Mapping;
using Solriren.Domain.Overlap;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class OverlapTests
{
    private readonly MongoStandIn mongo;

    public OverlapTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
        GatewayState.DynamicTagsAndProperties.Clear();
    }

    /// <summary>
    /// Two nozzles, 1000 mm left and right of a boom at the origin heading north.
    /// </summary>
    public static Dictionary<GatewayTag, object> TwoNozzles(float speed) => new()
    {
        { 1011, (byte)2 }, { 376, (byte)1 }, { 122, 100f }, { 769, 1000 }, { 756, 1000 }, { 382, speed },
        { 1050, (short)0 }, { 1121, (short)0 }, { 1051, -1000 }, { 1122, 1000 }, { 1087, (ushort)500 }, { 1158, (ushort)500 },
        { 1098, (byte)50 }, { 1169, (byte)50 }, { 1109, 100u }, { 1180, 100u },
    };

    [Fact]
    public async Task NozzleOverStoredCoverageIsSwitchedOffAndTheOtherStaysOn()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        var session = app.Services.GetRequiredService<ISpraySessionService>().GetCurrentSpraySession();
        var buffer = app.Services.GetRequiredService<SprayCoordinateBuffer>();
        // A 3 by 3 grid at x -1500 to -500 around the left nozzle at -1000, flushed so the overlap
        // cycle finds it in the repository.
        var covered = from x in new[] { -1500, -1000, -500 }
                      from y in new[] { -500, 0, 500 }
                      select new SprayCoordinate { X = x, Y = y, Data = new SprayData { State = 100, Value = 100, TargetRate = 100 } };
        await buffer.AddCoordinates(session, covered.ToList());
        foreach (var key in buffer.FieldChunkDictionary.Keys)
        {
            await buffer.FlushFieldChunk(key, session.FieldChunkSize, session.FieldChunkSize, session.MinimumResolution);
        }

        var overlap = await FirstOverlapWrite(app, hub);

        // Bit 0, the left nozzle, is off because it is over coverage, while bit 1, the right
        // nozzle, stays on.
        Assert.Equal(0b10u, overlap.Delta[772]);
    }

    [Fact]
    public async Task NozzleOutsideTheBoundaryIsSwitchedOff()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        app.Services.GetRequiredService<IOverlapService>();
        // A square from x 0 to 20000 holds the right nozzle at 1000 but not the left one at -1000.
        var square = new List<Coordinate> { new() { X = 0, Y = -10000 }, new() { X = 0, Y = 10000 }, new() { X = 20000, Y = 10000 }, new() { X = 20000, Y = -10000 }, new() { X = 0, Y = -10000 } };
        var map = new BoundaryMap { Path = "east", Name = "east", OriginPoint = new Coordinate() };
        map.Regions.Add(new Solriren.Shared.Models.Mapping.Boundaries.Region { Boundary = new ShapePath(square), SprayType = 2 });
        await app.Services.GetRequiredService<IBoundaryMapRepository>().UpsertBoundaryMap(map);
        var sessions = app.Services.GetRequiredService<ISpraySessionService>();
        sessions.GetCurrentSpraySession();
        sessions.BoundaryUpdated += (_, _) => Task.CompletedTask;
        await sessions.SetBoundaryMaps(new[] { "east" }, "east");

        var overlap = await FirstOverlapWrite(app, hub);

        Assert.Equal(0b10u, overlap.Delta[772]);
    }

    [Fact]
    public async Task PrescriptionModeSendsTheRatesOfTheMap()
    {
        var directory = Directory.CreateTempSubdirectory("solriren-rates").FullName;
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        app.Services.GetRequiredService<IOverlapService>();
        app.Services.GetRequiredService<ISpraySessionService>().GetCurrentSpraySession();
        await app.Services.GetRequiredService<ISpraySessionService>().SetPrescriptionMap(MapFileTests.SquareAroundOrigin(directory));

        // Tag 118 is set to 2 in every response.
        var overlap = await FirstOverlapWrite(app, hub, new() { { 118, (byte)2 } });
        Directory.Delete(directory, true);

        // Both nozzles lie well inside the square around the origin, so both bits are on.
        Assert.Equal(0b11u, overlap.Delta[772]);
        // The map's rate 42.5 × 3785.41 × 2.47105 is about 397542 after the cast to uint, and both
        // nozzles, tags 1108 and 1108 + 71, get the same value.
        Assert.Equal((uint)(42.5 * 3785.41 * 2.47105), overlap.Delta[1108]);
        Assert.Equal(overlap.Delta[1108], overlap.Delta[1108 + 71]);
    }

    [Fact]
    public async Task FailingCyclesStillWaitTheirInterval()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        var overlap = app.Services.GetRequiredService<IOverlapService>();
        // After NozzleMax 250 and ten null deltas, the cycles fail, as the logged lines below
        // show.
        app.Services.GetRequiredService<Solriren.Domain.Gateway.IGatewayService>().GetState().NozzleMax = 250;
        for (var i = 0; i < 10; i++)
        {
            ((Solriren.Domain.Gateway.IGatewaySubscriber)overlap).ReceiveGatewayStateDelta(null);
        }

        var errors = new StringWriter();
        var standardError = Console.Error;
        // Console.Error is swapped for a writer so the failure messages can be counted, then
        // restored after the run.
        Console.SetError(errors);
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(1));
        await Task.Run(() => overlap.Run(stop.Token));
        Console.SetError(standardError);

        // At least one failure shows the cycle ran; no more than 20 in one second shows each
        // failing cycle still waited before the next.
        Assert.InRange(errors.ToString().Split('\n').Count(l => l.StartsWith("An overlap cycle failed")), 1, 20);
    }

    [Fact]
    public void NozzleSpraysWhileAnyCheckPointIsUncovered()
    {
        // A flag set to true marks that check point as covered; with these eight covered and R2
        // not, CheckOverlap still returns true.
        var overlap = new OverlapState(new GatewayState(), new System.Collections.Hashtable(), false) { C = true, L = true, L2 = true, R = true, F = true, F2 = true, B = true, B2 = true };

        Assert.True(overlap.CheckOverlap());
        overlap.R2 = true;
        Assert.False(overlap.CheckOverlap());
    }

    /// <summary>
    /// Starts the program and answers its broadcasts as the hub would, with the two nozzles and the
    /// given values, until the overlap cycle writes its first nozzle bits.
    /// </summary>
    public static async Task<GatewayWriteRequest> FirstOverlapWrite(WebApplication app, HubSocket hub, Dictionary<GatewayTag, object> values = null)
    {
        // Starts the program so its gateway service and overlap cycle run against the HubSocket.
        await app.StartAsync();
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // Sends a response every 50 ms until stopped, with the ground speed rising by one each
        // time, so every response carries a changed value.
        var responses = Task.Run(async () =>
        {
            for (var speed = 1; !stop.IsCancellationRequested; speed++)
            {
                var response = TwoNozzles(speed);
                // The extra values replace or add to the two-nozzle tags.
                values?.ToList().ForEach(v => response[v.Key] = v.Value);
                await hub.SendAsync(response);
                await Task.Delay(50);
            }
        });

        GatewayWriteRequest overlap;
        do
        {
            // Requests that are not writes become null and are skipped, and each receive fails
            // after 5 seconds without a request.
            overlap = await hub.ReceiveAsync() as GatewayWriteRequest;
        }
        while (overlap?.Delta.ContainsKey(772) != true);
        // Stops the sender and waits for its loop to end before the program is stopped.
        stop.Cancel();
        await responses;
        await app.StopAsync();
        return overlap;
    }
}
