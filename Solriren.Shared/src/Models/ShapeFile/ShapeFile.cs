namespace Solriren.Shared.Models.ShapeFile
{
    using System.Collections.Generic;
    using Interfaces;
    using MongoDB.Bson;
    using MongoDB.Bson.Serialization.Attributes;

    /// <summary>
    /// A shape file read from disk, with the prescription values of its .dbf, cached by path.
    /// </summary>
    public class ShapeFile : IIdentifiable<ObjectId>
    {
        /// <summary>
        /// Gets or sets the document id; left out while unset so the store assigns one.
        /// </summary>
        [BsonIgnoreIfDefault]
        public ObjectId Id { get; set; }

        public string Path { get; set; }

        public ShapeFileHeader Header { get; set; }

        public List<ShapeRecord> Records { get; set; } = new List<ShapeRecord>();

        public List<double> PrescriptionValues { get; set; }
    }

    /// <summary>
    /// The 100-byte main file header.
    /// </summary>
    public class ShapeFileHeader
    {
        public int FileCode { get; set; }

        public int FileLength { get; set; }

        public int Version { get; set; }

        public int ShapeType { get; set; }

        public MinimumBoundingRectangle Mbr { get; set; }

        public double Zmin { get; set; }

        public double Zmax { get; set; }

        public double Mmin { get; set; }

        public double Mmax { get; set; }
    }

    public class MinimumBoundingRectangle
    {
        public double Xmin { get; set; }

        public double Ymin { get; set; }

        public double Xmax { get; set; }

        public double Ymax { get; set; }
    }

    /// <summary>
    /// One polygon record: its parts are the outer ring first, then the holes.
    /// </summary>
    public class ShapeRecord
    {
        public int RecordNumber { get; set; }

        public int RecordLength { get; set; }

        public int ShapeType { get; set; }

        public MinimumBoundingRectangle Mbr { get; set; }

        public int NumberOfParts { get; set; }

        public int NumberOfPoints { get; set; }

        public List<ShapePart> Parts { get; set; } = new List<ShapePart>();
    }

    public class ShapePart
    {
        public List<ShapePoint> Points { get; set; } = new List<ShapePoint>();
    }

    public class ShapePoint
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
