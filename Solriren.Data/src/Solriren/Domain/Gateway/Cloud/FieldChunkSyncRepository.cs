/*
 * Tracks field chunks awaiting sync as FieldChunkKey documents in the FieldChunksToSync
 * collection. Keys are inserted in bulk, read back all at once, and removed per FieldChunk by
 * matching both SpraySessionId and ZoneKey.
 */
using System.Threading.Tasks;
using Solriren.Shared.Models;
using MongoDB.Driver;
using Solriren.Data.Database;

namespace Solriren.Domain.Gateway.Cloud
{
    public class FieldChunkSyncRepository : IFieldChunkSyncRepository
    {
        private readonly IMongoDatabase database;
        private readonly IMongoCollection<FieldChunkKey> fieldChunkKeyCollection;

        public FieldChunkSyncRepository(IMongoDbContext context)
        {
            database = context.GetDatabase();
            fieldChunkKeyCollection = database.GetCollection<FieldChunkKey>("FieldChunksToSync");
        }

        public async Task<IEnumerable<FieldChunkKey>> GetFieldChunkKeysToSync()
        {
            return await fieldChunkKeyCollection.Find(_ => true).ToListAsync();
        }

        public async Task InsertFieldChunkKeys(ICollection<FieldChunkKey> chunkKeys)
        {
            // The MongoDB driver rejects an empty batch, so passing an empty chunkKeys throws.
            await fieldChunkKeyCollection.InsertManyAsync(chunkKeys);
        }

        public async Task RemoveFieldChunks(ICollection<FieldChunk> fieldChunks)
        {
            foreach(var chunk in fieldChunks)
            {
                // Makes one round trip per chunk. DeleteOne removes at most one matching key, so
                // duplicate keys for the same pair remain.
                await fieldChunkKeyCollection.DeleteOneAsync(FilterBySpraySessionIdAndZoneKey(chunk.SpraySessionId, chunk.ZoneKey));
            }
        }

        static FilterDefinition<FieldChunkKey> FilterBySpraySessionIdAndZoneKey(string spraySessionId, string zoneKey)
        {
            var builder = Builders<FieldChunkKey>.Filter;
            // Field names are given as strings and must match the stored element names.
            return builder.And(builder.Eq("SpraySessionId", spraySessionId), builder.Eq("ZoneKey", zoneKey));
        }
    }
}
