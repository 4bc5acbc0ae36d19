/*
 * A change request carrying tag ids, with a 64-byte expected response and a default broadcast
 * interval of zero. Each tag adds two bytes to the header length.
 */
using Solriren.Domain.Gateway.State;

namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayChangeRequest : GatewayRequest
    {
        public GatewayChangeRequest(GatewayTags tags, ushort id = default, ushort broadcastInterval = 0) : base(id, GatewayRequestType.Change, broadcastInterval, 64)
        {
            this.Tags = tags;
            this.Header.Length += (ushort)(tags.Count * sizeof(ushort));
        }

        public GatewayTags Tags { get; }
    }
}
