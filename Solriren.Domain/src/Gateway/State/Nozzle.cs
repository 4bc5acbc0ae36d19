/*
 * A plain mutable record of one nozzle's readings, each stored at a fixed integer width: byte,
 * short, ushort or uint. Each AA-prefixed property has the same width as its unprefixed partner:
 * Speed, AppRate, FlowRate, Pressure and DutyCycle.
 */
using Solriren.Domain.Gateway.Messages;

namespace Solriren.Domain.Gateway.State
{
    public class Nozzle
    {
        public byte BoomCh { get; set; }

        public short LocX { get; set; }

        public short LocY { get; set; }

        public ushort Speed { get; set; }

        public ushort AASpeed { get; set; }

        public ushort Width { get; set; }

        public uint AppRate { get; set; }

        public uint AAAppRate { get; set; }

        public ushort FlowRate { get; set; }

        public ushort AAFlowRate { get; set; }

        public ushort Pressure { get; set; }

        public ushort AAPressure { get; set; }

        public byte DutyCycle { get; set; }

        public byte AADutyCycle { get; set; }

        public byte ErrorCode { get; set; }

        public byte ErrorCount { get; set; }
    }
}
