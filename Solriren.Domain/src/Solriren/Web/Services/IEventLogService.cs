using Solriren.Domain.Gateway.EventLogging;
using Solriren.Domain.Gateway.Models;
using Solriren.Shared.Models;
using MongoDB.Driver;

namespace Solriren.Web.Services;

/// <summary>
///     Event Log Service Interface.
/// </summary>
public interface IEventLogService
{
    /// <summary>
    ///     Occurs when Gateway System Error State has Changed.
    /// </summary>
    event EventLogChangeHandler.GatewaySystemErrorHandler GatewaySystemErrorChanged;

    /// <summary>
    ///     Find Log Events matching the given filter, in the provided order and with the desired skip, and size.
    /// </summary>
    /// <param name="logEventSorts"> Ordered list of sort definitions. </param>
    /// <param name="skip"> The number of items to skip. </param>
    /// <param name="limit"> Maximum number of items to return. </param>
    Task<ICollection<LogEvent>> Find(List<SortDefinition<LogEvent>> logEventSorts, FilterDefinition<LogEvent> filter,
        int skip, int limit);

    /// <summary>
    ///     Gets the count of log events matching the given filter.
    /// </summary>
    /// <returns> Count of log events matching the given filter. </returns>
    Task<long> Count(FilterDefinition<LogEvent> filter);
    /// <summary>
    /// Gets the current error state
    /// </summary>
    ErrorState GetErrorState();

    /// <summary>
    /// Returns the gateway system errors recorded for the given zone key and spray session.
    /// </summary>
    Task<List<Error>> GetFieldChunkSystemErrors(string zoneKey, string spraySessionId);
}
