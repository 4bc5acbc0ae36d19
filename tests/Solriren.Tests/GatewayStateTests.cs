/*
 * Checks GatewayState on its own. Hub messages set scalar and arrayed properties, and only changed
 * values are reported. Named changes turn back into hub tags.
 */
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;
using Xunit;

namespace Solriren.Tests;

public class GatewayStateTests
{
    public GatewayStateTests()
    {
        // The element lookups point at the arrays of the state that built them.
        GatewayState.DynamicTagsAndProperties.Clear();
    }

    [Fact]
    public void ScalarAndArrayedTagsLandInTheStateAndTheDelta()
    {
        var state = new GatewayState();
        // Arrayed tags step by 71 per element: 1051 + 142 is NozzleLocY[2] and 1050 + 71 is
        // NozzleLocX[1].
        var message = new Dictionary<GatewayTag, object>
        {
            { 754, 1234 },
            { (ushort)(1051 + (71 * 2)), 700 },
            { (ushort)(1050 + 71), -300 },
        }.ToGatewayMessageDelta();

        var delta = state.Apply(message);
        state.SetValue(new GatewayTag((ushort)(1050 + (71 * 2))), 400);

        Assert.Equal(1234, state.FusionPositionNorth);
        Assert.Equal(700, state.NozzleLocY[2]);
        Assert.Equal(new short[] { 0, -300, 400 }, state.NozzleLocX.Take(3));
        Assert.Equal(1234, delta["FusionPositionNorth"]);
        // Arrayed properties appear in the delta as object arrays.
        Assert.Equal(700, ((object[])delta["NozzleLocY"])[2]);
    }

    [Fact]
    public void UnchangedValuesAreLeftOutOfTheDelta()
    {
        var state = new GatewayState { GroundSpeed = 2.5f };
        state.NozzleLocY[0] = 100;

        // Both values equal what the state already holds, so nothing goes into the delta.
        var delta = state.Apply(new Dictionary<GatewayTag, object> { { 382, 2.5f }, { 1051, 100 } }.ToGatewayMessageDelta());

        Assert.Empty(delta);
    }

    [Fact]
    public void NamedChangesBecomeTagsForTheHub()
    {
        var state = new GatewayState();

        // The lower-case name still sets OverlapApply1, and element 1 of NozzleAppRate becomes tag
        // 1108 + 71.
        var message = state.Apply(new GatewayStateDelta(new Dictionary<string, object>
        {
            { "overlapapply1", 3u },
            { "NozzleAppRate", new uint[] { 10, 20 } },
        }));

        Assert.Equal(3u, state.OverlapApply1);
        Assert.Equal(3u, message[773]);
        Assert.Equal(20u, message[1108 + 71]);
    }
}
