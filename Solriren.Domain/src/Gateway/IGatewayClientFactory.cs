
/*
 * Creates gateway clients bound to a local and a remote IP endpoint, with a logger.
 */
using Microsoft.Extensions.Logging;

using System.Net;

namespace Solriren.Domain.Gateway
{
    public interface IGatewayClientFactory
    {
        IGatewayClient Create(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, ILogger<GatewayClient> log);
    }
}
