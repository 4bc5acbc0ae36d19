/*
 * Stores field chunks in the "FieldChunks" collection, keyed by a spray session id and a zone key.
 * Private filter builders supply three conditions: session only, session plus one zone, and
 * session plus several zones. The public reads, counts and upsert share these builders. The
 * constructor requests a compound index on the same two fields that these filters use.
 */
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solriren.Data.Database.Repository
{
    [UnitTestCoverageExclude("Deferred")]
    public class FieldChunkRepository : IFieldChunkRepository
    {
        private readonly IMongoDatabase database;
        private readonly IMongoCollection<FieldChunk> fieldChunkCollection;

        public FieldChunkRepository(IMongoDbContext context)
        {
            database = context.GetDatabase();
            fieldChunkCollection = database.GetCollection<FieldChunk>("FieldChunks");
            var indexBuilder = Builders<FieldChunk>.IndexKeys;
            var index = indexBuilder.Combine(new IndexKeysDefinition<FieldChunk>[] {
                indexBuilder.Ascending("SpraySessionId"),
                indexBuilder.Ascending("ZoneKey") });
            fieldChunkCollection.Indexes.CreateOneAsync(index);
        }

        /// <summary>
        /// When no zone keys are passed, the In filter gets an empty array and matches no chunks.
        /// </summary>
        public async Task<ICollection<FieldChunk>> GetFieldChunks(string spraySessionId, params string[] zoneKeys)
        {
            return await fieldChunkCollection.Find(FilterBySpraySessionIdAndZoneKeys(spraySessionId, zoneKeys)).ToListAsync();
        }

        public async Task<long> GetFieldChunkCountForSpraySessionAsync(string spraySessionId)
        {
            return await fieldChunkCollection.CountAsync(FilterBySpraySessionId(spraySessionId));
        }

        public Task<List<string>> GetFieldChunkZoneKeysBySpraySessionId(string spraySessionId)
        {
            // Only the ZoneKey of each matching chunk is projected. The list holds one entry per
            // chunk, not a distinct set of keys.
            return fieldChunkCollection.Find(FilterBySpraySessionId(spraySessionId)).Project(fc => fc.ZoneKey).ToListAsync();
        }

        public Task<List<FieldChunk>> GetAllFieldChunksSpraySessionAsync(string spraySessionId)
        {
            return fieldChunkCollection.Find(FilterBySpraySessionId(spraySessionId)).ToListAsync();
        }

        public async Task<FieldChunk> UpsertFieldChunk(FieldChunk fieldChunk)
        {
            // The chunk with the same session and zone key is replaced, or inserted when none
            // exists. ReturnDocument.After makes the call return the stored document, including a
            // newly inserted one.
            return await fieldChunkCollection.FindOneAndReplaceAsync(
                FilterBySpraySessionIdAndZoneKey(fieldChunk.SpraySessionId, fieldChunk.ZoneKey),
                fieldChunk,
                new FindOneAndReplaceOptions<FieldChunk>
                {
                    IsUpsert = true,
                    ReturnDocument = ReturnDocument.After
                });
        }

        public async Task<FieldChunk> GetFieldChunk(ObjectId id)
        {
            // SingleAsync throws when no chunk has the id, or when more than one does.
            return await fieldChunkCollection.Find(Builders<FieldChunk>.Filter.Eq(fc => fc.Id, id)).SingleAsync();
        }

        private static FilterDefinition<FieldChunk> FilterBySpraySessionIdAndZoneKey(string spraySessionId, string zoneKey)
        {
            var filter = Builders<FieldChunk>.Filter;
            return filter.And(
                filter.Eq("SpraySessionId", spraySessionId),
                filter.Eq("ZoneKey", zoneKey)
            );
        }

        private static FilterDefinition<FieldChunk> FilterBySpraySessionIdAndZoneKeys(string spraySessionId, string[] zoneKey)
        {
            var filter = Builders<FieldChunk>.Filter;
            return filter.And(
                filter.Eq("SpraySessionId", spraySessionId),
                filter.In("ZoneKey", zoneKey)
            );
        }

        private static FilterDefinition<FieldChunk> FilterBySpraySessionId(string spraySessionId)
        {
            var filter = Builders<FieldChunk>.Filter;
            return filter.Eq("SpraySessionId", spraySessionId);
        }
    }
}
