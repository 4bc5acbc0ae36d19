/*
 * Holds an integer X/Y start point together with the spray amount recorded for it.
 */
namespace Solriren.Domain.Overlap;

internal class OverlapBufferItem
{
    public int StartPointX { get; set; }
    public int StartPointY { get; set; }
    public double SprayApplied { get; set; }

    public OverlapBufferItem(int x, int y, double spray)
    {
        StartPointX = x;
        StartPointY = y;
        SprayApplied = spray;
    }
}
