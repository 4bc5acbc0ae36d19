/*
 * Contract for coverage regions: reading bounding-box coverage, current-session coverage as bytes,
 * a session's bounds or overlapper data, the closest errors to a point and applying spray
 * coordinates.
 */
using Solriren.Shared.Models;
using System.Collections;

namespace Solriren.Domain.Mapping
{
    public interface IRegionService
    {
        Task<Region> GetRegionCoverage(int minX, int minY, int maxX, int maxY);
        Task<Hashtable> GetOverlapperCoverage(string spraySessionId);

        public Task<byte[]> GetRegionCoverageBytesForCurrentSpraySession(int minX, int minY, int maxX, int maxY, int resolution);

        public Task<BoundingBox> GetCoverageBoundingBoxForSpraySessionId(string spraySessionId);

        public Task<ClosestErrors> GetClosestError(int x, int y);

        public Task ApplyCoverage(IEnumerable<SprayCoordinate> coordinates, SpraySession spraySession);
    }
}
