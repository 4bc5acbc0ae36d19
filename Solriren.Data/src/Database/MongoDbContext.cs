/*
 * Creates a MongoDB client from the configured connection string, subscribes the injected event
 * subscriber to the driver's cluster events, and exposes the configured database. The constructor
 * opens the database eagerly, so GetDatabase normally returns that same instance. It builds a
 * fresh client only when the field is null.
 */
using Solriren.Shared.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using MongoDB.Driver.Core.Events;

namespace Solriren.Data.Database
{
    using Solriren.Shared.Attributes;

    [UnitTestCoverageExclude("Deferred")]
    public class MongoDbContext : IMongoDbContext
    {
        private readonly ILogger logger;
        private readonly IEventSubscriber eventSubscriber;
        private readonly IOptions<MongoDbOptions> options;

        private IMongoDatabase database;

        public MongoDbContext(IOptions<MongoDbOptions> settings, ILogger<MongoDbContext> logger, IEventSubscriber eventSubscriber)
        {
            this.logger = logger;
            this.eventSubscriber = eventSubscriber;
            options = settings;

            var client = CreateMongoClient();
            database = client.GetDatabase(settings.Value.Database);
        }

        public IMongoDatabase GetDatabase()
        {
            if (database == null)
            {
                var client = CreateMongoClient();
                database = client.GetDatabase(options.Value.Database);
            }

            return database;
        }

        MongoClient CreateMongoClient()
        {
            var mongoUrl = new MongoUrl(options.Value.ConnectionString);
            var settings = MongoClientSettings.FromUrl(mongoUrl);

            // ClusterConfigurator runs when the client builds its cluster, so every driver event
            // raised for this client reaches eventSubscriber.
            settings.ClusterConfigurator = cb => cb.Subscribe(eventSubscriber);

            var client = new MongoClient(settings);

            return client;
        }
    }
}
