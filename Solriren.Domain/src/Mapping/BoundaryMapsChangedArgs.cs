using System;
using Solriren.Shared.Models.Mapping.Boundaries;
using Solriren.Shared.Attributes;

namespace Solriren.Domain.Mapping;

/// <summary>
/// Carries the composable boundary map that changed to event handlers.
/// </summary>
[UnitTestCoverageExclude("Deferred for expediency")]
public class BoundaryMapsChangedArgs : EventArgs
{
    /// <summary>
    /// BoundaryMapsChangedArgs class constructor
    /// </summary>
    /// <param name="boundaryMap"> The boundary map that is being changed </param>
    public BoundaryMapsChangedArgs(ComposableBoundaryMap boundaryMap)
    {
        BoundaryMap = boundaryMap;
    }

    public ComposableBoundaryMap BoundaryMap { get; set; }
}
