/*
 * Passes each cloud sync batch unchanged to the batch repository given to the constructor; the
 * service adds no checks, conversion or error handling of its own.
 */
using Solriren.Data.Database.Repository;
using Solriren.Domain.Gateway.Cloud;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;

namespace Solriren.Data.Cloud;

[UnitTestCoverageExclude("Deferred")]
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
