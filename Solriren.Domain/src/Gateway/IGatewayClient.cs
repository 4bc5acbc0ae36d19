/*
 * Sends typed gateway messages and awaits received ones, where T derives from GatewayMessage.
 */
using Solriren.Domain.Gateway.Messages;

namespace Solriren.Domain.Gateway
{
    public interface IGatewayClient
    {
        Task<T> ReceiveAsync<T>()
            where T : GatewayMessage;

        Task SendAsync<T>(T message)
            where T : GatewayMessage;
    }
}
