namespace Solriren.Shared.Models
{
    using System;
    using System.Collections.Generic;
    using Interfaces;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>
    /// The coverage of one zone of a spray session as a PNG, plus the coordinates sprayed since
    /// the image was last merged, which are kept in memory only.
    /// </summary>
    public class FieldChunk : IIdentifiable<ObjectId>
    {
        private readonly List<SprayCoordinate> pendingCoordinates = new List<SprayCoordinate>();

        /// <summary>
        /// Gets or sets the document id; left out while unset so the store assigns one.
        /// </summary>
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }

        public string SpraySessionId { get; set; }

        /// <summary>
        /// Gets or sets the zone's lower-left corner as "minX minY".
        /// </summary>
        public string ZoneKey { get; set; }

        public byte[] CoveragePNG { get; set; }

        public int OffsetX => int.Parse(ZoneKey.Split(' ')[0]);

        public int OffsetY => int.Parse(ZoneKey.Split(' ')[1]);

        public DateTime LastUpdated { get; set; }

        public DateTime LastFlushed { get; set; }

        public bool NeedsFlush { get; set; }

        /// <summary>
        /// Keeps the coordinates until they are cleared and marks the chunk updated.
        /// </summary>
        public void AddCoordinates(IEnumerable<SprayCoordinate> coordinates)
        {
            lock (pendingCoordinates)
            {
                pendingCoordinates.AddRange(coordinates);
                LastUpdated = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Hands back the kept coordinates and forgets them.
        /// </summary>
        public List<SprayCoordinate> ClearCoordinates()
        {
            lock (pendingCoordinates)
            {
                var coordinates = new List<SprayCoordinate>(pendingCoordinates);
                pendingCoordinates.Clear();
                return coordinates;
            }
        }
    }

    /// <summary>
    /// The key of a field chunk waiting for cloud sync.
    /// </summary>
    public class FieldChunkKey : IIdentifiable<ObjectId>
    {
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }

        public string SpraySessionId { get; set; }

        public string ZoneKey { get; set; }
    }

    public class SprayCoordinate
    {
        public int X { get; set; }

        public int Y { get; set; }

        public SprayData Data { get; set; }
    }

    public class SprayData
    {
        public int State { get; set; }

        public double Value { get; set; }

        public byte ErrorCode { get; set; }

        public double TargetRate { get; set; }
    }
}
