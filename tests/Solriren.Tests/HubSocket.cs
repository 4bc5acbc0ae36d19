/*
 * Binds a loopback UDP socket on a port the system picks and builds GatewayServiceSettings whose
 * remote end is that socket. Tests can then read the requests a GatewayService sends and feed it
 * responses. ProgramSettings passes the same endpoints as command-line overrides when a whole
 * program is built. Service is created only on first use.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.Messages;

namespace Solriren.Tests;

/// <summary>
/// A UDP socket in the place of the gateway hub, with the settings of a GatewayService linked to
/// it and, when asked for, that service.
/// </summary>
public sealed class HubSocket : IDisposable
{
    private readonly UdpClient udp = new(new IPEndPoint(IPAddress.Loopback, 0));
    private GatewayService service;

    public HubSocket(byte maxBroadcastRequests = 4)
    {
        // LocalEndPoint is the port the service listens on, found through FreePort; RemoteEndPoint
        // is this socket.
        Settings = new GatewayServiceSettings
        {
            LocalEndPoint = $"127.0.0.1:{FreePort()}",
            RemoteEndPoint = udp.Client.LocalEndPoint.ToString(),
            SubscriptionInterval = 100,
            MaxBroadcastRequests = maxBroadcastRequests,
        };
    }

    public GatewayServiceSettings Settings { get; }

    public GatewayService Service => service ??= new GatewayService(Options.Create(Settings), new GatewayClientFactory(), NullLogger<GatewayClient>.Instance);

    public string[] ProgramSettings => new[]
    {
        $"--GatewayServiceSettings:LocalEndPoint={Settings.LocalEndPoint}",
        $"--GatewayServiceSettings:RemoteEndPoint={Settings.RemoteEndPoint}",
    };

    /// <summary>
    /// Binding port 0 lets the system pick a port, which is read and then released when the probe
    /// is disposed.
    /// </summary>
    public static int FreePort()
    {
        using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    public async Task<GatewayRequest> ReceiveAsync()
    {
        // If no request arrives within 5 seconds, the receive is cancelled and throws, failing the
        // test.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        var datagram = await udp.ReceiveAsync(timeout.Token);
        return datagram.Buffer.ToGatewayMessage<GatewayRequest>();
    }

    public async Task SendAsync(Dictionary<GatewayTag, object> values)
    {
        var bytes = new GatewayResponse(values.ToGatewayMessageDelta()).ToByteArray();
        // Responses are sent to the service's local endpoint, where the service listens.
        await udp.SendAsync(bytes, bytes.Length, IPEndPoint.Parse(Settings.LocalEndPoint));
    }

    public void Dispose() => udp.Dispose();
}
