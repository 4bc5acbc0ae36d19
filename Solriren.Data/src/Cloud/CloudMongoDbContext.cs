/*
 * Builds a MongoDB client from the configured connection string and hands out the database named
 * in the options. Repositories call GetDatabase once, in their constructors, to reach their
 * collections through this context.
 */
using Solriren.Data.Database;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MongoDB.Driver;

namespace Solriren.Data.Cloud
{
    [UnitTestCoverageExclude("Deferred")]
    public class CloudMongoDbContext : IMongoDbContext
    {
        private readonly ILogger logger;
        private readonly IOptions<MongoDbOptions> options;
        private IMongoDatabase database;

        public CloudMongoDbContext(IOptions<MongoDbOptions> settings, ILogger<MongoDbContext> logger)
        {
            this.logger = logger;
            this.options = settings;

            var mongoClient = CreateMongoClient();

            database = mongoClient.GetDatabase(settings.Value.Database);
        }

        public IMongoDatabase GetDatabase()
        {
            // The constructor already sets the field, so a new client is built here only if the
            // field still holds null.
            if (database == null)
            {
                var mongoClient = CreateMongoClient();

                database = mongoClient.GetDatabase(this.options.Value.Database);
            }
            return database;
        }

        private MongoClient CreateMongoClient()
        {
            // The URL is parsed and turned into client settings, so host, credentials and driver
            // options all come from the connection string alone.
            var mongoUrl = new MongoUrl(options.Value.ConnectionString);
            var settings = MongoClientSettings.FromUrl(mongoUrl);

            var mongoClient = new MongoClient(settings);

            return mongoClient;
        }
    }
}
