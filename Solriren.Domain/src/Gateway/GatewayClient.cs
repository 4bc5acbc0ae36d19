using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Solriren.Domain.Gateway.Messages;

namespace Solriren.Domain.Gateway
{
    /// <summary>
    /// UDP link to the gateway hub: one datagram per message, bound to the local endpoint and
    /// sending to the remote one.
    /// </summary>
    public class GatewayClient : IGatewayClient, IDisposable
    {
        private readonly UdpClient udpClient;
        private readonly IPEndPoint remoteEndPoint;
        private readonly ILogger<GatewayClient> log;

        public GatewayClient(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, ILogger<GatewayClient> log)
        {
            this.remoteEndPoint = remoteEndPoint;
            this.log = log;
            udpClient = new UdpClient(localEndPoint);
        }

        /// <summary>
        /// Waits for the next datagram and decodes it as a T; a datagram that does not decode
        /// gives null.
        /// </summary>
        public async Task<T> ReceiveAsync<T>() where T : GatewayMessage
        {
            var result = await udpClient.ReceiveAsync();
            return result.Buffer.ToGatewayMessage<T>();
        }

        public async Task SendAsync<T>(T message) where T : GatewayMessage
        {
            var bytes = message.ToByteArray();
            await udpClient.SendAsync(bytes, bytes.Length, remoteEndPoint);
            log?.LogTrace("Sent {Type} of {Length} bytes to {EndPoint}", message.Header.Type, bytes.Length, remoteEndPoint);
        }

        public void Dispose()
        {
            udpClient.Dispose();
        }
    }
}
