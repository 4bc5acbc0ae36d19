/*
 * Declares storage for spray sessions and boundary groups. Sessions are found and replaced, listed
 * in full or by id strings, and have boundary map paths or a prescription map path set by
 * ObjectId. Boundary groups are upserted, fetched by string id and listed.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;

namespace Solriren.Data.Database.Repository;

public interface ISpraySessionRepository
{
    Task<SpraySession> FindAndReplaceSpraySessionAsync(SpraySession session);

    Task<List<SpraySession>> RetrieveSpraySessions();

    Task<List<SpraySession>> RetrieveSpraySessions(string[] spraySessionIds);

    Task<UpdateResult> UpdateSpraySessionBoundaryMaps(ObjectId id, ISet<string> paths);
    
    Task<UpdateResult> UpdateSpraySessionPrescriptionMap(ObjectId id, string path);

    Task<ReplaceOneResult> UpsertBoundaryGroup(BoundaryGroup boundaryGroup);
    
    Task<BoundaryGroup> RetrieveBoundaryGroup(string id);

    Task<IEnumerable<BoundaryGroup>> GetBoundaryGroups();
}
