/*
 * Event data for a pruned boundary point. It carries the point's (x, y) pair and an IsInternal
 * flag that the caller must always supply.
 */
using System;
using Solriren.Shared.Attributes;

namespace Solriren.Domain.Mapping;

[UnitTestCoverageExclude("Deferred for expediency")]
public class BoundaryPointPrunedArgs : EventArgs
{
    public BoundaryPointPrunedArgs((double, double) point, bool isInternal)
    {
        Point = point;
        IsInternal = isInternal;
    }

    public (double, double) Point { get; set; }
    public bool IsInternal { get; set; }
}
