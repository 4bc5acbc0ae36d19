/*
 * Recorder options: the minimum turn angle in radians below which a point is pruned, and the delay
 * in milliseconds between samples.
 */
namespace Solriren.Domain.Mapping.Boundary;

public class BoundaryMapRecorderSettings
{
    public double MinimumAngle { get; set; }
    public int Frequency { get; set; }
}
