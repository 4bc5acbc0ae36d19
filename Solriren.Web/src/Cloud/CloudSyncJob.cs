/*
 * Runs as a hosted loop that pulls up to 100 queued batches every five seconds and sends each
 * through the sender registered for its collection name. The constructor ties the driver's change
 * event to batch insertion, but skips changes in the batch collection itself. A pass stops part
 * way through when the client reports it cannot sync. Batches that were not accepted are not
 * marked done, so a later pass can send them again.
 */
using System.Net;
using Serilog;
using Solriren.Data.Cloud;
using Solriren.Domain.Gateway.Cloud;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;
using Solriren.Shared.Models.ShapeFile;

namespace Solriren.Web.Cloud;

/// <summary>
/// Queues every document change that the database driver reports as a cloud sync batch, and sends
/// the queued batches to the cloud, oldest first, deleting each one the cloud accepts.
/// </summary>
public class CloudSyncJob : BackgroundService
{
    /// <summary>
    /// Must equal the name the driver reports for the batch collection. Otherwise inserting a batch
    /// would itself be reported and would queue another batch, without end.
    /// </summary>
    private const string BatchCollection = "CloudSyncBatchs";
    private const int BatchCount = 100;
    private static readonly TimeSpan SyncInterval = TimeSpan.FromSeconds(5);
    private readonly ICloudSyncService cloudSyncService;
    private readonly ICloudClient cloudClient;
    /// <summary>
    /// Maps a collection name to the typed send for its documents. SyncAsync marks a batch with no
    /// entry here as done without sending it.
    /// </summary>
    private readonly Dictionary<string, Func<CloudSyncBatch, Task<HttpStatusCode>>> senders;

    public CloudSyncJob(IMongoCloudSyncSubscriber subscriber, ICloudSyncBatchService batchService, ICloudSyncService cloudSyncService, ICloudClient cloudClient)
    {
        this.cloudSyncService = cloudSyncService;
        this.cloudClient = cloudClient;
        senders = new()
        {
            { "SpraySessions", Send<SpraySession> },
            { "FieldChunks", Send<FieldChunk> },
            { "BoundaryMaps", Send<BoundaryMap> },
            { "ShapeFiles", Send<ShapeFile> },
            { "log", Send<LogEvent> },
        };
        // Each reported change becomes its own batch holding one id.
        subscriber.SyncBatchChanged += (_, change) => change.BatchItemCollectionName == BatchCollection
            ? Task.CompletedTask
            : batchService.InsertBatch(new CloudSyncBatch
            {
                CollectionName = change.BatchItemCollectionName,
                BatchIds = { change.BatchItemId },
                BatchCreationDateTime = DateTime.UtcNow,
            });
    }

    /// <summary>
    /// Sends the queued batches while the cloud can be reached. Batches of collections the cloud
    /// does not keep are dropped.
    /// </summary>
    public async Task SyncAsync()
    {
        foreach (var batch in await cloudSyncService.GetBatchesToSync(BatchCount))
        {
            if (!cloudClient.CanSync)
            {
                return;
            }

            // A missing sender short-circuits to success, so that batch is dropped. Any status
            // other than Accepted leaves the batch unmarked.
            if (!senders.TryGetValue(batch.CollectionName, out var send) || await send(batch) == HttpStatusCode.Accepted)
            {
                await cloudSyncService.HandleSyncSuccess(batch.Id);
            }
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay comes first, so the first sync runs five seconds after start. Cancelling
            // during the delay throws outside the try, which ends the loop and the service.
            await Task.Delay(SyncInterval, stoppingToken);
            try
            {
                await SyncAsync();
            }
            catch (Exception e)
            {
                // Failures are logged and the loop goes on, so one failed pass does not stop later
                // ones.
                Log.Error(e, "Cloud sync failed");
            }
        }
    }

    /// <summary>
    /// Loads the batch's documents as T and posts them under the collection name. The returned
    /// status decides whether SyncAsync marks the batch done.
    /// </summary>
    private async Task<HttpStatusCode> Send<T>(CloudSyncBatch batch) =>
        await cloudClient.SendDataAsync(await cloudSyncService.GetDataToSync<T>(batch), batch.CollectionName);
}
