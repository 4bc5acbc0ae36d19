/*
 * Moves data between the local MongoDB database and cloud sync. Pending batches come from the
 * batch repository, and each batch names a collection and a set of document ids, which
 * GetDataToSync loads. HandleSyncSuccess deletes a batch record by its id. ReplaceOne upserts a
 * document into a named collection by its Id. InsertMany writes log events to the "log" collection
 * by serializing each one to JSON and parsing that JSON into BSON.
 */
using Solriren.Data.Database;
using Solriren.Data.Database.Repository;
using Solriren.Shared.Interfaces;
using Solriren.Shared.Models;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Solriren.Domain.Gateway.Cloud
{
    public class CloudSyncService : ICloudSyncService
    {
        private readonly IMongoDbContext context;
        private readonly ICloudSyncBatchRepository batchRepository;
        /// <summary>
        /// batchRepository is optional and may be null. GetBatchesToSync and HandleSyncSuccess call
        /// through it, so they need it supplied.
        /// </summary>
        public CloudSyncService(IMongoDbContext context, ICloudSyncBatchRepository? batchRepository = null)
        {
            this.batchRepository = batchRepository;
            this.context = context;
        }

        public async Task<List<CloudSyncBatch>> GetBatchesToSync(int batchCount)
        {
            return await batchRepository.GetBatchesToSync(batchCount);
        }

        public async Task<ICollection<T>> GetDataToSync<T>(CloudSyncBatch batch)
        {
            // Matches every document whose _id is in the batch's id list, and an empty list
            // matches none.
            var filter = Builders<T>.Filter.In("_id", batch.BatchIds);
            var collection = context.GetDatabase().GetCollection<T>(batch.CollectionName);
            var documents = await collection.Find(filter).ToListAsync();

            return documents;
        }

        public async Task<DeleteResult> HandleSyncSuccess(ObjectId id)
        {
            return await batchRepository.DeleteOneByIdAsync(id);
        }

        public async Task<ReplaceOneResult> ReplaceOne<T1, T2>(T1 data, string collectionName) where T1 : IIdentifiable<T2>
        {
            var col = context.GetDatabase().GetCollection<T1>(collectionName);
            var filter = Builders<T1>.Filter.Eq("_id", data.Id);
            // IsUpsert makes the replace insert the document when no existing _id matches.
            return await col.ReplaceOneAsync(filter, data, new UpdateOptions() { IsUpsert = true });
        }

        /// <summary>
        ///     Inserts a collection of log events into the database as BSON documents, serialized to JSON
        ///     with the default naming strategy before insertion.
        /// </summary>
        /// <param name="events">The collection of <see cref="LogEvent" /> to be inserted.</param>
        public async Task InsertMany(IEnumerable<LogEvent> events)
        {
            var col = context.GetDatabase().GetCollection<BsonDocument>("log");

            var jsonDocs = new List<string>();
            var bsonDocs = new List<BsonDocument>();

            foreach (var logEvent in events)
            {
                // This assigns process-wide default settings, so later JsonConvert calls anywhere
                // in the process also use them.
                JsonConvert.DefaultSettings = () => new JsonSerializerSettings
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    ContractResolver = new DefaultContractResolver
                    {
                        NamingStrategy = new DefaultNamingStrategy()
                    }
                };

                jsonDocs.Add(JsonConvert.SerializeObject(logEvent));
            }

            foreach (var jsonDoc in jsonDocs)
            {
                bsonDocs.Add(BsonSerializer.Deserialize<BsonDocument>(jsonDoc));
            }

            // InsertManyAsync rejects an empty list, so nothing is sent when events is empty.
            if (bsonDocs.Count > 0)
            {
                await col.InsertManyAsync(bsonDocs);
            }
        }
    }
}
