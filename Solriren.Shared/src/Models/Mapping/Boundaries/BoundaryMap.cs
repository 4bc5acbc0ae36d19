namespace Solriren.Shared.Models.Mapping.Boundaries
{
    using System.Collections.Generic;
    using Interfaces;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>
    /// A named set of regions, in millimetres east and north of its origin, stored by path.
    /// </summary>
    public class BoundaryMap : IIdentifiable<ObjectId>
    {
        /// <summary>
        /// Gets or sets the document id; left out while unset so the store assigns one.
        /// </summary>
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }

        public string Path { get; set; }

        public string Name { get; set; }

        public Coordinate OriginPoint { get; set; }

        public List<Region> Regions { get; set; } = new List<Region>();
    }

    /// <summary>
    /// A prescription map: regions that each carry a rate in Value.
    /// </summary>
    public class PrescriptionMap
    {
        public string Path { get; set; }

        public Coordinate OriginPoint { get; set; }

        public List<Region> Regions { get; set; } = new List<Region>();
    }

    /// <summary>
    /// One polygon with its holes. SprayType 1 keeps the nozzles off inside; 0 and 2 spray.
    /// </summary>
    public class Region
    {
        public ShapePath Boundary { get; set; }

        public List<ShapePath> Holes { get; set; } = new List<ShapePath>();

        public double Value { get; set; }

        public int SprayType { get; set; }
    }

    /// <summary>
    /// A closed ring of coordinates.
    /// </summary>
    public class ShapePath
    {
        public ShapePath(List<Coordinate> coordinates)
        {
            Coordinates = coordinates;
        }

        public List<Coordinate> Coordinates { get; }
    }

    public class Coordinate
    {
        public double X { get; set; }

        public double Y { get; set; }

        public static explicit operator Coordinate((int X, int Y) point) => new Coordinate { X = point.X, Y = point.Y };
    }

    /// <summary>
    /// The boundary maps chosen together; Id and Name are the same text.
    /// </summary>
    public class BoundaryGroup
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<string> Paths { get; set; } = new List<string>();
    }
}
