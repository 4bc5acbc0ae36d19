using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Solriren.Data.Database.Repository;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;
using Solriren.Domain.Mapping;
using Solriren.Domain.Mapping.Boundary;
using Solriren.Shared.Models.Mapping.Boundaries;
using Solriren.Web.Hubs;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class BoundaryTests : IDisposable
{
    private readonly MongoStandIn mongo;
    private readonly HubSocket hub = new();
    private readonly WebApplication app;
    private readonly GatewayState state;
    private readonly BoundaryMapWebSocketHub boundaries;
    private readonly IBoundaryMapRecorderService recorder;

    public BoundaryTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
        // The recorder frequency is overridden so that Drive moves the boom faster than the
        // recorder samples.
        app = mongo.CreateProgram(hub.ProgramSettings.Append("--BoundaryMapRecorderSettings:Frequency=40").ToArray());
        state = app.Services.GetRequiredService<IGatewayService>().GetState();
        // Nozzle ends at -1000 and 1000 give the left and right setpoints. These are asserted as
        // RightSetpoint 1000, and as easting -1000 for the left side.
        state.NozzleLocY = new[] { -1000, 1000 };
        state.BoomPositionDn = 1000;
        // The hub is not taken from the container. It is built here with the program's services
        // injected.
        boundaries = ActivatorUtilities.CreateInstance<BoundaryMapWebSocketHub>(app.Services);
        recorder = app.Services.GetRequiredService<IBoundaryMapRecorderService>();
    }

    public void Dispose()
    {
        app.DisposeAsync().AsTask().Wait();
        hub.Dispose();
    }

    [Fact]
    public async Task RecordedBoundaryIsSavedIntoTheSessionGroupAndSentToTheHub()
    {
        var pruned = 0;
        // Straight 1000 mm steps are expected to prune more than ten points.
        recorder.BoundaryPointPruned += (_, _) => Task.FromResult(pruned++);
        boundaries.RecordBoundary();
        // Closed outer square, 20000 per side, ending back at the origin.
        await Drive((0, 0), (0, 20000), (20000, 20000), (20000, 0), (0, 0));
        // Points recorded while the internal flag is set become the single hole of the saved
        // region.
        boundaries.SetRecordInternal(true);
        await Drive((5000, 5000), (5000, 10000), (10000, 5000));
        boundaries.SetRecordInternal(false);
        var status = boundaries.GetBoundaryMapAndRecorderStatus();
        var points = boundaries.GetRecordedBoundaryPoints().ToList();

        // 2 is the spray type, read back from the stored region.
        boundaries.SaveBoundary("north-field", "farm", 2);
        var areas = await NextWrite();

        Assert.True(pruned > 10);
        Assert.InRange(points.Count, 4, 12);
        Assert.Equal(("ON", 1, true), (status.Status, status.Side, status.SaveEnabled));
        Assert.Equal(1000, status.RightSetpoint);
        // The value must fall inside the 20000 x 20000 = 400e6 square driven. Tags 443 and 444
        // carry the same value.
        Assert.InRange((float)areas.Delta[443], 300e6f, 399e6f);
        Assert.Equal(areas.Delta[443], areas.Delta[444]);
        var map = await app.Services.GetRequiredService<IBoundaryMapRepository>().RetrieveBoundaryMap("north-field");
        Assert.Single(Assert.Single(map.Regions).Holes);
        Assert.Equal(2, map.Regions[0].SprayType);
        Assert.Equal(new[] { "north-field" }, app.Services.GetRequiredService<ISpraySessionService>().GetCurrentSpraySession().BoundaryMapPaths);
        var group = Assert.Single(await app.Services.GetRequiredService<ISpraySessionService>().GetAllBoundaryGroups());
        Assert.Equal("farm", group.Id);
        Assert.Equal(new[] { "north-field" }, group.Paths);
        Assert.Equal(new[] { "north-field" }, boundaries.GetCurrentBoundaryMapRegions().PathRegionDictionary.Keys);
        Assert.Empty(boundaries.GetRecordedBoundaryPoints());

        // Spray type 1 zeroes 444 and is stored on the region.
        boundaries.UpdateABoundary("north-field", 1, false, group);
        var noSpray = await NextWrite();
        Assert.Equal(0f, noSpray.Delta[444]);
        Assert.Equal(1, (await app.Services.GetRequiredService<IBoundaryMapRepository>().RetrieveBoundaryMap("north-field")).Regions[0].SprayType);

        // With true, the region leaves the current regions and 443 drops to 0.
        boundaries.UpdateABoundary("north-field", 1, true, group);
        Assert.Equal(0f, (await NextWrite()).Delta[443]);
        Assert.Empty(boundaries.GetCurrentBoundaryMapRegions().Regions);

        // Type 2 brings back the saved value, and the group paths stay unchanged throughout.
        boundaries.UpdateABoundary("north-field", 2, false, group);
        Assert.Equal(areas.Delta[443], (await NextWrite()).Delta[443]);
        Assert.Equal(new[] { "north-field" }, group.Paths);
    }

    [Fact]
    public async Task LeftSideRecordsFromTheLeftSetpointAndDiscardClearsAll()
    {
        boundaries.SetBoundaryRecorderSide(0);
        boundaries.RecordBoundary();
        await Drive((0, 0), (0, 5000));
        boundaries.PauseBoundary();
        var paused = boundaries.GetBoundaryMapAndRecorderStatus();
        var points = boundaries.GetRecordedBoundaryPoints().ToList();
        // This drive happens while paused, so it must add no points before the discard.
        await Drive((0, 10000));

        boundaries.DiscardBoundary();

        Assert.Equal(("PAUSED", 0), (paused.Status, paused.Side));
        Assert.All(points, p => Assert.Equal(-1000, p.Easting));
        Assert.Equal(("OFF", false), (boundaries.GetBoundaryMapAndRecorderStatus().Status, boundaries.GetBoundaryMapAndRecorderStatus().SaveEnabled));
        Assert.Empty(boundaries.GetRecordedBoundaryPoints());
    }

    /// <summary>
    /// Moves the boom, as the hub reports it, from corner to corner in 1000 mm steps, faster than
    /// the recorder samples.
    /// </summary>
    private async Task Drive(params (int East, int North)[] corners)
    {
        foreach (var (east, north) in corners)
        {
            // Each corner must differ from the current position by multiples of 1000. Otherwise
            // the steps overshoot and the loop never ends.
            while (state.BoomPositionE != east || state.BoomPositionN != north)
            {
                state.BoomPositionE += Math.Sign(east - state.BoomPositionE) * 1000;
                state.BoomPositionN += Math.Sign(north - state.BoomPositionN) * 1000;
                // The delay gives the recorder time to see each position.
                await Task.Delay(10);
            }
        }
    }

    private async Task<GatewayWriteRequest> NextWrite()
    {
        GatewayWriteRequest write;
        do
        {
            write = await hub.ReceiveAsync() as GatewayWriteRequest;
        }
        while (write?.Delta.ContainsKey(443) != true);
        return write;
    }
}
