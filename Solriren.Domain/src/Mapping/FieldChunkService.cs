/*
 * Builds spray coverage for a rectangular area from stored field chunks. GetRegionCoverage asks
 * ZoneKeyCalculator for the zone keys that cover the box and loads those chunks for the session.
 * For each chunk it folds the pending coordinates into the coverage image, decodes the image back
 * to coordinates, and keeps the ones inside the box in a Region. GetFieldChunksForBoundingBox does
 * the same lookup but returns the chunks themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solriren.Data.Database.Repository;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;

namespace Solriren.Domain.Mapping;

[UnitTestCoverageExclude("Deferred")]
public class FieldChunkService
{
    private readonly IFieldChunkRepository fieldChunkRepository;
    private readonly ISpraySessionService spraySessionService;
    /// <summary>
    /// Pixel size in map units. Each GetRegionCoverage call overwrites it from the session's
    /// MinimumResolution, so the instance keeps the value from the last session it served.
    /// </summary>
    private int resolution = 500;

    public FieldChunkService(IFieldChunkRepository fieldChunkRepository, ISpraySessionService spraySessionService)
    {
        this.fieldChunkRepository = fieldChunkRepository;
        this.spraySessionService = spraySessionService;
    }

    public async Task<Region> GetRegionCoverage(int minX, int minY, int maxX, int maxY, SpraySession spraySession)
    {
        int fieldChunkSize = spraySession.FieldChunkSize;
        string spraySessionId = spraySession.SpraySessionId;
        resolution = spraySession.MinimumResolution;
        var zoneKeys = ZoneKeyCalculator.GetZoneKeysForRegion(fieldChunkSize, minX, minY, maxX, maxY);
        var region = new Region(minX, minY, maxX, maxY);
        var fieldChunks = await fieldChunkRepository.GetFieldChunks(spraySessionId, zoneKeys.ToArray());
        foreach (var fc in fieldChunks)
        {
            // Need to merge the outstanding coordinates into the CoveragePNG image
            fc.CoveragePNG = ImageConvert.MergeCoordinates(fc.CoveragePNG, fc.ClearCoordinates(), resolution, fieldChunkSize, fieldChunkSize, fc.OffsetX, fc.OffsetY);
            // Decoding reads state from alpha and value from blue, which is the layout
            // MergeCoordinates has just written. The Region then drops points outside its
            // half-open box.
            region.AddWithinBoundingBox(ImageConvert.ToSprayCoordinates(fc.CoveragePNG, resolution, fieldChunkSize, fieldChunkSize, fc.OffsetX, fc.OffsetY));
        }

        return region;
    }

    /// <summary>
    /// Returns every chunk the repository gives for the zone keys, copied into a new list.
    /// </summary>
    public async Task<List<FieldChunk>> GetFieldChunksForBoundingBox(int minX, int minY, int maxX, int maxY, SpraySession spraySession)
    {
        var zoneKeys = ZoneKeyCalculator.GetZoneKeysForRegion(spraySession.FieldChunkSize, minX, minY, maxX, maxY);
        var fieldChunksWithinBoundingBox = new List<FieldChunk>();
        var fieldChunks = await fieldChunkRepository.GetFieldChunks(spraySession.SpraySessionId, zoneKeys.ToArray());
        foreach (var fc in fieldChunks)
        {
            fieldChunksWithinBoundingBox.Add(fc);
        }
        return fieldChunksWithinBoundingBox;
    }
}
