/*
 * Flattens a response for display. The delta is rekeyed by raw tag id, the response's header
 * object is shared and its receive time is copied. Add cannot hit a duplicate, because the source
 * delta already compares tags by id.
 */
using Solriren.Domain.Gateway.Messages;
using Solriren.Shared.Extensions;

namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayResponseDebug : GatewayMessage
    {
        public Dictionary<ushort, object> Delta { get => this.values; }
        public DateTime Received { get; set; }
        private Dictionary<ushort, object> values;

        public GatewayResponseDebug(GatewayResponse response) : base()
        {
            this.Header = response.Header;
            this.values = new Dictionary<ushort, object>();
            response.Delta.ForEach(kv => this.values.Add(kv.Key.Id, kv.Value));
            this.Received = response.Received;
        }
    }
}
