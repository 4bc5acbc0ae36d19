/*
 * Declares sync tracking for field chunks: listing and inserting chunk keys to sync, and removing
 * given field chunks.
 */
using Solriren.Shared.Models;

namespace Solriren.Domain.Gateway.Cloud;

public interface IFieldChunkSyncRepository
{
    Task<IEnumerable<FieldChunkKey>> GetFieldChunkKeysToSync();
    Task InsertFieldChunkKeys(ICollection<FieldChunkKey> chunkKeys);
    Task RemoveFieldChunks(ICollection<FieldChunk> fieldChunks);
}
