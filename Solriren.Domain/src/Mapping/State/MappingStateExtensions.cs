/*
 * Updates a mapping state from incoming coordinate messages and derives coarser views of it,
 * keeping only the coordinates that lie on a resolution grid.
 */
namespace Solriren.Domain.Mapping.State
{
    using Solriren.Domain.Mapping.Messages;
    using Solriren.Shared.Attributes;
    using Solriren.Shared.Models;
    using System.Collections.Generic;
    using System.Linq;

    [UnitTestCoverageExclude("Deferred for expediency.")]
    public static class MappingStateExtensions
    {
        public static MappingDelta Apply(this MappingState state, MapCoordinateMessage message)
        {
            if (message is null)
            {
                // A null message leaves the state unchanged and reports the current location with
                // null coordinates.
                return new MappingDelta(state.Location, null);
            }

            var coordinates = new List<SprayCoordinate>();

            if (message.Coordinates != null)
            {
                // The message's coordinates are materialized once, and the same list is both
                // stored and returned in the delta.
                coordinates = message.Coordinates.ToList();

                state.AddCoordinates(coordinates);
            }

            // A message without a location keeps the old state location, while the delta still
            // carries the message's null.
            state.Location = message.Location ?? state.Location;

            return new MappingDelta(message.Location, coordinates);
        }

        public static MappingState Resolution(this MappingState state, int resolution)
        {
            // An empty state is returned as the same instance, even for resolution 0, which
            // otherwise throws on the modulo.
            if(!state.Coordinates.Any())
            {
                return state;
            }

            // With resolution 1000, (2000, -3000) is kept, while (1500, 2000) and (-1500, 0) are
            // dropped. The location and error list are shared with the source state.
            var filteredCoordinates = state.Coordinates.Where(c => (c.X % resolution) == 0 && (c.Y % resolution) == 0).ToList();
            var mappingState = new MappingState(resolution);
            mappingState.Location = state.Location;
            mappingState.AddCoordinates(filteredCoordinates);
            mappingState.GatewaySystemErrors = state.GatewaySystemErrors;
            return mappingState;
        }
    }
}
