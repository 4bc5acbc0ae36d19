/*
 * Header fields for a gateway message. Length starts at the 64-byte header size, and request
 * constructors add their payload bytes to it. Timestamp is the creation time as a UTC Windows file
 * time, counted in 100-nanosecond ticks since 1601.
 */
using Solriren.Shared.Extensions;
using Serilog;

namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayMessageHeader
    {
        public ushort Length { get; set; } = 64;

        public GatewayMessageHeader(ushort id = default, GatewayRequestType type = default, ushort broadcastInterval = default)
        {
            Id = id;
            Type = type;
            BroadcastInterval = broadcastInterval;
            Timestamp = DateTime.UtcNow.ToFileTimeUtc();
        }

        public ushort Id { get; set; }
        public GatewayRequestType Type { get; set; }
        public long Timestamp { get; set; }
        public ushort BroadcastInterval { get; set; }
    }
}
