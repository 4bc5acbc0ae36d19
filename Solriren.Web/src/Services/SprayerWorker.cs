using Serilog;
using Solriren.Domain.Gateway;
using Solriren.Domain.Mapping;
using Solriren.Domain.Overlap;

namespace Solriren.Web.Services;

/// <summary>
/// The program's background work: the gateway receive loop, the overlap cycle, whose sprayed
/// coordinates are recorded as coverage, and the periodic flush of updated field chunks.
/// </summary>
public class SprayerWorker : BackgroundService
{
    private static readonly TimeSpan FlushInterval = TimeSpan.FromSeconds(5);
    private readonly IGatewayService gatewayService;
    private readonly IOverlapService overlapService;
    private readonly SprayCoordinateBuffer buffer;
    private readonly ISpraySessionService spraySessionService;

    /// <summary>
    /// Takes the event log service too, so that it subscribes to the gateway before the
    /// subscriptions are sent.
    /// </summary>
    public SprayerWorker(IGatewayService gatewayService, IOverlapService overlapService, IMappingService mappingService,
        SprayCoordinateBuffer buffer, ISpraySessionService spraySessionService, IEventLogService eventLogService)
    {
        this.gatewayService = gatewayService;
        this.overlapService = overlapService;
        this.buffer = buffer;
        this.spraySessionService = spraySessionService;
        overlapService.OverlapCycleComplete += (_, e) => mappingService.ApplyUpdate(e.Message);
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken) =>
        Task.WhenAll(ReceiveAsync(stoppingToken), overlapService.Run(stoppingToken).WaitAsync(stoppingToken), FlushAsync(stoppingToken));

    private async Task ReceiveAsync(CancellationToken token)
    {
        await gatewayService.UpdateSubscriptions();
        while (!token.IsCancellationRequested)
        {
            try
            {
                await gatewayService.ReceiveAsync().WaitAsync(token);
            }
            catch (Exception e) when (!token.IsCancellationRequested)
            {
                Log.Error(e, "A gateway response was not applied");
            }
        }
    }

    /// <summary>
    /// Flushes the chunks that are new or were updated since they were last flushed.
    /// </summary>
    private async Task FlushAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            await Task.Delay(FlushInterval, token);
            var chunks = buffer.FieldChunkDictionary.Where(c => c.Value.NeedsFlush || c.Value.LastUpdated > c.Value.LastFlushed).Select(c => c.Key).ToList();
            foreach (var key in chunks)
            {
                var session = spraySessionService.GetCurrentSpraySession();
                try
                {
                    await buffer.FlushFieldChunk(key, session.FieldChunkSize, session.FieldChunkSize, session.MinimumResolution);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Field chunk {ZoneKey} was not flushed", key.zoneKey);
                }
            }
        }
    }
}
