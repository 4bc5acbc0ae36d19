namespace Solriren.Shared.Models
{
    using System;
    using System.Collections.Generic;
    using Interfaces;
    using Mapping.Boundaries;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>
    /// One spraying job: its grid, GPS origin, boundary maps and prescription map.
    /// </summary>
    public class SpraySession : IIdentifiable<ObjectId>
    {
        /// <summary>
        /// Gets or sets the document id; left out while unset so the store assigns one.
        /// </summary>
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }

        public string SpraySessionId { get; set; }

        public DateTime Date { get; set; } = DateTime.UtcNow;

        public int MinimumResolution { get; set; }

        public int FieldChunkSize { get; set; }

        public int GpsLatOrigin { get; set; }

        public int GpsLongOrigin { get; set; }

        public ISet<string> BoundaryMapPaths { get; set; } = new HashSet<string>();

        public BoundaryGroup BoundaryGroup { get; set; }

        public string PrescriptionMapPath { get; set; }

        public string PrescriptionMapUnits { get; set; }

        public bool BoundaryIgnore { get; set; }
    }
}
