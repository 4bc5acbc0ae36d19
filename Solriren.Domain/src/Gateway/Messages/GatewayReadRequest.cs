/*
 * A read request for the given tags, with a zero broadcast interval and a 64-byte expected
 * response. Each tag adds two bytes to the header length.
 */
namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayReadRequest : GatewayRequest
    {
        public GatewayReadRequest(GatewayTags tags, ushort id = 0) : base(id, GatewayRequestType.Read, 0, 64)
        {
            this.Tags = tags;
            this.Header.Length += (ushort)(tags.Count * sizeof(ushort));
        }

        public GatewayTags Tags { get; }
    }
}
