/*
 * Declares boundary map storage: upsert by replacement returning ReplaceOneResult, lookup by path,
 * and listing map names.
 */
using MongoDB.Driver;
using Solriren.Shared.Models.Mapping.Boundaries;

namespace Solriren.Data.Database.Repository;

public interface IBoundaryMapRepository
{
    Task<ReplaceOneResult> UpsertBoundaryMap(BoundaryMap boundaryMap);
    Task<BoundaryMap> RetrieveBoundaryMap(string path);
    Task<IEnumerable<string>> GetBoundaryMapNames();
}
