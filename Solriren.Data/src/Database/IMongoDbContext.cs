/*
 * Declares one method that supplies an IMongoDatabase from the MongoDB driver.
 */
using MongoDB.Driver;

namespace Solriren.Data.Database;

public interface IMongoDbContext
{
    IMongoDatabase GetDatabase();
}
