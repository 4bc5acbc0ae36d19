/*
 * Contract for managing spray sessions. It reads the current, selected or all sessions and
 * boundary groups, starts a new session or switches to one by id, and sets boundary maps, the
 * prescription map, prescription units and whether boundaries are ignored. Changes are announced
 * through events whose delegate types live in SpraySessionEvents. The raiser can await the
 * Task-returning ones but not the void ones.
 */
using Solriren.Domain.Mapping.Messages;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solriren.Domain.Mapping
{
    public interface ISpraySessionService
    {
        public event SpraySessionEvents.SpraySessionChangeRequestedEvent SpraySessionChangeRequested;
        public event SpraySessionEvents.SpraySessionChangedEvent SpraySessionChanged;
        public event SpraySessionEvents.SpraySessionBoundaryMapChangedEvent SpraySessionBoundaryMapChanged;
        public event SpraySessionEvents.SpraySessionPrescriptionMapChangedEvent SpraySessionPrescriptionMapChanged;
        public event SpraySessionEvents.SpraySessionPrescriptionMapUnitsChangedEvent SpraySessionPrescriptionMapUnitsChanged;
        public event SpraySessionEvents.SpraySessionBoundaryIgnoreChangedEvent SpraySessionBoundaryIgnoreChanged;
        /// <summary>
        /// BoundaryUpdated reuses the BoundarySaved delegate, so its handlers receive the updated
        /// map paths.
        /// </summary>
        public event BoundaryMapEventHandlers.BoundarySaved BoundaryUpdated;
        public SpraySession GetCurrentSpraySession();
        public Task<List<SpraySession>> GetSpraySessionsByIds(string[] spraySessionIds);
        public SpraySession StartNewSession();
        public Task<List<SpraySession>> GetAllSpraySessions();
        public Task<List<BoundaryGroup>> GetAllBoundaryGroups();
        public Task SetCurrentSpraySession(string spraySessionId);
        /// <summary>
        /// When no name is passed, name defaults to "Create New".
        /// </summary>
        public Task SetBoundaryMaps(string[] paths, string name = "Create New");
        public Task UpdateBoundaries(string[] paths);
        public Task SetPrescriptionMap(string path);
        public void SetPrescriptionUnits(string units);
        public void SetBoundaryIgnore(bool ignore);
    }

    /// <summary>
    /// Session, prescription map and boundary map changes return Task. Change requests, units,
    /// boundary-ignore and coverage-ignore notifications return void.
    /// </summary>
    public static class SpraySessionEvents
    {
        public delegate Task SpraySessionChangedEvent(object sender, SpraySessionChangedArgs args);
        public delegate void SpraySessionChangeRequestedEvent(object sender, SpraySessionChangedArgs args);
        public delegate Task SpraySessionPrescriptionMapChangedEvent(object sender, SpraySessionChangedArgs args);
        public delegate void SpraySessionPrescriptionMapUnitsChangedEvent(object sender, string units);
        public delegate void SpraySessionCoverageIgnoreChangedEvent(object sender, bool ignore);
        public delegate void SpraySessionBoundaryIgnoreChangedEvent(object sender, bool ignore);
        public delegate Task SpraySessionBoundaryMapChangedEvent(object sender, SpraySessionChangedArgs args);

    }
}
