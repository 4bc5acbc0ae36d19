/*
 * Serves coverage and error queries for spray sessions. Chunk storage is handed to the field-chunk
 * service, and system errors are read from the event log service. Most methods first fetch the
 * current session from the session service and pass on its chunk size and minimum resolution.
 * Regions are mapped to zone keys, strings of the form "X Y" that the code splits on a space and
 * parses as chunk corners. The class holds no state of its own beyond its injected services.
 */
using Solriren.Data.Database.Repository;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using Solriren.Shared.Models.ShapeFile;
using Solriren.Web.Services;
using Microsoft.Extensions.Options;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Solriren.Domain.Mapping
{
    [UnitTestCoverageExclude("Deferred")]
    public class RegionService : IRegionService
    {
        private readonly IEventLogService eventLogService;
        private readonly IFieldChunkRepository fieldChunkRepository;
        private readonly IFieldChunkService fieldChunkService;
        private readonly ISpraySessionService spraySessionService;


        public RegionService(IFieldChunkRepository fieldChunkRepository, IEventLogService eventLogService, ISpraySessionService spraySessionService, IFieldChunkService fieldChunkService)
        {
            this.fieldChunkRepository = fieldChunkRepository;
            this.eventLogService = eventLogService;
            this.spraySessionService = spraySessionService;
            this.fieldChunkService = fieldChunkService;
        }

        /// <summary>
        /// Always reads the current session's coverage; the caller cannot pick another session.
        /// </summary>
        public async Task<Region> GetRegionCoverage(int minX, int minY, int maxX, int maxY)
        {
            var currentSpraySession = spraySessionService.GetCurrentSpraySession();

            return await fieldChunkService.GetRegionCoverage(minX, minY, maxX, maxY, currentSpraySession);
        }

        /// <summary>
        /// Stitches the stored PNGs of every chunk touching the box into one canvas, then shrinks
        /// it to a single chunk's pixel size and returns raw RGBA bytes.
        /// </summary>
        public async Task<byte[]> GetRegionCoverageBytesForCurrentSpraySession(int minX, int minY, int maxX, int maxY, int resolution)
        {
            var currentSpraySession = spraySessionService.GetCurrentSpraySession();
            var fieldChunkSize = currentSpraySession.FieldChunkSize;

            var fieldChunks = await fieldChunkService.GetFieldChunksForBoundingBox(minX, minY, maxX, maxY, currentSpraySession);

            var minResolution = currentSpraySession.MinimumResolution;
            var xWidth = maxX - minX;
            var yWidth = maxY - minY;

            // One pixel per minimum-resolution step; for example minX 0, maxX 200 and resolution
            // 10 give a canvas 20 pixels wide. Integer division drops any remainder.
            using var combinedImages = new Image<Rgba32>(xWidth / minResolution, yWidth / minResolution);

            var zoneKeys = ZoneKeyCalculator.GetZoneKeysForRegion(fieldChunkSize, minX, minY, maxX, maxY);

            if (fieldChunks.Any())
            {
                // The canvas origin is the smallest zone-key corner, not minX or minY, so chunks
                // line up on chunk boundaries.
                var topLeftX = zoneKeys.Min(f => int.Parse(f.Split(' ')[0]));
                var topLeftY = zoneKeys.Min(f => int.Parse(f.Split(' ')[1]));

                foreach (var chunk in fieldChunks)
                {
                    Image<Rgba32> fcImage;

                    if (chunk.CoveragePNG !=null)
                    {
                        // Stored PNGs are rotated -90 degrees and then flipped vertically to match
                        // the canvas orientation; swapping these two steps gives a different
                        // image.
                        fcImage = Image.Load<Rgba32>(chunk.CoveragePNG);
                        fcImage.Mutate(f => f.Rotate(-90));
                        fcImage.Mutate(f => f.Flip(FlipMode.Vertical));
                    }
                    else
                    {
                        // A chunk with no stored image is drawn as a blank chunk-sized image, so it
                        // adds nothing visible to the canvas.
                        fcImage = new Image<Rgba32>(fieldChunkSize / minResolution, fieldChunkSize / minResolution);
                    }

                    // Offset from the origin in world units, for example topLeftX 0 and OffsetX
                    // 100 with resolution 10 draws the chunk 10 pixels in.
                    var xPoint = Math.Abs(topLeftX - chunk.OffsetX);
                    var yPoint = Math.Abs(topLeftY - chunk.OffsetY);

                    var drawPoint = new SixLabors.ImageSharp.Point(xPoint / minResolution, yPoint / minResolution);

                    // Drawn at full opacity, so later chunks overwrite earlier ones where they
                    // overlap. Each chunk image is disposed right after it is drawn.
                    combinedImages.Mutate(o => o.DrawImage(fcImage, drawPoint, 1f));
                    fcImage.Dispose();
                }

                // The whole canvas is scaled to one chunk's size; with chunk size 100 and
                // resolution 10 it becomes 10 by 10 pixels.
                combinedImages.Mutate(f => f.Resize(fieldChunkSize / minResolution, fieldChunkSize / minResolution));

                // Copies the first pixel memory group as bytes, four per Rgba32 pixel, so a 10 by
                // 10 image yields 400 bytes.
                return MemoryMarshal.AsBytes(combinedImages.GetPixelMemoryGroup().ToArray()[0].Span).ToArray();
            }

            // Null, not an empty array, when the box holds no chunks.
            return null;
        }

        public async Task<Hashtable> GetOverlapperCoverage(string spraySessionId)
        {
            return await fieldChunkService.GetOverlapperCoverage(spraySessionId);
        }

        public async Task<BoundingBox> GetCoverageBoundingBoxForSpraySessionId(string spraySessionId)
        {
            // The session's chunk zone keys come from the repository, but the chunk size below
            // comes from the current session, not from the one named by spraySessionId.
            var fieldChunkIds = await fieldChunkRepository.GetFieldChunkZoneKeysBySpraySessionId(spraySessionId);
            var fieldChunkSize = spraySessionService.GetCurrentSpraySession().FieldChunkSize;

            // Null is returned when the session has no chunks.
            if (fieldChunkIds.Any())
            {
                var parsedZoneKeys = new List<(int, int)>();

                foreach (var zk in fieldChunkIds)
                {
                    var splitKey = zk.Split(' ');
                    parsedZoneKeys.Add((int.Parse(splitKey[0]), int.Parse(splitKey[1])));
                }

                var minX = parsedZoneKeys.Min(x => x.Item1);
                var minY = parsedZoneKeys.Min(x => x.Item2);

                var maxX = parsedZoneKeys.Max(x => x.Item1);
                var maxY = parsedZoneKeys.Max(x => x.Item2);

                // Keys "0 0" and "100 200" with chunk size 100 give a lower-left corner of (0,0)
                // and an upper-right corner of (200,300), because keys mark chunk corners.
                return new BoundingBox
                {
                    LowerLeftCorner = new Position
                    {
                        X = minX,
                        Y = minY
                    },
                    UpperRightCorner = new Position
                    {
                        //If we are going to display the full boundingbox I 
                        //think adding in the size of the field chunk makes sense
                        X = maxX + fieldChunkSize,
                        Y = maxY + fieldChunkSize
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// Finds the nearest spray-nozzle error among coverage coordinates and, separately, the
        /// nearest other error in the event log. Either may be left unset.
        /// </summary>
        public async Task<ClosestErrors> GetClosestError(int x, int y)
        {
            var currentSpraySession = spraySessionService.GetCurrentSpraySession();
            var fieldChunkSize = spraySessionService.GetCurrentSpraySession().FieldChunkSize;

            // Searches one chunk size in each direction; for x 500, y 500 and size 100 the box
            // runs from 400 to 600.
            var fieldChunkSprayErrors = await GetRegionCoverageAndErrors(
                x - fieldChunkSize,
                y - fieldChunkSize,
                x + fieldChunkSize,
                y + fieldChunkSize,
                currentSpraySession);

            // Only points closer than 5000 units can be picked; if none are, SprayNozzleError
            // stays as the new object left it.
            var minDis = 5000d;
            var closestError = new ClosestErrors();

            // Coordinates with error code 15 are skipped. Ties keep the first point found, since
            // the test is strictly less than.
            foreach (var coord in fieldChunkSprayErrors.Coordinates.Where(c => c.Value.ErrorCode != 15))
            {
                var currentDis = Math.Sqrt(Math.Pow(coord.Key.Item1 - x, 2) + Math.Pow(coord.Key.Item2 - y, 2));

                if (currentDis < minDis)
                {
                    minDis = currentDis;
                    closestError.SprayNozzleError = new Solriren.Shared.Models.Error
                    {
                        Position = new Position
                        {
                            X = coord.Key.Item1,
                            Y = coord.Key.Item2
                        },
                        ErrorCode = coord.Value.ErrorCode.ToString(),
                        ErrorType = ErrorType.SprayNozzle
                    };
                }
            }

            // Reset so the second search does not depend on the first one's result.
            minDis = 5000d;

            // Spray-nozzle entries are excluded here because the coordinate search above already
            // covers them.
            foreach (var error in fieldChunkSprayErrors.Errors.Where(e => e.ErrorType != ErrorType.SprayNozzle))
            {
                var currentDis = Math.Sqrt(Math.Pow(error.Position.X - x, 2) + Math.Pow(error.Position.Y - y, 2));

                if (currentDis < minDis)
                {
                    minDis = currentDis;

                    closestError.SystemError = error;
                }
            }

            return closestError;
        }

        /// <summary>
        /// Coordinates go to the given session, not necessarily the current one.
        /// </summary>
        public async Task ApplyCoverage(IEnumerable<SprayCoordinate> coordinates, SpraySession spraySession)
        {
            await fieldChunkService.AddCoordinates(spraySession, coordinates);
        }

        /// <summary>
        /// Merges coverage with the system errors logged for each zone key of the box.
        /// </summary>
        private async Task<Region> GetRegionCoverageAndErrors(int minX, int minY, int maxX, int maxY, SpraySession spraySession)
        {
            var spraySessionId = spraySession.SpraySessionId;
            var fieldChunkSize = spraySession.FieldChunkSize;

            var zoneKeys = ZoneKeyCalculator.GetZoneKeysForRegion(fieldChunkSize, minX, minY, maxX, maxY);

            var region = await fieldChunkService.GetRegionCoverage(minX, minY, maxX, maxY, spraySession);
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            // One event-log request per zone key; Task.WhenAll runs them concurrently and fails if
            // any of them fails.
            var getErrorTasks = zoneKeys.Select(zk => eventLogService.GetFieldChunkSystemErrors(zk, spraySessionId));


            var allResults = await Task.WhenAll(getErrorTasks);
            var errors = allResults.SelectMany(errorList => errorList);
            stopWatch.Stop();
            var cycleTime = stopWatch.ElapsedMilliseconds;
            // Errors from all keys are appended to the coverage region's existing error list in
            // key order.
            region.Errors.AddRange(errors);

            return region;
        }
    }
}
