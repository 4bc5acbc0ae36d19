/*
 * Carries one tractor update tagged "map-coordinate": the tractor location, the spray coordinates,
 * and the nozzle positions and look-ahead positions. Unlike the boundary message, it leaves the
 * inherited Message payload unset. Its data sits in read-only properties set once in the
 * constructor, and the collections are kept as passed rather than copied.
 */
namespace Solriren.Domain.Mapping.Messages
{
    using Solriren.Shared.Attributes;
    using Solriren.Shared.Models;
    using System.Collections.Generic;

    [UnitTestCoverageExclude("Deferring until Jordan Pryce can spend time")]
    public class MapCoordinateMessage: MappingMessage
    {
        public MapCoordinateMessage(
            TractorLocation location,
            IEnumerable<SprayCoordinate> coordinates,
            IEnumerable<Position> nozzleLocations,
            IEnumerable<Position> nozzleLookaheads)
        {
            this.Type = "map-coordinate";
            this.Coordinates = coordinates;
            this.Location = location;
            this.NozzleLocations = nozzleLocations;
            this.NozzleLookaheads = nozzleLookaheads;
        }

        public IEnumerable<SprayCoordinate> Coordinates { get; }

        public TractorLocation Location { get; }

        public IEnumerable<Position> NozzleLocations { get; }

        public IEnumerable<Position> NozzleLookaheads { get; }
    }
}
