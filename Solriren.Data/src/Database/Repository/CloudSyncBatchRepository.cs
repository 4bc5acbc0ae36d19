/*
 * Queues CloudSyncBatch documents in the CloudSyncBatchs collection. Batches are inserted, read
 * back a limited number at a time sorted ascending by BatchCreationDateTime, and deleted one at a
 * time by ObjectId.
 */
using Solriren.Data.Cloud;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Solriren.Data.Database.Repository
{
    [UnitTestCoverageExclude("Deferred")]
    public class CloudSyncBatchRepository : ICloudSyncBatchRepository
    {
        readonly IMongoDatabase database = null;
        readonly IMongoCollection<CloudSyncBatch> cloudSyncBatchCollection = null;

        public CloudSyncBatchRepository(IMongoDbContext context)
        {
            database = context.GetDatabase();
            cloudSyncBatchCollection = database.GetCollection<CloudSyncBatch>("CloudSyncBatchs");
        }

        public async Task InsertBatch(CloudSyncBatch cloudSyncBatch)
        {
            await cloudSyncBatchCollection.InsertOneAsync(cloudSyncBatch);
        }

        public async Task<List<CloudSyncBatch>> GetBatchesToSync(int batchCount)
        {
            var query = cloudSyncBatchCollection.Find(_ => true);
            var sort = Builders<CloudSyncBatch>.Sort.Ascending(c => c.BatchCreationDateTime);
            query.Sort(sort);

            // MongoDB treats a limit of zero as no limit, so a batchCount of 0 returns every
            // batch.
            return  await query.Limit(batchCount).ToListAsync();
        }

        public async Task<DeleteResult> DeleteOneByIdAsync(ObjectId id)
        {
            // Matches on the raw _id field. DeletedCount is 0 when no batch has that id.
            var filter = Builders<CloudSyncBatch>.Filter.Eq("_id", id);
            return await cloudSyncBatchCollection.DeleteOneAsync(filter);
        }
    }
}
