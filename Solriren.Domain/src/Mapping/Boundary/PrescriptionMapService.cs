/*
 * Keeps the prescription map for the current spray session, reloading it when the session or its
 * prescription path changes and raising CurrentPrescriptionMapChanged with the result. Loading
 * uses the shapefile repository first; otherwise it reads the file from disk on the thread pool
 * and stores it. Each map is converted using the session's GPS origin.
 */
using Solriren.Data.Database.Repository;
using Solriren.Domain.Mapping.Prescription;
using Solriren.Shared.Attributes;
using Solriren.Shared.Extensions;
using Solriren.Shared.Helpers;
using Solriren.Shared.Models.Mapping.Boundaries;

namespace Solriren.Domain.Mapping.Boundary;

[UnitTestCoverageExcludeAttribute("Deferred")]
public class PrescriptionMapService : IPrescriptionMapService
{
    private readonly IShapeFileRepository repository;
    private readonly ISpraySessionService spraySessionService;
    private PrescriptionMap currentPrescriptionMap;

    public PrescriptionMapService(
        IShapeFileRepository repository,
        ISpraySessionService spraySessionService)
    {
        this.repository = repository;
        this.spraySessionService = spraySessionService;

        this.spraySessionService.SpraySessionChanged += SpraySessionServiceOnSpraySessionChanged;
        this.spraySessionService.SpraySessionPrescriptionMapChanged += SpraySessionServiceOnSpraySessionPrescriptionMapChanged;
    }

    public event PrescriptionMapEventHandler.PrescriptionMapChangeHandler CurrentPrescriptionMapChanged;
    public async Task<PrescriptionMap> GetPrescriptionMapAsync(string path)
    {
        // The session is read before any await, so the origin comes from the session as it was
        // when the call began.
        Shared.Models.SpraySession currentSpraySession = spraySessionService.GetCurrentSpraySession();
        Shared.Models.ShapeFile.ShapeFile shapeFile = await repository.RetrieveShapeFileByPath(path);
        if (shapeFile == null)
        {
            await Task.Run(() =>
            {
                // Reading the file happens on the thread pool, off the caller's context.
                shapeFile = ShapeFileProvider.LoadShapeFile(path);
            });
            await repository.UpsertShapeFile(shapeFile);
        }

        return shapeFile.ToPrescriptionMap(path,
            LatLongHelper.ScaleOriginLatLong(currentSpraySession.GpsLongOrigin),
            LatLongHelper.ScaleOriginLatLong(currentSpraySession.GpsLatOrigin));
    }

    public PrescriptionMap GetCurrentPrescriptionMap()
    {
        return currentPrescriptionMap;
    }

    private async Task SpraySessionServiceOnSpraySessionChanged(object sender, SpraySessionChangedArgs args)
    {
        await UpdatePrescriptionMap(args.SpraySession.PrescriptionMapPath);
    }

    private async Task SpraySessionServiceOnSpraySessionPrescriptionMapChanged(object sender, SpraySessionChangedArgs args)
    {
        await UpdatePrescriptionMap(args.SpraySession.PrescriptionMapPath);
    }

    private async Task UpdatePrescriptionMap(string path)
    {
        // Reset first, so a null path leaves no current map and listeners receive null.
        currentPrescriptionMap = null;
        if (path != null)
        {
            currentPrescriptionMap = await this.GetPrescriptionMapAsync(path);
            currentPrescriptionMap.Path = path;
        }
            
        // Falls back to a completed task when no handler is attached, so the await still works.
        await (CurrentPrescriptionMapChanged?.Invoke(this, new PrescriptionMapChangedArgs(currentPrescriptionMap)) ?? Task.CompletedTask);
    }
}
