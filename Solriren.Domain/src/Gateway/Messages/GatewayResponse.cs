/*
 * A response carrying a tag-to-value delta under a default header, plus a settable receive time.
 */
namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayResponse : GatewayMessage
    {
        public GatewayResponse(GatewayMessageDelta delta) : base()
        {
            this.Delta = delta;
        }

        public GatewayMessageDelta Delta { get; }

        public DateTime Received { get; set; }
    }
}
