/*
 * Stores BoundaryMap documents in the BoundaryMaps collection and uses Path as the lookup key. The
 * upsert replaces the document whose Path matches or inserts a new one, retrieval finds a document
 * by Path, and the names list returns every stored Path.
 */
using Solriren.Shared.Attributes;
using Solriren.Shared.Models.Mapping.Boundaries;
using MongoDB.Driver;

namespace Solriren.Data.Database.Repository
{
    [UnitTestCoverageExclude("Deferred")]
    public class BoundaryMapRepository : IBoundaryMapRepository
    {
        readonly IMongoDatabase database = null;
        readonly IMongoCollection<BoundaryMap> boundaryMapCollection = null;

        public BoundaryMapRepository(IMongoDbContext context)
        {
            database = context.GetDatabase();
            boundaryMapCollection = database.GetCollection<BoundaryMap>("BoundaryMaps");
        }

        public async Task<ReplaceOneResult> UpsertBoundaryMap(BoundaryMap boundaryMap)
        {
            var filter = Builders<BoundaryMap>.Filter.Eq(b => b.Path, boundaryMap.Path);
            return await boundaryMapCollection.ReplaceOneAsync(filter, boundaryMap, new ReplaceOptions() { IsUpsert = true });
        }

        public async Task<BoundaryMap> RetrieveBoundaryMap(string path)
        {
            var filter = Builders<BoundaryMap>.Filter.Eq(b => b.Path, path);
            // Returns null when no document matches and throws if more than one document shares
            // the Path.
            return await boundaryMapCollection.Find(filter).SingleOrDefaultAsync();
        }

        public async Task<IEnumerable<string>> GetBoundaryMapNames()
        {
            // Loads every full document and then projects Path in memory.
            var boundaryMaps = await boundaryMapCollection.Find(_ => true).ToListAsync();
            return boundaryMaps.Select(b => b.Path);
        }
    }
}
