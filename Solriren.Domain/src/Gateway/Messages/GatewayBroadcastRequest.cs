/*
 * Builds a broadcast request that carries tag ids. By default it asks for a 100 interval and a
 * 64-byte response.
 */
using Solriren.Domain.Gateway.State;

namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayBroadcastRequest : GatewayRequest
    {
        public GatewayBroadcastRequest(GatewayTags tags, ushort id = default, ushort broadcastInterval = 100, int responseSize = 64) : base(id, GatewayRequestType.Broadcast, broadcastInterval, responseSize)
        {
            Tags = tags;
            // Each tag id goes on the wire as a ushort. For example, 3 tags add 6 bytes to the
            // starting 64-byte header length.
            Header.Length += (ushort)(tags.Count * sizeof(ushort));

            // An empty tag list clears the broadcast interval.
            if (tags.Count == 0)
            {
                Header.BroadcastInterval = 0;
            }
        }

        public GatewayTags Tags { get; }
    }
}
