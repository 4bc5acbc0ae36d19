namespace Solriren.Shared.Models
{
    using System;
    using System.Collections.Generic;
    using Interfaces;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>
    /// An entry of the event log; what it is about lies in its properties.
    /// </summary>
    public class LogEvent : IIdentifiable<ObjectId>
    {
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }

        public DateTime Timestamp { get; set; }

        public string Level { get; set; }

        public IDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// The seeded description of a gateway error code.
    /// </summary>
    public class GatewayError : IIdentifiable<ObjectId>
    {
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }

        public string ErrorCode { get; set; }

        public string Description { get; set; }

        public string Fault { get; set; }
    }

    /// <summary>
    /// The ids of the documents of one collection that wait for cloud sync.
    /// </summary>
    public class CloudSyncBatch : IIdentifiable<ObjectId>
    {
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }

        public string CollectionName { get; set; }

        public List<ObjectId> BatchIds { get; set; } = new List<ObjectId>();

        public DateTime BatchCreationDateTime { get; set; }
    }

    public class MongoDbOptions
    {
        public string ConnectionString { get; set; }

        public string Database { get; set; }
    }

    public class UpdatePackage
    {
        public string Version { get; set; }

        public bool FromFileSystem { get; set; }
    }
}
