/*
 * Gives SignalR clients read access to the current prescription map by returning whatever the
 * injected prescription map service holds. The hub keeps no map of its own and makes no updates.
 */
using Microsoft.AspNetCore.SignalR;
using Solriren.Domain.Gateway.Models;
using Solriren.Domain.Mapping.Boundary;
using Solriren.Shared.Models.Mapping.Boundaries;

namespace Solriren.Web.Hubs
{
    [Shared.Attributes.UnitTestCoverageExcludeAttribute("Deferred")]
    public class PrescriptionMapWebSocketHub : Hub
    {
        #region Private Members
        private readonly IPrescriptionMapService prescriptionMapService;
        #endregion
        #region Public Members
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="prescriptionMapService"></param>
        public PrescriptionMapWebSocketHub(IPrescriptionMapService prescriptionMapService)
        {
            this.prescriptionMapService = prescriptionMapService;
        }

        /// <summary>
        /// Each call asks the service again, so clients receive its latest map.
        /// </summary>
        public PrescriptionMap GetCurrentPrescriptionMap()
        {
            return prescriptionMapService.GetCurrentPrescriptionMap();
        }
        #endregion
    }
}
