namespace Solriren.Shared.Models.Mapping.Boundaries
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The regions of every boundary map in the current group, keyed by map path.
    /// </summary>
    public class ComposableBoundaryMap
    {
        public BoundaryGroup BoundaryGroup { get; set; }

        public IDictionary<string, List<Region>> PathRegionDictionary { get; } = new Dictionary<string, List<Region>>();

        public List<Region> Regions => PathRegionDictionary.Values.SelectMany(r => r).ToList();

        /// <summary>
        /// Area of all regions, outer rings less their holes, in square coordinate units.
        /// </summary>
        public double Area() => Regions.Sum(RegionArea);

        /// <summary>
        /// Area of the regions whose spray type sprays (all but 1).
        /// </summary>
        public double Sprayable() => Regions.Where(r => r.SprayType != 1).Sum(RegionArea);

        private static double RegionArea(Region region) =>
            RingArea(region.Boundary) - region.Holes.Sum(RingArea);

        private static double RingArea(ShapePath ring)
        {
            var c = ring?.Coordinates ?? new List<Coordinate>();
            var twiceArea = 0d;
            for (int i = 0, j = c.Count - 1; i < c.Count; j = i++)
            {
                twiceArea += (c[j].X * c[i].Y) - (c[i].X * c[j].Y);
            }

            return Math.Abs(twiceArea) / 2;
        }
    }

    /// <summary>
    /// What the boundary recorder is doing and the points it holds.
    /// </summary>
    public class RecorderStatus
    {
        public string Status { get; set; }

        public int Side { get; set; }

        public bool Internal { get; set; }

        public bool SaveEnabled { get; set; }

        public IEnumerable<(double X, double Y)> BoundaryPoints { get; set; }

        public IEnumerable<(double X, double Y)> InternalPoints { get; set; }

        public IEnumerable<IEnumerable<(double X, double Y)>> Internals { get; set; }

        public int LeftSetpoint { get; set; }

        public int RightSetpoint { get; set; }
    }
}
