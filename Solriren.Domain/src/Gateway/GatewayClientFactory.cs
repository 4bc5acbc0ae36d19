/*
 * Creates gateway clients; each call builds a new GatewayClient bound to the given endpoints and
 * logger.
 */
using System.Net;
using Microsoft.Extensions.Logging;

namespace Solriren.Domain.Gateway
{
    public class GatewayClientFactory : IGatewayClientFactory
    {
        /// <summary>
        /// Nothing is cached, so two calls with the same endpoints give two separate clients.
        /// </summary>
        public IGatewayClient Create(IPEndPoint localEndPoint, 
                                     IPEndPoint remoteEndPoint, 
                                     ILogger<GatewayClient> log) =>
            new GatewayClient(localEndPoint, remoteEndPoint, log);
    }
}
