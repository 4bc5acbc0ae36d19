/*
 * Wraps a MapCoordinateMessage in EventArgs for event handlers; the message can only be set
 * through the constructor.
 */
using Solriren.Domain.Mapping.Messages;
using Solriren.Shared.Attributes;

namespace Solriren.Domain.Overlap;

[UnitTestCoverageExclude("Deferred until further time can be invested")]
public class OverlapCycleCompleteArgs : EventArgs
{
    public OverlapCycleCompleteArgs(MapCoordinateMessage message)
    {
        Message = message;
    }

    public MapCoordinateMessage Message { get; private set; }
}
