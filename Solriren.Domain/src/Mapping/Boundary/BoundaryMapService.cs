/*
 * Loads boundary maps and keeps one ComposableBoundaryMap that reflects the current spray
 * session's boundary group. The constructor subscribes to spray-session events, and both handlers
 * rebuild that map through UpdateBoundaryMaps. Each rebuild reloads every path's regions from the
 * boundary repository, sends the bounded and sprayable areas to the gateway, then raises
 * BoundaryMapsChanged. UpdateBoundary changes a group's membership or a map's spray type before
 * rebuilding and writing the paths back to the session.
 */
using Solriren.Data.Database.Repository;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.State;
using Solriren.Shared.Attributes;
using Solriren.Shared.Extensions;
using Solriren.Shared.Helpers;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;
using Solriren.Shared.Models.ShapeFile;

namespace Solriren.Domain.Mapping.Boundary;
[UnitTestCoverageExcludeAttribute("Deferred for expediency")]
public class BoundaryMapService : IBoundaryMapService
{
    private readonly ISpraySessionService spraySessionService;
    private readonly IShapeFileRepository repository;
    private readonly IGatewayService gatewayService;
    private readonly IBoundaryMapRepository boundaryRepository;
    /// <summary>
    /// Callers receive this same instance, which every rebuild changes in place.
    /// </summary>
    private readonly ComposableBoundaryMap currentBoundaryMap = new ComposableBoundaryMap();

    public BoundaryMapService(
        ISpraySessionService spraySessionService,
        IShapeFileRepository repository,
        IBoundaryMapRepository boundaryRepository,
        IGatewayService gatewayService)
    {
        this.spraySessionService = spraySessionService;
        this.repository = repository;
        this.boundaryRepository = boundaryRepository;
        this.gatewayService = gatewayService;

        this.spraySessionService.SpraySessionChanged += SpraySessionServiceOnSpraySessionChanged;
        this.spraySessionService.SpraySessionBoundaryMapChanged += SpraySessionBoundaryMapChanged;
    }

    public event BoundaryMapEventHandlers.BoundaryMapsChangedHandler BoundaryMapsChanged;

    /// <summary>
    /// Uses the shapefile repository first and falls back to reading the file from disk; any
    /// failure to read or parse returns null. A file parsed from disk is stored only after its
    /// conversion to a boundary map succeeds.
    /// </summary>
    public async Task<BoundaryMap> GetBoundaryMapAsync(string path)
    {
        ShapeFile shapeFile = await repository.RetrieveShapeFileByPath(path);

        bool upsert = false;
        if (shapeFile == null)
        {
            try
            {
                var bytes = File.ReadAllBytes(path);
                shapeFile = bytes.ToShapeFile();
                shapeFile.Path = path;
                upsert = true;
            }
            catch (Exception)
            {
                return null;
            }
        }
        SpraySession spraySession = spraySessionService.GetCurrentSpraySession();

        int lat = spraySession.GpsLatOrigin;
        int lon = spraySession.GpsLongOrigin;
        // Longitude is passed before latitude, each scaled from the session origin.
        BoundaryMap bmap = shapeFile.ToBoundaryMap(path, LatLongHelper.ScaleOriginLatLong(lon), LatLongHelper.ScaleOriginLatLong(lat));
        if (upsert)
        {
            await repository.UpsertShapeFile(shapeFile);
        }

        return bmap;
    }

    public ComposableBoundaryMap GetCurrentBoundaryMapRegions()
    {
        return currentBoundaryMap;
    }

    private async Task SpraySessionServiceOnSpraySessionChanged(object sender, SpraySessionChangedArgs args)
    {
        await UpdateBoundaryMaps(args.SpraySession.BoundaryMapPaths, args.SpraySession.BoundaryGroup);
    }
    public async Task SpraySessionBoundaryMapChanged(object sender, SpraySessionChangedArgs args)
    {
        await UpdateBoundaryMaps(args.SpraySession.BoundaryMapPaths, args.SpraySession.BoundaryGroup);
    }
    public async Task UpdateBoundary(string path, int sprayType, bool remove, BoundaryGroup group)
    {
        // Removal only drops the path from the group; the stored map is left unchanged.
        if (remove)
        {
            group.Paths.Remove(path);
        }
        else
        {
            BoundaryMap boundary = await boundaryRepository.RetrieveBoundaryMap(path);
            // Only the first region's spray type is changed.
            boundary.Regions[0].SprayType = sprayType;
            await boundaryRepository.UpsertBoundaryMap(boundary);
            if (!group.Paths.Contains(path))
            {
                group.Paths.Add(path);
            }
        }
        // Rebuilds from a copy of the paths, then sends the same paths to the session.
        await UpdateBoundaryMaps(new HashSet<string>(group.Paths), group);
        await spraySessionService.UpdateBoundaries(group.Paths.ToArray());
    }

    private async Task UpdateBoundaryMaps(ISet<string> boundaryMapPaths, BoundaryGroup group)
    {
        // Every entry is cleared and reloaded, so the dictionary holds exactly the paths passed
        // in; the paths come from a set, so each key is added once.
        currentBoundaryMap.BoundaryGroup = group;
        SpraySession session = spraySessionService.GetCurrentSpraySession();

        int sessionOriginLat = session.GpsLatOrigin;
        int sessionOriginLon = session.GpsLongOrigin;
        currentBoundaryMap.PathRegionDictionary.Clear();
        foreach (string boundaryMapPath in boundaryMapPaths)
        {
            BoundaryMap boundaryMap = await boundaryRepository.RetrieveBoundaryMap(boundaryMapPath);
            currentBoundaryMap.PathRegionDictionary.Add(boundaryMapPath, boundaryMap.Regions);
        }
                
        List<string> removeList = currentBoundaryMap.PathRegionDictionary.Keys
            .Except(boundaryMapPaths).ToList();

        foreach (string pathToRemove in removeList)
        {
            currentBoundaryMap.PathRegionDictionary.Remove(pathToRemove);
        }

        // Areas are computed after the reload, so they cover only the current paths.
        GatewayStateDelta delta = new GatewayStateDelta(new Dictionary<string, object>
        {
            { "Area1Bounded", currentBoundaryMap.Area() }, 
            { "Area1Sprayable", currentBoundaryMap.Sprayable() }
        });

        await gatewayService.SendAsync(delta);

        if (BoundaryMapsChanged != null)
        {
            // Awaited, so this method does not complete until the handlers have finished.
            await BoundaryMapsChanged?.Invoke(this, new BoundaryMapsChangedArgs(currentBoundaryMap));
        }
    }
}
