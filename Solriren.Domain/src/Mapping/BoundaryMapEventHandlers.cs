/*
 * Async delegate types for boundary map events: saving boundaries with their map paths, recording
 * or pruning a boundary point, clearing points and changes to the set of boundary maps.
 */
using Solriren.Domain.Mapping.Messages;

using System;
using System.Threading.Tasks;

namespace Solriren.Domain.Mapping
{
    public static class BoundaryMapEventHandlers
    {
        public delegate Task BoundarySaved(object sender, string[] mapPaths);
        public delegate Task BoundaryPointRecorded(object sender, BoundaryPointRecordedArgs args);
        public delegate Task BoundaryPointPruned(object sender, BoundaryPointPrunedArgs args);
        public delegate Task ClearBoundaryPoints(object sender, EventArgs args);
        public delegate Task BoundaryMapsChangedHandler(object sender, BoundaryMapsChangedArgs args);
    }
}
