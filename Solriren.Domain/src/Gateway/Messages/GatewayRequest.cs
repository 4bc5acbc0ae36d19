/*
 * Base for request messages. It adds an expected response size and a settable time of the last
 * response received. Type and interval pass through to the header.
 */
namespace Solriren.Domain.Gateway.Messages
{
    public abstract class GatewayRequest : GatewayMessage
    {
        protected GatewayRequest(ushort id = 0, GatewayRequestType type = default, ushort broadcastInterval = 0, int responseSize = 64) : base(id, type, broadcastInterval)
        {
            ExpectedResponseSize = responseSize;
        }

        public int ExpectedResponseSize { get; set; }
        public DateTime LastResponseReceived { get; set; }
    }
}
