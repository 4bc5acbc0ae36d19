/*
 * Holds an async delegate type for handlers of gateway system error events.
 */
namespace Solriren.Domain.Gateway.EventLogging
{
    public static class EventLogChangeHandler
    {
        public delegate Task GatewaySystemErrorHandler(object sender, GatewaySystemErrorArgs e);
    }
}
