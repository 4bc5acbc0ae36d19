/*
 * Filters a region in place to the cells whose X and Y keys are both multiples of the resolution.
 * It replaces the region's coordinate dictionary and returns the same region.
 */
namespace Solriren.Domain.Mapping.State
{
    using Solriren.Shared.Attributes;
    using Solriren.Shared.Models;
    using System.Collections.Concurrent;
    using System.Linq;

    [UnitTestCoverageExclude("Deferred")]
    public static class RegionExtensions
    {
        public static Region Resolution(this Region region, int resolution)
        {
            // Example: with resolution 500, key (1000, -500) stays and (250, 0) goes; a resolution
            // of 0 throws.
            var filteredCoordinates = region.Coordinates
                .Where(c => (c.Key.Item1 % resolution) == 0 && (c.Key.Item2 % resolution) == 0)
                .ToDictionary(c => c.Key, c => c.Value);

            region.Coordinates = new ConcurrentDictionary<(int x, int y), SprayData>(filteredCoordinates);
            return region;
        }
    }
}
