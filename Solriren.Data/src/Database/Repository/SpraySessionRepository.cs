/*
 * Persists spray sessions in "SpraySessions" and boundary groups in "BoundaryGroups", both from
 * the database the context supplies. Whole sessions are upserted by SpraySessionId. The boundary
 * map paths and prescription map path are set in place by the document Id, leaving the session's
 * other fields as stored. Boundary groups are upserted and read by their own Id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping;
using Solriren.Shared.Models.Mapping.Boundaries;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Solriren.Data.Database.Repository;

[UnitTestCoverageExclude("Deferred for expediency")]
public class SpraySessionRepository : ISpraySessionRepository
{
    private readonly IMongoDatabase database;
    private IMongoCollection<SpraySession> sessionCollection;
    private IMongoCollection<BoundaryGroup> boundaryGroupCollection;

    public SpraySessionRepository(IMongoDbContext context)
    {
        database = context.GetDatabase();
        sessionCollection = database.GetCollection<SpraySession>("SpraySessions");
        boundaryGroupCollection = database.GetCollection<BoundaryGroup>("BoundaryGroups");
    }

    public async Task<SpraySession> FindAndReplaceSpraySessionAsync(SpraySession session)
    {
        var filter = Builders<SpraySession>.Filter.Eq(s => s.SpraySessionId, session.SpraySessionId);
        // Returns the session as stored after the write, so a newly inserted session comes back as
        // well.
        return await sessionCollection.FindOneAndReplaceAsync(filter, session,
            new FindOneAndReplaceOptions<SpraySession, SpraySession> { IsUpsert = true, ReturnDocument = ReturnDocument.After });
    }

    public Task<List<SpraySession>> RetrieveSpraySessions()
    {
        return sessionCollection.Find(_ => true).ToListAsync();
    }

    public async Task<List<SpraySession>> RetrieveSpraySessions(string[] spraySessionIds)
    {
        // An empty id array matches no sessions.
        var filter = Builders<SpraySession>.Filter.In(s => s.SpraySessionId, spraySessionIds);
        return await sessionCollection.Find(filter).ToListAsync();
    }

    public async Task<UpdateResult> UpdateSpraySessionBoundaryMaps(ObjectId id, ISet<string> paths)
    {
        var filter = Builders<SpraySession>.Filter.Eq(s => s.Id, id);
        // Set replaces the whole stored path set rather than adding to it. There is no upsert, so
        // the UpdateResult shows whether any session had the Id.
        var update = Builders<SpraySession>.Update.Set(s => s.BoundaryMapPaths, paths);
        return await sessionCollection.UpdateOneAsync(filter, update);
    }

    public async Task<UpdateResult> UpdateSpraySessionPrescriptionMap(ObjectId id, string path)
    {
        var filter = Builders<SpraySession>.Filter.Eq(s => s.Id, id);
        var update = Builders<SpraySession>.Update.Set(s => s.PrescriptionMapPath, path);
        return await sessionCollection.UpdateOneAsync(filter, update);
    }

    public async Task<ReplaceOneResult> UpsertBoundaryGroup(BoundaryGroup boundaryGroup)
    {
        var filter = Builders<BoundaryGroup>.Filter.Eq(b => b.Id, boundaryGroup.Id);
        // IsUpsert inserts the group when no stored group has its Id.
        return await boundaryGroupCollection.ReplaceOneAsync(filter, boundaryGroup, new UpdateOptions { IsUpsert = true });
    }

    public async Task<BoundaryGroup> RetrieveBoundaryGroup(string id)
    {
        var filter = Builders<BoundaryGroup>.Filter.Eq(b => b.Id, id);
        // Returns null when no group has the id; more than one match throws.
        return await boundaryGroupCollection.Find(filter).SingleOrDefaultAsync();
    }

    public async Task<IEnumerable<BoundaryGroup>> GetBoundaryGroups()
    {
        return await boundaryGroupCollection.Find(_ => true).ToListAsync();
    }
}
