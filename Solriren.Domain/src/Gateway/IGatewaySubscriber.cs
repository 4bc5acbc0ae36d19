/*
 * Receives gateway state deltas pushed to a subscribed object.
 */
using Solriren.Domain.Gateway.State;

namespace Solriren.Domain.Gateway
{
    public interface IGatewaySubscriber
    {
        void ReceiveGatewayStateDelta(GatewayStateDelta delta);
    }
}
