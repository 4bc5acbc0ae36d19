/*
 * Holds the tractor's integer grid position plus its heading, which the simulator sets in radians.
 */
namespace Solriren.Domain.Mapping.Messages
{
    public class TractorLocation
    {
        public int X { get; set; }

        public int Y { get; set; }

        public double Heading { get; set; }
    }
}
