/*
 * Contract for map queries: bounding-box coverage at a resolution as MappingState or bytes, a
 * session's coverage bounds, the closest errors to a point, tractor location, tween delay, minimum
 * resolution and applying coordinate updates.
 */
using Solriren.Domain.Mapping.Messages;
using Solriren.Domain.Mapping.State;
using Solriren.Shared.Models;

namespace Solriren.Domain.Mapping
{
    public interface IMappingService
    {
        Task<MappingState> GetRegionCoverage(int xMin, int yMin, int xMax, int yMax, int resolution);

        public Task<byte[]> GetRegionCoverageBytes(int xMin, int yMin, int xMax, int yMax, int resolution);

        public Task<BoundingBox> GetCoverageBoundingBoxForSpraySessionId(string spraySessionId);

        public Task<ClosestErrors> GetClosestError(int x, int y);

        TractorLocation GetLocation();
        int GetTweenDelay();
        int GetMinimumResolution();

        Task ApplyUpdate(MapCoordinateMessage message);
    }
}
