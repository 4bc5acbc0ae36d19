/*
 * Passes cloud sync batches straight to the injected batch repository for insertion and adds no
 * logic of its own.
 */
using Solriren.Data.Database.Repository;
using Solriren.Shared.Models;

namespace Solriren.Domain.Gateway.Cloud
{
    public class CloudSyncBatchService : ICloudSyncBatchService
    {
        private readonly ICloudSyncBatchRepository repository;
        public CloudSyncBatchService(ICloudSyncBatchRepository repository)
        {
            this.repository = repository;
        }
        public async Task InsertBatch(CloudSyncBatch cloudSyncBatch)
        {
            await repository.InsertBatch(cloudSyncBatch);
        }
    }
}
