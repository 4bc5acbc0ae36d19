/*
 * Exposes boundary-map queries and boundary-recording controls to SignalR clients, which call
 * these public methods by name. Each method passes its arguments unchanged to one of two injected
 * services and returns that service's result. Map reads and boundary updates go to the boundary
 * map service. Recorded points, status, side, internal-point mode, and start, pause, save and
 * discard go to the recorder service. The hub keeps no state of its own, so any recording progress
 * between calls lives in the recorder service.
 */
using System.Collections.Generic;
using System.Numerics;
using Solriren.Domain.Mapping.Boundary;
using Solriren.Shared.Models.Mapping.Boundaries;
using Microsoft.AspNetCore.SignalR;

namespace Solriren.Web.Hubs
{
    [Shared.Attributes.UnitTestCoverageExcludeAttribute("Deferring for expediency")]
    public class BoundaryMapWebSocketHub : Hub
    {
        private readonly IBoundaryMapService boundaryMapService;
        private readonly IBoundaryMapRecorderService boundaryMapRecorderService;

        public BoundaryMapWebSocketHub(IBoundaryMapService boundaryMapService, IBoundaryMapRecorderService boundaryMapRecorderService)
        {
            this.boundaryMapService = boundaryMapService;
            this.boundaryMapRecorderService = boundaryMapRecorderService;
        }

        public ComposableBoundaryMap GetCurrentBoundaryMapRegions()
        {
            return boundaryMapService.GetCurrentBoundaryMapRegions();
        }

        public IEnumerable<(double Easting, double Northing)> GetRecordedBoundaryPoints()
        {
            return boundaryMapRecorderService.GetBoundaryPoints();
        }

        /// <summary>
        /// Returns a nested result: an outer sequence of inner easting/northing sequences, unlike
        /// the flat boundary point list above.
        /// </summary>
        public IEnumerable<IEnumerable<(double Easting, double Northing)>> GetRecordedInternalPoints()
        {
            return boundaryMapRecorderService.GetInternalPoints();
        }

        public RecorderStatus GetBoundaryMapAndRecorderStatus()
        {
            return boundaryMapRecorderService.GetStatus();
        }

        public void SetBoundaryRecorderSide(int side)
        {
            boundaryMapRecorderService.SetSide(side);
        }

        public void UpdateABoundary(string path, int sprayType, bool remove, BoundaryGroup group)
        {
            boundaryMapService.UpdateBoundary(path, sprayType, remove, group);
        }

        public void SetRecordInternal(bool flag)
        {
            boundaryMapRecorderService.SetRecordInternal(flag);
        }

        /// <summary>
        /// RecordBoundary, PauseBoundary, SaveBoundary and DiscardBoundary only signal the
        /// recorder, so any check on the order of these calls is left to the service.
        /// </summary>
        public void RecordBoundary()
        { 
            boundaryMapRecorderService.StartRecording();
        }

        public void PauseBoundary()
        {
            boundaryMapRecorderService.PauseRecording();
        }

        public void SaveBoundary(string name, string mapName, int boundaryType)
        {
            boundaryMapRecorderService.SaveBoundary(name, mapName, boundaryType);
        }

        public void DiscardBoundary()
        {
            boundaryMapRecorderService.DiscardBoundary();
        }
    }
}
