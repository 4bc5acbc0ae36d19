/*
 * Contract for field chunk storage per spray session: adding spray coordinates, reading
 * bounding-box coverage as a Region or as chunks, and getting overlapper coverage by session id.
 */
using Solriren.Shared.Models;
using System.Collections;

namespace Solriren.Domain.Mapping
{
    public interface IFieldChunkService
    {
        public Task AddCoordinates(SpraySession spraySession, IEnumerable<SprayCoordinate> coordinates);

        public Task<Region> GetRegionCoverage(int minX, int minY, int maxX, int maxY, SpraySession spraySession);
        public Task<Hashtable> GetOverlapperCoverage(string spraySessionId);
        public Task<List<FieldChunk>> GetFieldChunksForBoundingBox(int minX, int minY, int maxX, int maxY, SpraySession spraySession);
    }
}
