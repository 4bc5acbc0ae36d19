/*
 * Declares log event storage queried with MongoDB driver filters and sorts: counting, paging with
 * skip and limit, error lookup per zone and session, marking synced, and upserts.
 */
using MongoDB.Driver;
using Solriren.Shared.Models;

namespace Solriren.Data.Database.Repository;

public interface IEventLogRepository
{
    Task<long> CountAsync(FilterDefinition<LogEvent> filter);

    Task<List<LogEvent>> Find(List<SortDefinition<LogEvent>> logEventSorts,
        FilterDefinition<LogEvent>? filter, int skip, int limit);

    Task<IEnumerable<LogEvent>> FindError(string zoneKey, string spraySessionId);
    
    void SetLogEventsAsSynced(ICollection<LogEvent> logEvents);

    
    Task UpsertLogEvent(LogEvent logEvent);
}
