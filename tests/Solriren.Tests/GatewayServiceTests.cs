/*
 * Drives GatewayService over UDP with HubSocket on the hub's side. Subscriptions turn into
 * broadcast requests. Responses update the state, raise GatewayReady and fan out a delta to each
 * subscriber with only its own properties. State deltas and the origin point go out as write
 * requests. The constructor empties the static tag lookup, and each test disposes its own socket.
 */
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;
using Xunit;

namespace Solriren.Tests;

public class GatewayServiceTests : IDisposable
{
    private readonly HubSocket hub = new();

    public GatewayServiceTests()
    {
        GatewayState.DynamicTagsAndProperties.Clear();
    }

    public void Dispose() => hub.Dispose();

    [Fact]
    public async Task BroadcastValuesReachTheStateAndEachSubscriberItsOwnPart()
    {
        var speed = new Subscriber();
        var position = new Subscriber();
        hub.Service.Subscribe(speed, new[] { "GroundSpeed" });
        hub.Service.Subscribe(position, new[] { "FusionPositionNorth" });
        var ready = false;
        // Records whether GatewayReady fired; the handler returns a completed task.
        hub.Service.GatewayReady += (_, _) => Task.FromResult(ready = true);

        await hub.Service.UpdateSubscriptions();
        // UpdateSubscriptions first sends a broadcast request with no tags, then one with the tags
        // of all subscribers.
        Assert.Empty(Assert.IsType<GatewayBroadcastRequest>(await hub.ReceiveAsync()).Tags);
        var broadcast = Assert.IsType<GatewayBroadcastRequest>(await hub.ReceiveAsync());
        Assert.Equal(new ushort[] { 382, 754 }, broadcast.Tags.Select(t => t.Id).Order());
        // The interval comes from SubscriptionInterval, 100 in HubSocket's settings.
        Assert.Equal(hub.Settings.SubscriptionInterval, broadcast.Header.BroadcastInterval);

        // No one subscribed to tag 755, yet it still reaches the state and the returned delta, for
        // three entries in all.
        await hub.SendAsync(new Dictionary<GatewayTag, object> { { 382, 2.5f }, { 754, 42 }, { 755, 7 } });
        var delta = await hub.Service.ReceiveAsync();

        Assert.True(ready);
        Assert.Equal(3, delta.Count);
        Assert.Equal(2.5f, hub.Service.GetState().GroundSpeed);
        Assert.Equal(7, hub.Service.GetState().FusionPositionEast);
        // Each subscriber gets only the properties it asked for.
        Assert.Equal(new[] { "GroundSpeed" }, speed.Deltas.Single().Keys);
        Assert.Equal(42, position.Deltas.Single()["FusionPositionNorth"]);
    }

    [Fact]
    public async Task DeltaGoesOutAsAWriteOfAllItsTags()
    {
        await hub.Service.SendAsync(new GatewayStateDelta(new Dictionary<string, object> { { "OverlapApply0", 5u } }));
        var first = Assert.IsType<GatewayWriteRequest>(await hub.ReceiveAsync());

        // OverlapApply0 keeps the value it had, yet it is written again: a write carries every tag
        // of the delta, not only changed ones.
        await hub.Service.SendAsync(new GatewayStateDelta(new Dictionary<string, object> { { "OverlapApply0", 5u }, { "OverlapApply1", 1u } }));
        var second = Assert.IsType<GatewayWriteRequest>(await hub.ReceiveAsync());

        Assert.Equal(5u, first.Delta[772]);
        Assert.Equal(new ushort[] { 772, 773 }, second.Delta.Keys.Select(t => t.Id).Order());
        Assert.Equal(5u, hub.Service.GetState().OverlapApply0);
    }

    [Fact]
    public async Task OriginPointIsWrittenToTheHub()
    {
        await hub.Service.SetOriginPoint(450000000, -930000000);
        var write = Assert.IsType<GatewayWriteRequest>(await hub.ReceiveAsync());

        // Tags 725 and 726 carry the two given coordinates unchanged.
        Assert.Equal(450000000, write.Delta[725]);
        Assert.Equal(-930000000, write.Delta[726]);
    }

    [Fact]
    public async Task ArrayedPropertiesAskForEachNozzleAndExtraPrioritiesAreNotSent()
    {
        using var limited = new HubSocket(maxBroadcastRequests: 1);
        // With NozzleMax 3, the arrayed NozzleLocY asks for one tag per nozzle, 1051 plus 71 per
        // nozzle: 1051, 1122, 1193.
        limited.Service.GetState().NozzleMax = 3;
        limited.Service.Subscribe(new Subscriber(), new[] { "NozzleLocY" });
        // A second request, with its own name and priority 2, passes the limit of one broadcast
        // request, so it goes to BroadcastMaxExceeded instead of the hub.
        limited.Service.Subscribe("client", new[] { "HubCoreBits" }, "errors", 2);
        var exceeded = new List<GatewayBroadcastRequestDebug>();
        limited.Service.BroadcastMaxExceeded += (_, requests) => exceeded.AddRange(requests);

        await limited.Service.UpdateSubscriptions();
        // Discards the first, tagless broadcast request.
        await limited.ReceiveAsync();
        var broadcast = Assert.IsType<GatewayBroadcastRequest>(await limited.ReceiveAsync());

        Assert.Equal(new ushort[] { 1051, 1122, 1193 }, broadcast.Tags.Select(t => t.Id));
        Assert.Equal("HubCoreBits", exceeded.Single().Tags.Single().PropName);
        Assert.Single(limited.Service.GetActiveBroadcastRequests());
    }

    private class Subscriber : IGatewaySubscriber
    {
        public List<GatewayStateDelta> Deltas { get; } = new();

        public void ReceiveGatewayStateDelta(GatewayStateDelta delta) => Deltas.Add(delta);
    }
}
