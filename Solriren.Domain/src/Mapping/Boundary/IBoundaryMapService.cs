/*
 * Declares loading a boundary map by path, reading the current composed regions, and updating a
 * boundary, with a change event.
 */
using Solriren.Shared.Models.Mapping.Boundaries;

namespace Solriren.Domain.Mapping.Boundary;

public interface IBoundaryMapService
{
    event BoundaryMapEventHandlers.BoundaryMapsChangedHandler BoundaryMapsChanged;

    Task<BoundaryMap> GetBoundaryMapAsync(string path);

    ComposableBoundaryMap GetCurrentBoundaryMapRegions();

    Task UpdateBoundary(string path, int sprayType, bool remove, BoundaryGroup group);
}
