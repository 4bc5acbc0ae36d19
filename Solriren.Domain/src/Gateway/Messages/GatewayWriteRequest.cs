/*
 * A write request that carries a message delta and grows its header length by the delta's encoded
 * size.
 */
using Solriren.Shared.IO;

namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayWriteRequest : GatewayRequest
    {
        public GatewayMessageDelta Delta { get; }

        public GatewayWriteRequest(GatewayMessageDelta delta) : base(0, GatewayRequestType.Write, 0, 64)
        {
            Delta = delta;

            using var ms = new MemoryStream();
            using var writer = new EndianWriter(ms);

            writer.WriteMessageDelta(delta);
            // Serializing into a scratch stream only measures the delta. The bytes are discarded,
            // and only their count is added to the header length.
            Header.Length += (ushort)writer.BaseStream.Length;
        }
    }
}
