/*
 * Caches field chunks in memory, keyed by spray session id and zone key, in front of the
 * field-chunk repository. New coordinates are grouped per chunk and held on the cached chunk until
 * a read or a flush merges them into its coverage PNG through ImageConvert.MergeCoordinates. Reads
 * look in the cache first, ask the repository only for missing zone keys and cache what comes
 * back. FlushFieldChunk writes a cached chunk to the repository and marks it as flushed.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solriren.Data.Database.Repository;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using Microsoft.Extensions.Options;

namespace Solriren.Domain.Mapping
{
    [UnitTestCoverageExclude("Deferred")]
    public class SprayCoordinateBuffer : IFieldChunkService
    {
        /// <summary>
        /// Shared between all callers of this instance; a chunk found here is the same object
        /// callers go on to change.
        /// </summary>
        public ConcurrentDictionary<(string spraySessionId, string zoneKey), FieldChunk> FieldChunkDictionary { get; } = new ConcurrentDictionary<(string spraySessionId, string zoneKey), FieldChunk>();
        private readonly IFieldChunkRepository fieldChunkRepository;
        private readonly ISpraySessionService spraySessionService;

        public SprayCoordinateBuffer(IFieldChunkRepository fieldChunkRepository, ISpraySessionService spraySessionService)
        {
            this.fieldChunkRepository = fieldChunkRepository;
            this.spraySessionService = spraySessionService;
        }

        public async Task<Region> GetRegionCoverage(int minX, int minY, int maxX, int maxY, SpraySession spraySession)
        {
            var fieldChunkSize = spraySession.FieldChunkSize;
            var resolution = spraySession.MinimumResolution;

            var zoneKeys = ZoneKeyCalculator.GetZoneKeysForRegion(fieldChunkSize, minX, minY, maxX, maxY);
            var region = new Region(minX, minY, maxX, maxY);

            var fieldChunksToQuery = new List<string>();

            foreach (var zoneKey in zoneKeys)
            {
                if (FieldChunkDictionary.TryGetValue((spraySession.SpraySessionId, zoneKey), out var fc))
                {
                    // Pending coordinates are merged into the PNG before decoding, so the region
                    // includes points not yet flushed.
                    fc.CoveragePNG = ImageConvert.MergeCoordinates(fc.CoveragePNG, fc.ClearCoordinates(), resolution, fieldChunkSize, fieldChunkSize, fc.OffsetX, fc.OffsetY);
                    region.AddWithinBoundingBox(fc.CoveragePNG.ToSprayCoordinates(resolution, fieldChunkSize, fieldChunkSize, fc.OffsetX, fc.OffsetY));
                    continue;
                }

                fieldChunksToQuery.Add(zoneKey);
            }

            // One repository call covers all zone keys missing from the cache.
            var fieldChunks = await fieldChunkRepository.GetFieldChunks(spraySession.SpraySessionId, fieldChunksToQuery.ToArray());

            foreach (var fc in fieldChunks)
            {
                // An already cached chunk is kept, but the repository copy is still added to the
                // region.
                if (!FieldChunkDictionary.ContainsKey((spraySession.SpraySessionId, fc.ZoneKey)))
                {
                    FieldChunkDictionary.TryAdd((spraySession.SpraySessionId, fc.ZoneKey), fc);
                }
                region.AddWithinBoundingBox(fc.CoveragePNG.ToSprayCoordinates(resolution, fieldChunkSize, fieldChunkSize, fc.OffsetX, fc.OffsetY));
            }

            return region;
        }

        /// <summary>
        /// Returns the chunks touching the box, merging any pending coordinates into cached ones
        /// first.
        /// </summary>
        public async Task<List<FieldChunk>> GetFieldChunksForBoundingBox(int minX, int minY, int maxX, int maxY, SpraySession spraySession)
        {
            var fieldChunkSize = spraySession.FieldChunkSize;

            var zoneKeys = ZoneKeyCalculator.GetZoneKeysForRegion(fieldChunkSize, minX, minY, maxX, maxY);
            var fieldChunksToQuery = new List<string>();
            var fieldChunksWithinBoundingBox = new List<FieldChunk>();

            foreach (var zoneKey in zoneKeys)
            {
                if (FieldChunkDictionary.TryGetValue((spraySession.SpraySessionId, zoneKey), out var fc))
                {
                    // A cached chunk whose stored session id differs is neither returned nor
                    // reloaded, because the loop continues either way.
                    if (fc.SpraySessionId.Equals(spraySession.SpraySessionId))
                    {
                        fc.CoveragePNG = ImageConvert.MergeCoordinates(fc.CoveragePNG, fc.ClearCoordinates(), spraySession.MinimumResolution, fieldChunkSize, fieldChunkSize, fc.OffsetX, fc.OffsetY);
                        fieldChunksWithinBoundingBox.Add(fc);
                    }
                    continue;
                }

                fieldChunksToQuery.Add(zoneKey);
            }

            var fieldChunks = await fieldChunkRepository.GetFieldChunks(spraySession.SpraySessionId, fieldChunksToQuery.ToArray());

            foreach (var fc in fieldChunks)
            {
                fieldChunksWithinBoundingBox.Add(fc);
                // TryAdd keeps any chunk cached meanwhile; the returned list still holds the
                // repository copy.
                FieldChunkDictionary.TryAdd((spraySession.SpraySessionId, fc.ZoneKey), fc);
            }

            return fieldChunksWithinBoundingBox;
        }

        /// <summary>
        /// Reads every chunk of the session from the repository, skipping the cache, and decodes
        /// each with the current session's resolution and chunk size.
        /// </summary>
        public async Task<Hashtable> GetOverlapperCoverage(string spraySessionId)
        {
            var result = new Hashtable();

            var fieldChunks = await fieldChunkRepository.GetAllFieldChunksSpraySessionAsync(spraySessionId);
            var currentSpraySession = spraySessionService.GetCurrentSpraySession();

            foreach(var fc in fieldChunks)
            {
                var points = fc.CoveragePNG.ToCoverageHashSet(currentSpraySession.MinimumResolution, currentSpraySession.FieldChunkSize, currentSpraySession.FieldChunkSize, fc.OffsetX, fc.OffsetY);

                foreach (DictionaryEntry point in points)
                {
                    // Hashtable.Add throws if two chunks yield the same key.
                    result.Add(point.Key, point.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Groups coordinates by chunk, makes sure each chunk is cached, then appends each group to
        /// its chunk.
        /// </summary>
        public async Task AddCoordinates(SpraySession spraySession, IEnumerable<SprayCoordinate> coordinates)
        {
            var zoneKeyLookup = coordinates.ToLookup(ks => (spraySession.SpraySessionId, ZoneKeyCalculator.GetZoneKey(spraySession.FieldChunkSize, ks.X, ks.Y)));
            // Lazy query: each key's cache check runs as the loop below reaches it.
            var fcKeysToLoad = zoneKeyLookup.Select(p => p.Key).Where(p => !FieldChunkDictionary.ContainsKey(p));

            foreach (var fcKey in fcKeysToLoad)
            {

                // SingleOrDefault throws if the repository returns more than one chunk for one
                // key; with none, a bare chunk holding only session id and zone key is made.
                var fc = (await fieldChunkRepository.GetFieldChunks(fcKey.Item1, new[] { fcKey.Item2 })).SingleOrDefault() ?? new FieldChunk
                {
                    SpraySessionId = fcKey.Item1,
                    ZoneKey = fcKey.Item2
                };

                fc.LastUpdated = System.DateTime.UtcNow;

                // A call that loaded the same chunk meanwhile keeps its copy and its coordinates.
                FieldChunkDictionary.TryAdd(fcKey, fc);
            }

            foreach (var group in zoneKeyLookup)
            {
                // A chunk built below is marked NeedsFlush; chunks loaded or made in the loop
                // above are not marked here.
                if (FieldChunkDictionary.ContainsKey(group.Key))
                {
                    FieldChunkDictionary[group.Key].AddCoordinates(group);
                    continue;
                }

                var newFc = new FieldChunk
                {
                    SpraySessionId = group.Key.Item1,
                    ZoneKey = group.Key.Item2,
                    LastUpdated = System.DateTime.UtcNow,
                    NeedsFlush = true
                };

                newFc.AddCoordinates(group);

                FieldChunkDictionary.TryAdd(group.Key, newFc);
            }
        }

        /// <summary>
        /// Merges pending coordinates into the chunk's PNG, upserts it, and only after a successful
        /// write records the flush time and clears NeedsFlush.
        /// </summary>
        public async Task FlushFieldChunk((string spraySessionId, string zoneKey) fcKey, int width, int height, int resolution)
        {
            if (FieldChunkDictionary.TryGetValue(fcKey, out var fieldChunk))
            {
                fieldChunk.CoveragePNG = ImageConvert.MergeCoordinates(fieldChunk.CoveragePNG, fieldChunk.ClearCoordinates(), resolution, width, height, fieldChunk.OffsetX, fieldChunk.OffsetY);
                await fieldChunkRepository.UpsertFieldChunk(fieldChunk);
                fieldChunk.LastFlushed = System.DateTime.UtcNow;
                fieldChunk.NeedsFlush = false;
            }
            else
            {
                // Thrown when the key is not cached; nothing is written.
                throw new System.Exception("FieldChunk is null");
            }
        }
    }
}
