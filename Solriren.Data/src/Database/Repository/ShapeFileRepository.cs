/*
 * Keeps shape files in the "ShapeFiles" collection and treats Path as the key: lookups and upserts
 * both match on it.
 */
using System.Threading.Tasks;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models.ShapeFile;
using MongoDB.Driver;

namespace Solriren.Data.Database.Repository;

[UnitTestCoverageExclude("Deferred")]
public class ShapeFileRepository : IShapeFileRepository
{
    private readonly IMongoDatabase database;
    private IMongoCollection<ShapeFile> collection;

    public ShapeFileRepository(IMongoDbContext context)
    {
        database = context.GetDatabase();
        collection = database.GetCollection<ShapeFile>("ShapeFiles");
    }

    public async Task<ShapeFile> RetrieveShapeFileByPath(string path)
    {
        var filter = Builders<ShapeFile>.Filter.Eq(sf => sf.Path, path);
        // Returns null when no file has the path, and throws if more than one does.
        return await collection.Find(filter).SingleOrDefaultAsync();
    }

    public async Task UpsertShapeFile(ShapeFile shapeFile)
    {
        var filter = Builders<ShapeFile>.Filter.Eq(sf => sf.Path, shapeFile.Path);
        // A file with the same Path is replaced, otherwise the file is inserted. The returned
        // document is discarded, so callers only learn whether the write completed.
        await collection.FindOneAndReplaceAsync(filter, shapeFile,
            new FindOneAndReplaceOptions<ShapeFile, ShapeFile> { IsUpsert = true, ReturnDocument = ReturnDocument.After });
    }
}
