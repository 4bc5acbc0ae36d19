/*
 * Declares batch insertion; CloudSyncBatchService implements it by forwarding to its repository.
 */
using Solriren.Shared.Models;

namespace Solriren.Domain.Gateway.Cloud;

public interface ICloudSyncBatchService
{
    Task InsertBatch(CloudSyncBatch cloudSyncBatch);
}
