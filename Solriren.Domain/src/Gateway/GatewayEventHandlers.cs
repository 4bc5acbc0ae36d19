/*
 * Declares the awaitable delegate type for the gateway-ready event, which takes a sender and
 * GatewayReadyArgs.
 */
using Solriren.Domain.Gateway.EventLogging;

using LogEvent = Solriren.Shared.Models.LogEvent;

namespace Solriren.Domain.Gateway
{
    public static class GatewayEventHandlers
    {
        public delegate Task GatewayReadyHandler(object sender, GatewayReadyArgs args);
    }
}
