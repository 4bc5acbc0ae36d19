/*
 * Reads and writes log events in the "log" collection. It supports counts, sorted and paged
 * queries, lookup by zone key and spray session, marking events as synced, and upserting by Id.
 * The constructor asks for three indexes. One is a compound index on the session and zone
 * properties that FindError filters on. The other two are single indexes on Level and Timestamp,
 * which filters and sorts can use.
 */
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solriren.Data.Database.Repository
{
    [UnitTestCoverageExclude("Deferring until Jane Roe can allocate time.")]
    public class EventLogRepository : IEventLogRepository
    {
        private readonly IMongoDatabase database;
        private IMongoCollection<LogEvent> logEventCollection;

        public EventLogRepository(IMongoDbContext context)
        {
            database = context.GetDatabase();
            logEventCollection = database.GetCollection<LogEvent>("log");
            var indexBuilder = Builders<LogEvent>.IndexKeys;
            var index = indexBuilder.Combine(new IndexKeysDefinition<LogEvent>[]{
                indexBuilder.Ascending("Properties.SpraySessionId"),
                indexBuilder.Ascending("Properties.ZoneKey")});
            // Sparse leaves events that have neither property out of the compound index, so plain
            // log entries without session data do not add to it.
            var options = new CreateIndexOptions { Sparse = true };
            var indexModels = new List<CreateIndexModel<LogEvent>>
            {
                new(index, options),
                new(indexBuilder.Ascending("Level")),
                new(indexBuilder.Ascending("Timestamp")),
            };
            logEventCollection.Indexes.CreateManyAsync(indexModels);
        }

        public async Task<long> CountAsync(FilterDefinition<LogEvent> filter)
        {
            return await logEventCollection.CountAsync(filter);
        }

        /// <summary>
        /// A null filter matches every event. The sorts are combined, the first with the highest
        /// priority; skip and limit page the result.
        /// </summary>
        public async Task<List<LogEvent>> Find(List<SortDefinition<LogEvent>> logEventSorts, FilterDefinition<LogEvent> filter, int skip, int limit)
        {
            IFindFluent<LogEvent, LogEvent> query;
            if (filter == null)
            {
                // A predicate that is always true becomes an empty filter, so every stored event
                // matches.
                query = logEventCollection.Find(_ => true);
            }
            else
            {
                query = logEventCollection.Find(filter);
            }
            query.Sort(Builders<LogEvent>.Sort.Combine(logEventSorts));
            // Skip is applied before Limit. For example, skip 20 and limit 10 return events 21 to
            // 30 of the sorted result.
            return await query.Skip(skip).Limit(limit).ToListAsync();
        }

        public async Task<IEnumerable<LogEvent>> FindError(string zoneKey, string spraySessionId)
        {
            // Both properties must be equal to match, and events missing either one are not
            // returned.
            var filter = Builders<LogEvent>.Filter.And(
                Builders<LogEvent>.Filter.Eq("Properties.SpraySessionId", spraySessionId),
                Builders<LogEvent>.Filter.Eq("Properties.ZoneKey", zoneKey)
            );
            return await logEventCollection.Find(filter).ToListAsync();
        }

        public async void SetLogEventsAsSynced(ICollection<LogEvent> logEvents)
        {
            foreach(var logEvent in logEvents)
            {
                // The flag is set on the caller's object in memory before the replace. The passed
                // events therefore carry it afterwards, and each event is written in its own round
                // trip.
                logEvent.Properties["Synced"] = true;
                await logEventCollection.ReplaceOneAsync(FilterById(logEvent.Id), logEvent);
            }
        }

        public async Task UpsertLogEvent(LogEvent logEvent)
        {
            // Replaces the whole stored document that has the same Id, or inserts the event when
            // none matches.
            await this.logEventCollection.ReplaceOneAsync(FilterById(logEvent.Id), logEvent, new UpdateOptions { IsUpsert = true });
        }

        private static FilterDefinition<LogEvent> FilterById(ObjectId id)
        {
            var filter = Builders<LogEvent>.Filter;
            return filter.Eq("Id", id);
        }
    }
}
