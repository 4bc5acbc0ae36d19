/*
 * Event data for a recorded boundary point. It carries the point's (x, y) pair and an IsInternal
 * flag that is false when the caller omits it.
 */
using System;
using Solriren.Shared.Attributes;

namespace Solriren.Domain.Mapping;

[UnitTestCoverageExclude("Deferred for expediency")]
public class BoundaryPointRecordedArgs : EventArgs
{
    public BoundaryPointRecordedArgs((double, double) point, bool isInternal = false)
    {
        Point = point;
        IsInternal = isInternal;
    }

    public (double, double) Point { get; set; }
    public bool IsInternal { get; set; }
}
