/*
 * Gives read access to every gateway error stored in the "GatewayErrors" collection. There is no
 * filtering or writing here.
 */
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Collections.Generic;

namespace Solriren.Data.Database.Repository
{
    [UnitTestCoverageExclude("Deferred")]
    public class GatewayErrorRepository : IGatewayErrorRepository
    {
        private IMongoCollection<GatewayError> gatewayErrorCollection;

        public GatewayErrorRepository(IMongoDbContext context)
        {
            var database = context.GetDatabase();
            gatewayErrorCollection = database.GetCollection<GatewayError>("GatewayErrors");
        }

        public IEnumerable<GatewayError> GetGatewayErrors()
        {
            // ToEnumerable defers the query until the caller enumerates. Results are then pulled
            // from the server cursor synchronously, batch by batch.
            return gatewayErrorCollection.Find(_ => true).ToEnumerable();
        }
    }
}
