/*
 * Checks the byte encoding of gateway messages on its own. Write and broadcast requests must
 * round-trip through ToByteArray and ToGatewayMessage. A response keeps what decodes before an
 * unknown tag or a truncated value, and a blank header field reads as zero. ToObject must read
 * primitive values from a given offset.
 */
using System.Text;
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;
using Solriren.Shared.Extensions;
using Xunit;

namespace Solriren.Tests;

public class GatewayCodecTests
{
    [Fact]
    public void WriteRequestSurvivesTheTripToBytesAndBack()
    {
        // Mixes a uint, an empty string and a negative int, so each value must keep its type
        // through the trip.
        var delta = new Dictionary<GatewayTag, object> { { 772, 5u }, { 208, "" }, { 754, -1234 } }.ToGatewayMessageDelta();

        var bytes = new GatewayWriteRequest(delta).ToByteArray();
        var decoded = Assert.IsType<GatewayWriteRequest>(bytes.ToGatewayMessage<GatewayRequest>());

        Assert.Equal(GatewayRequestType.Write, decoded.Header.Type);
        // The header records the total byte count of the message.
        Assert.Equal(bytes.Length, decoded.Header.Length);
        Assert.Equal(5u, decoded.Delta[772]);
        Assert.Equal(-1234, decoded.Delta[754]);
        Assert.Equal("", decoded.Delta[208]);
    }

    [Fact]
    public void BroadcastRequestSurvivesTheTripToBytesAndBack()
    {
        var tags = new[] { "GroundSpeed", "NozzleLocY" }.ToGatewayTags();

        var bytes = new GatewayBroadcastRequest(tags, broadcastInterval: 250).ToByteArray();
        var decoded = Assert.IsType<GatewayBroadcastRequest>(bytes.ToGatewayMessage<GatewayRequest>());

        Assert.Equal(new ushort[] { 382, 1051 }, decoded.Tags.Select(t => t.Id));
        Assert.Equal(250, decoded.Header.BroadcastInterval);
        Assert.Equal(bytes.Length, decoded.Header.Length);
    }

    [Fact]
    public void ResponseWithAnUnknownTagKeepsTheValuesBeforeIt()
    {
        var delta = new Dictionary<GatewayTag, object> { { 382, 3.5f }, { 9, (byte)2 } }.ToGatewayMessageDelta();
        // Eight bytes with a tag id the decoder does not know are appended after the two valid
        // values.
        var bytes = new GatewayResponse(delta).ToByteArray().Concat(new byte[] { 0xFF, 0xFF, 4, 0, 1, 2, 3, 4 }).ToArray();

        var decoded = bytes.ToGatewayMessage<GatewayResponse>();

        Assert.Equal(2, decoded.Delta.Count);
        Assert.Equal(3.5f, decoded.Delta[382]);
    }

    [Fact]
    public void ValueCutShortIsLeftOutAndABlankHeaderFieldReadsAsZero()
    {
        var bytes = new GatewayResponse(new Dictionary<GatewayTag, object> { { 382, 3.5f }, { 754, -1234 } }.ToGatewayMessageDelta()).ToByteArray();
        // The first 64 bytes are the ASCII header with comma-separated fields; field 2 is blanked
        // and the header is padded back to 64 bytes.
        var fields = Encoding.ASCII.GetString(bytes, 0, 64).Split(',');
        fields[2] = "";
        // Dropping the last two bytes cuts the final int value short, so only the float value
        // survives decoding.
        var blank = Encoding.ASCII.GetBytes(string.Join(',', fields).PadRight(64)).Concat(bytes.Skip(64).SkipLast(2)).ToArray();

        var decoded = blank.ToGatewayMessage<GatewayResponse>();

        Assert.Equal(0, decoded.Header.Length);
        Assert.Equal(3.5f, Assert.Single(decoded.Delta).Value);
        // A request with one trailing byte throws instead, unlike the responses above.
        Assert.Throws<EndOfStreamException>(() => new GatewayBroadcastRequest(new[] { "GroundSpeed" }.ToGatewayTags()).ToByteArray().Append((byte)1).ToArray().ToGatewayMessage<GatewayRequest>());
    }

    [Fact]
    public void BytesAreReadFromTheirOffset()
    {
        var bytes = new byte[] { 0, 7, (byte)'h', (byte)'i', 0 };

        Assert.Equal((byte)7, bytes.ToObject(typeof(byte), 1));
        Assert.Equal((sbyte)7, bytes.ToObject(typeof(sbyte), 1));
        // The string is read from offset 2, and the zero byte after it is not part of the result.
        Assert.Equal("hi", bytes.ToObject(typeof(string), 2));
    }

    [Fact]
    public void ShortHeaderDecodesToNothing()
    {
        // A buffer exactly one header long decodes to null.
        Assert.Null(new byte[64].ToGatewayMessage<GatewayResponse>());
    }
}
