/*
 * Declares cloud sync batch storage: inserting a batch, fetching batches to sync given a count,
 * and deleting one by ObjectId.
 */
using Solriren.Shared.Models;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Solriren.Data.Database.Repository;

public interface ICloudSyncBatchRepository
{
    Task InsertBatch(CloudSyncBatch cloudSyncBatch);
    Task<List<CloudSyncBatch>> GetBatchesToSync(int batchCount);
    Task<DeleteResult> DeleteOneByIdAsync(ObjectId id);
}
