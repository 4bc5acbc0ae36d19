/*
 * Base for all gateway messages. The constructor builds the header from id, type and broadcast
 * interval, and the header can be replaced later through its setter.
 */
namespace Solriren.Domain.Gateway.Messages
{
    public abstract class GatewayMessage
    {
        protected GatewayMessage(ushort id = default, GatewayRequestType type = default, ushort broadcastInterval = default)
        {
            Header = new GatewayMessageHeader(id, type, broadcastInterval);
        }

        public GatewayMessageHeader Header { get; set; }
    }
}
