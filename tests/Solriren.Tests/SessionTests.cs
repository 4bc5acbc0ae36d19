/*
 * Drives the spray session service through a built program and checks how sessions start, switch
 * and report changes. The first test puts a position into the gateway state and lets the current
 * session be created from it. It then starts a second session, switches back, and records every
 * event raised. The second test runs the same setters with no listeners attached and checks that
 * an unknown id leaves the session in place.
 */
using Microsoft.Extensions.DependencyInjection;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Mapping;
using Solriren.Domain.Overlap;
using Solriren.Shared.Models;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class SessionTests
{
    private readonly MongoStandIn mongo;

    public SessionTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
    }

    [Fact]
    public async Task SessionsStartAtTheHubsPositionAndSwitchWithTheirListeners()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        app.Services.GetRequiredService<IOverlapService>();
        var state = app.Services.GetRequiredService<IGatewayService>().GetState();
        (state.GpsLat, state.GpsLong) = (450000000, -930000000);
        var sessions = app.Services.GetRequiredService<ISpraySessionService>();
        var changed = new List<SpraySession>();
        var units = new List<string>();
        var ignore = new List<bool>();
        // This handler adds on the thread pool, so the list may fill after the raising call has
        // returned.
        sessions.SpraySessionChanged += (_, e) => Task.Run(() => changed.Add(e.SpraySession));
        sessions.SpraySessionPrescriptionMapUnitsChanged += (_, u) => units.Add(u);
        sessions.SpraySessionBoundaryIgnoreChanged += (_, i) => ignore.Add(i);

        var first = sessions.GetCurrentSpraySession();
        // Creating the first session sends a GatewayWriteRequest through HubSocket, and its delta
        // is expected to carry the latitude 450000000 at index 725.
        var origin = Assert.IsType<GatewayWriteRequest>(await hub.ReceiveAsync());
        // The pause gives the two sessions separate creation times; GetAllSpraySessions is then
        // expected to list the newer session first.
        await Task.Delay(20);
        var second = sessions.StartNewSession();
        var all = await sessions.GetAllSpraySessions();
        await sessions.SetCurrentSpraySession(first.SpraySessionId);
        sessions.SetPrescriptionUnits("Litres/Hectare");
        sessions.SetBoundaryIgnore(true);

        Assert.Equal((450000000, -930000000), (first.GpsLatOrigin, first.GpsLongOrigin));
        Assert.Equal(450000000, origin.Delta[725]);
        Assert.Equal(new[] { second.SpraySessionId, first.SpraySessionId }, all.Select(s => s.SpraySessionId));
        // Only the switch back to the first session is expected to raise SpraySessionChanged;
        // starting the second session adds no entry.
        Assert.Equal(first.SpraySessionId, Assert.Single(changed).SpraySessionId);
        Assert.Equal(first.SpraySessionId, sessions.GetCurrentSpraySession().SpraySessionId);
        Assert.Equal(("Litres/Hectare", true), (sessions.GetCurrentSpraySession().PrescriptionMapUnits, sessions.GetCurrentSpraySession().BoundaryIgnore));
        Assert.Equal(new[] { "Litres/Hectare" }, units);
        Assert.Equal(new[] { true }, ignore);
    }

    [Fact]
    public async Task SessionChangesNeedNoListenersAndAnUnknownIdKeepsTheSession()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        var sessions = app.Services.GetRequiredService<ISpraySessionService>();
        var first = sessions.GetCurrentSpraySession();

        await sessions.SetBoundaryMaps(new[] { "north-field" }, "farm");
        await sessions.SetPrescriptionMap("rates.shp");
        // An id with no stored session raises no error, and the first session stays current.
        await sessions.SetCurrentSpraySession("unknown");

        Assert.Equal(first.SpraySessionId, sessions.GetCurrentSpraySession().SpraySessionId);
        Assert.Equal(new[] { "north-field" }, sessions.GetCurrentSpraySession().BoundaryMapPaths);
        Assert.Equal("rates.shp", sessions.GetCurrentSpraySession().PrescriptionMapPath);
    }
}
