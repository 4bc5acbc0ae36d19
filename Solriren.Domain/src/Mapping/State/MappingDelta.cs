/*
 * Records what one applied map coordinate message changed: the tractor location it reported and
 * the coordinates it added. Apply passes null coordinates when there was no message, and an empty
 * list when the message had none.
 */
namespace Solriren.Domain.Mapping.State
{
    using Solriren.Domain.Mapping.Messages;
    using Solriren.Shared.Attributes;
    using Solriren.Shared.Models;
    using System.Collections.Generic;

    [UnitTestCoverageExclude("Deferring until Jordan Pryce can spend time")]
    public class MappingDelta
    {
        public MappingDelta(TractorLocation location, IEnumerable<SprayCoordinate> coordinates)
        {
            this.Location = location;
            this.Coordinates = coordinates;
        }

        public TractorLocation Location { get; set; }

        public IEnumerable<SprayCoordinate> Coordinates { get; set; }
    }
}
