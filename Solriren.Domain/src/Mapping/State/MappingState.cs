/*
 * Holds the accumulated spray map: coordinates keyed by their (X, Y) cell in a concurrent
 * dictionary, the latest tractor location, a resolution value and gateway system errors. Adding a
 * coordinate for a cell that already exists replaces the earlier one, so each cell keeps its last
 * reported value.
 */
namespace Solriren.Domain.Mapping.State
{
    using Solriren.Domain.Mapping.Messages;
    using Solriren.Shared.Attributes;
    using Solriren.Shared.Models;
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    [UnitTestCoverageExclude("Deferring until Jordan Pryce can spend time")]
    public class MappingState
    {
        private readonly IDictionary<(int x, int y), SprayCoordinate> coordinates;

        public List<Error> GatewaySystemErrors { get; set; } = new List<Error>();

        public MappingState(int resolution = 1)
        {
            this.coordinates = new ConcurrentDictionary<(int x, int y), SprayCoordinate>();
            this.Resolution = resolution;
        }

        public IEnumerable<SprayCoordinate> Coordinates => this.coordinates.Values;

        public TractorLocation Location { get; set; }

        /// <summary>
        /// Resolution is only stored here; the Resolution extension sets it on the filtered copy it
        /// builds.
        /// </summary>
        public int Resolution { get; set; }

        public void AddCoordinates(IEnumerable<SprayCoordinate> newCoordinates)
        {
            foreach (var c in newCoordinates)
            {
                this.coordinates[(c.X, c.Y)] = c;
            }
        }
    }
}
