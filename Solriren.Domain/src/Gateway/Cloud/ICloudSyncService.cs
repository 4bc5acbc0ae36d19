/*
 * Contract for cloud sync operations: fetching pending batches and their documents, deleting a
 * finished batch, upserting by id and bulk-inserting log events.
 */
using Solriren.Shared.Models;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Solriren.Domain.Gateway.Cloud
{
    public interface ICloudSyncService
    {
        Task<List<CloudSyncBatch>> GetBatchesToSync(int batchCount);
        Task<ICollection<T>> GetDataToSync<T>(CloudSyncBatch batch);
        Task<DeleteResult> HandleSyncSuccess(ObjectId id);
        Task<ReplaceOneResult> ReplaceOne<T1, T2>(T1 data, string collectionName) where T1 : Solriren.Shared.Interfaces.IIdentifiable<T2>;
        Task InsertMany(IEnumerable<LogEvent> events);
    }
}
