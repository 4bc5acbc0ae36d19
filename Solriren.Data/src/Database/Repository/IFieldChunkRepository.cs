/*
 * Declares field chunk storage keyed by spray session id: fetching chunks for chosen zone keys,
 * listing zone keys, counting or loading all chunks, and upserting one.
 */
using Solriren.Shared.Models;
using MongoDB.Bson;

namespace Solriren.Data.Database.Repository;

public interface IFieldChunkRepository
{
    Task<ICollection<FieldChunk>> GetFieldChunks(string spraySessionId, params string[] zoneKeys);
    Task<List<string>> GetFieldChunkZoneKeysBySpraySessionId(string spraySessionId);
    Task<long> GetFieldChunkCountForSpraySessionAsync(string spraySessionId);
    Task<List<FieldChunk>> GetAllFieldChunksSpraySessionAsync(string spraySessionId);
    Task<FieldChunk> UpsertFieldChunk(FieldChunk fieldChunk);
}
