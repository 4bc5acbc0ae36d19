/*
 * Lets a SignalR client fetch the current error state from the injected event log service, with
 * the hub itself holding no state between calls.
 */
using Microsoft.AspNetCore.SignalR;
using Solriren.Domain.Gateway.Models;
using Solriren.Web.Services;

namespace Solriren.Web.Hubs
{
    [Shared.Attributes.UnitTestCoverageExcludeAttribute("Deferring until Jane Roe can allocate time.")]
    public class LogHub : Hub
    {
        #region Private Members
        private IEventLogService eventLogService;
        #endregion
        #region Public Members
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="eventLogService"></param>
        public LogHub(IEventLogService eventLogService)
        {
            this.eventLogService = eventLogService;
        }

        /// <summary>
        /// Despite its name this is an ordinary client-invoked hub method, not a connection
        /// lifecycle hook.
        /// </summary>
        public ErrorState Connect()
        {
            return eventLogService.GetErrorState();
        }
        #endregion
    }
}
