/*
 * Keeps the current spray session in memory, persists changes through the repository and announces
 * them through events. The constructor snapshots the gateway state and subscribes to its origin,
 * position and startup properties. Starting a session sets the gateway origin from the current GPS
 * position and stores a new session record. Selection, boundary and prescription calls act on the
 * in-memory session, write to the repository and raise the matching event; units and
 * boundary-ignore changes only update memory and raise events. The setters other than
 * UpdateBoundaries dereference the current session, so one must first exist via
 * GetCurrentSpraySession, StartNewSession or SetCurrentSpraySession.
 */
namespace Solriren.Domain.Mapping
{
    using Solriren.Data.Database.Repository;
    using Solriren.Domain.Gateway;
    using Solriren.Domain.Gateway.State;
    using Solriren.Shared.Attributes;
    using Solriren.Shared.Models;
    using Solriren.Shared.Models.Mapping.Boundaries;
    using Solriren.Shared.Settings;
    using Microsoft.Extensions.Options;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Threading.Tasks;

    [UnitTestCoverageExclude("Deferred")]
    public class SpraySessionService : ISpraySessionService, IGatewaySubscriber
    {
        public event SpraySessionEvents.SpraySessionChangeRequestedEvent SpraySessionChangeRequested;
        public event SpraySessionEvents.SpraySessionChangedEvent SpraySessionChanged;
        public event SpraySessionEvents.SpraySessionBoundaryMapChangedEvent SpraySessionBoundaryMapChanged;
        public event SpraySessionEvents.SpraySessionPrescriptionMapChangedEvent SpraySessionPrescriptionMapChanged;
        public event SpraySessionEvents.SpraySessionPrescriptionMapUnitsChangedEvent SpraySessionPrescriptionMapUnitsChanged;
        public event SpraySessionEvents.SpraySessionBoundaryIgnoreChangedEvent SpraySessionBoundaryIgnoreChanged;
        public event BoundaryMapEventHandlers.BoundarySaved BoundaryUpdated;

        private readonly ISpraySessionRepository repository;
        private readonly IGatewayService gatewayService;
        private FieldChunkSettings fieldChunkSettings;

        private SpraySession currentSpraySession;
        private GatewayState gatewayState;


        public SpraySessionService(ISpraySessionRepository repository, IGatewayService gatewayService, IOptions<FieldChunkSettings> options)
        {
            this.repository = repository;
            this.gatewayService = gatewayService;
            // The state object is read here once; StartNewSession later takes the GPS position and
            // origin from it.
            this.gatewayState = gatewayService.GetState();
            this.Subscribe(this.GetSubscriptionProperties());
            this.fieldChunkSettings = options.Value;
        }

        public void Subscribe(string[] properties)
        {
            this.gatewayService.Subscribe(this, properties, 1);
        }

        public void ReceiveGatewayStateDelta(GatewayStateDelta delta)
        {
        }

        public void DetachSubscriber()
        {
            this.gatewayService.DetachSubscriber(this);
        }

        /// <summary>
        /// Starts a session lazily on first access, so the first call also resets the gateway
        /// origin and writes a new record.
        /// </summary>
        public SpraySession GetCurrentSpraySession()
        {
            if (this.currentSpraySession == null)
            {
                return this.StartNewSession();
            }

            return this.currentSpraySession;
        }

        public async Task<List<SpraySession>> GetSpraySessionsByIds(string[] spraySessionIds)
        {
            return await this.repository.RetrieveSpraySessions(spraySessionIds) ;
        }

        public SpraySession StartNewSession()
        {
            this.gatewayService.SetOriginPoint(
                gatewayState.GpsLat,
                gatewayState.GpsLong);

            // The id is the current UTC tick count as text, and the grid sizes come from the field
            // chunk settings captured in the constructor.
            var newSpraySession = new SpraySession()
            {
                SpraySessionId = DateTime.UtcNow.Ticks.ToString(),
                MinimumResolution = this.fieldChunkSettings.MinimumResolution,
                FieldChunkSize = this.fieldChunkSettings.FieldChunkSize,
                GpsLatOrigin = gatewayState.GpsLatOrigin,
                GpsLongOrigin = gatewayState.GpsLongOrigin
            };

            // Blocks on the repository call and keeps the instance it returns as the current
            // session.
            this.currentSpraySession = this.repository.FindAndReplaceSpraySessionAsync(newSpraySession).Result;

            return this.currentSpraySession!;
        }

        public async Task<List<SpraySession>> GetAllSpraySessions()
        {
            var sessions = await this.repository.RetrieveSpraySessions();
            return sessions.OrderByDescending(s => s.Date).ToList();
        }

        public async Task<List<BoundaryGroup>> GetAllBoundaryGroups()
        {
            var groups = await this.repository.GetBoundaryGroups();
            return groups.ToList();
        }

        public async Task SetCurrentSpraySession(string? spraySessionId)
        {
            // Handlers see the outgoing session before it is replaced; on the very first call that
            // session can be null.
            this.SpraySessionChangeRequested?.Invoke(this, new SpraySessionChangedArgs(this.currentSpraySession));

            if (spraySessionId == null)
            {
                this.currentSpraySession = this.StartNewSession();
            }
            else
            {
                // SingleOrDefault throws if the repository returns more than one session for the
                // id. If the id is unknown and no session exists yet, GetCurrentSpraySession
                // starts a new one.
                var spraySessions = await this.repository.RetrieveSpraySessions(new[] { spraySessionId });
                // An unknown id keeps the current session.
                this.currentSpraySession = spraySessions.SingleOrDefault() ?? this.GetCurrentSpraySession();
            }

            // The changed event is raised before the gateway origin moves to the selected
            // session's stored origin. When no handler is attached, a completed task is awaited
            // instead.
            await (this.SpraySessionChanged?.Invoke(this, new SpraySessionChangedArgs(this.currentSpraySession)) ?? Task.CompletedTask);
            await this.gatewayService.SetOriginPoint(this.currentSpraySession.GpsLatOrigin, this.currentSpraySession.GpsLongOrigin);
        }

        public async Task SetBoundaryMaps(string[] paths, string name)
        {
            // Captures the old paths before they are replaced, for the change check at the end.
            var oldPaths = this.currentSpraySession.BoundaryMapPaths;

            // Duplicates in paths collapse in the set but are kept in the group's path list.
            this.currentSpraySession.BoundaryMapPaths = new HashSet<string>(paths);
            var group = new BoundaryGroup
            {
                Id = name,
                Name = name
            };
            this.currentSpraySession.BoundaryGroup = group;
            this.currentSpraySession.BoundaryGroup.Paths = new List<string>(paths);
            // The group is upserted with the given name as its id. Then the session's paths and
            // the whole session record are written.
            await this.repository.UpsertBoundaryGroup(this.currentSpraySession.BoundaryGroup);
            await this.repository.UpdateSpraySessionBoundaryMaps(
                this.currentSpraySession.Id,
                this.currentSpraySession.BoundaryMapPaths);
            
            await this.repository.FindAndReplaceSpraySessionAsync(this.currentSpraySession);

            await (this.SpraySessionBoundaryMapChanged?.Invoke(
                this,
                new SpraySessionChangedArgs(this.currentSpraySession)) ?? Task.CompletedTask);

            // SequenceEqual compares element by element in enumeration order. The same paths in
            // another order, or with a duplicate such as [a, b, b] against old {a, b}, still raise
            // BoundaryUpdated.
            if (!oldPaths.SequenceEqual(paths))
            {
                await (this.BoundaryUpdated?.Invoke(
                    this,
                    this.currentSpraySession.BoundaryMapPaths.ToArray()) ?? Task.CompletedTask);
            }
        }

        /// <summary>
        /// Raises BoundaryUpdated with a copy of the given paths, without changing or storing the
        /// current session.
        /// </summary>
        public async Task UpdateBoundaries(string[] paths)
        {
            await (this.BoundaryUpdated?.Invoke(
                this,
                paths.ToArray()) ?? Task.CompletedTask);
        }
        public async Task SetPrescriptionMap(string path)
        {
            // Only the prescription path is written to the store here, located by the session's
            // document id.
            this.currentSpraySession.PrescriptionMapPath = path;
            await this.repository.UpdateSpraySessionPrescriptionMap(
                this.currentSpraySession.Id,
                this.currentSpraySession.PrescriptionMapPath);

            await (this.SpraySessionPrescriptionMapChanged?.Invoke(this, new SpraySessionChangedArgs(this.currentSpraySession)) ?? Task.CompletedTask);
        }

        /// <summary>
        /// Units and the boundary-ignore flag change only in memory, and their handlers run
        /// synchronously.
        /// </summary>
        public void SetPrescriptionUnits(string units)
        {
            this.currentSpraySession.PrescriptionMapUnits = units;
            this.SpraySessionPrescriptionMapUnitsChanged?.Invoke(this, units);
        }

        public void SetBoundaryIgnore(bool ignore)
        {
            this.currentSpraySession.BoundaryIgnore = ignore;
            this.SpraySessionBoundaryIgnoreChanged?.Invoke(this, ignore);
        }

        private string[] GetSubscriptionProperties()
        {
            // Property names are taken from lambdas, so a property rename carries through here.
            // The result is the five names in list order, with "GpsLatOrigin" first.
            var properties = new List<Expression<Func<GatewayState, object>>>
            {
                p => p.GpsLatOrigin,
                p => p.GpsLongOrigin,
                p => p.GpsLat,
                p => p.GpsLong,
                p => p.StartupDone
            }.Select(p =>
            {
                MemberExpression memberExpression;

                // A value-type property boxed to object makes the body a Convert node whose
                // operand holds the member access. A reference-type property gives the member
                // access directly.
                var body = p.Body as UnaryExpression;
                if (body != null)
                {
                    memberExpression = body.Operand as MemberExpression;
                }
                else
                {
                    memberExpression = p.Body as MemberExpression;
                }

                var propertyInfo = memberExpression.Member as PropertyInfo;

                return propertyInfo.Name;
            }).ToList();

            return properties.ToArray();
        }
    }
}
