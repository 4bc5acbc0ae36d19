/*
 * Holds the gateway simulator's settings as plain settable properties; Enabled starts false.
 */
namespace Solriren.Domain.Gateway
{
    public class GatewaySimulatorSettings
    {
        /// <summary>
        /// The null! initializer only silences nullable warnings, so both endpoints stay null if
        /// never assigned.
        /// </summary>
        public string LocalEndPoint { get; set; } = null!;
        
        public string RemoteEndPoint { get; set; } = null!;
        
        public bool Enabled { get; set; }
        
        public byte NozzleMax { get; set; }
        
        public byte SystemErrorMax { get; set; }
        
        public uint BoomWidth { get; set; }
    }
}
