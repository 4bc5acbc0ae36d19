/*
 * Handles map coverage requests and live updates. Reads go to IRegionService. GetRegionCoverage
 * wraps a region at the requested resolution in a MappingState, GetRegionCoverageBytes returns the
 * encoded image for the current spray session, and the bounding-box and closest-error calls pass
 * straight through. ApplyUpdate stores the tractor location carried by a message and passes its
 * coordinates to the region service together with the current spray session. Timings are printed
 * to the console only when the gateway settings enable ConsoleDebug.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Solriren.Domain.Mapping.Messages;
using Solriren.Domain.Mapping.State;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using Solriren.Domain.Gateway;

namespace Solriren.Domain.Mapping;

[UnitTestCoverageExclude("Deferred for expediency.")]
public class MappingService : IMappingService
{
    private readonly IRegionService regionService;
    private readonly ISpraySessionService spraySessionService;
    private readonly MappingServiceSettings config;
    private readonly int tweenDelay;

    /// <summary>
    /// The last location received. A message without a location leaves it unchanged, and
    /// GetLocation returns it.
    /// </summary>
    private TractorLocation location;

    /// <summary>
    /// Flag indicating whether or not console debugging messages will be generated
    /// </summary>
    private bool consoleDebug;

    public MappingService(IOptions<MappingServiceSettings> options, IOptions<GatewayServiceSettings> gatewaySettings, IRegionService regionService, ISpraySessionService spraySessionService)
    {
        consoleDebug = gatewaySettings.Value.ConsoleDebug;
        this.regionService = regionService;
        this.spraySessionService = spraySessionService;
        config = options.Value;
        tweenDelay = config.TweenDelay;
    }

    public async Task<MappingState> GetRegionCoverage(int xMin, int yMin, int xMax, int yMax, int resolution)
    {
        
        var loadWatch = Stopwatch.StartNew();
        // The work runs on a thread-pool thread, which blocks on the region service task through
        // .Result, so the caller's thread is not held.
        return await Task.Run(() =>
        {

            Region region = regionService.GetRegionCoverage(xMin, yMin, xMax, yMax).Result.Resolution(resolution);
            MappingState mappingState = new MappingState(1);
            // Each error is copied into GatewaySystemErrors, and the region's coordinates are
            // passed to AddCoordinates along with each one.
            foreach (Solriren.Shared.Models.Error error in region.Errors)
            {
                mappingState.AddCoordinates(region.Coordinates.Select((c) => new Shared.Models.SprayCoordinate { X = c.Key.Item1, Y = c.Key.Item2, Data = c.Value }));
                mappingState.GatewaySystemErrors.Add(error);
            }
            if (region.Coordinates != null)
            {
                mappingState.AddCoordinates(region.Coordinates.Select((c) => new Shared.Models.SprayCoordinate { X = c.Key.Item1, Y = c.Key.Item2, Data = c.Value }));
            }
            loadWatch.Stop();
            // Prints only loads that take at least 10 ms, and only when ConsoleDebug is on.
            if (loadWatch.ElapsedMilliseconds >= 10 /*Verbose logging*/)
                if (consoleDebug)
                {
                    Console.WriteLine($"Loaded region coverage: {loadWatch.ElapsedMilliseconds}ms");
                }
            return mappingState;
        });
    }

    public async Task<byte[]> GetRegionCoverageBytes(int xMin, int yMin, int xMax, int yMax, int resolution)
    {
        
        var loadWatch = new Stopwatch();
        loadWatch.Start();
        var coverageByteArray = await regionService.GetRegionCoverageBytesForCurrentSpraySession(xMin, yMin, xMax, yMax, resolution);
        loadWatch.Stop();
        // Unlike GetRegionCoverage, this prints every load time when ConsoleDebug is on.
        if (consoleDebug)
        {
            Console.WriteLine($"Loaded region coverage: {loadWatch.ElapsedMilliseconds}ms");
        }
        return coverageByteArray;

    }

    public async Task<BoundingBox> GetCoverageBoundingBoxForSpraySessionId(string spraySessionId)
    {
        return await regionService.GetCoverageBoundingBoxForSpraySessionId(spraySessionId);
    }

    public async Task<ClosestErrors> GetClosestError(int x, int y)
    {
        return await regionService.GetClosestError(x, y);
    }

    public TractorLocation GetLocation()
    {
        return location;
    }

    public int GetTweenDelay()
    {
        return tweenDelay;
    }

    public int GetMinimumResolution()
    {
        // Read from the current spray session on every call, so the result follows session
        // changes.
        var currentSession = spraySessionService.GetCurrentSpraySession();
        return currentSession.MinimumResolution;
    }

    public async Task ApplyUpdate(MapCoordinateMessage message)
    {
        var applyWatch = Stopwatch.StartNew();
        location = message.Location ?? location;

        // The current session is fetched inside the task, at the moment the coverage is applied.
        await Task.Run(() =>
        {
            //USE REGION
            regionService.ApplyCoverage(message.Coordinates, spraySessionService.GetCurrentSpraySession());
        });
        applyWatch.Stop();
        // The threshold here is strictly above 10 ms, whereas GetRegionCoverage uses at least 10
        // ms.
        if (applyWatch.ElapsedMilliseconds > 10) // milliseconds
            if(consoleDebug)
            {
                Console.WriteLine($"Apply coverage update: {applyWatch.ElapsedMilliseconds}ms");
            }
    }
}
