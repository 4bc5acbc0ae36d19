/*
 * Holds the gateway service's settings as plain settable properties; endpoints and firmware stay
 * as text.
 */
namespace Solriren.Domain.Gateway
{
    public class GatewayServiceSettings
    {
        /// <summary>
        /// The null! initializer only silences nullable warnings, so the property is still null
        /// until something assigns it.
        /// </summary>
        public string LocalEndPoint { get; set; } = null!;
        
        public string RemoteEndPoint { get; set; } = null!;
        
        public ushort SubscriptionInterval { get; set; }
        
        public byte MaxBroadcastRequests { get; set; }
        
        public bool ConsoleDebug { get; set; }

        public string Firmware { get; set; } = null!;
    }
}
