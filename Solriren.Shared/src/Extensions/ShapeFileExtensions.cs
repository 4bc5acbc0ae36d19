namespace Solriren.Shared.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using IO;
    using Attributes;
    using Models.Mapping.Boundaries;
    using Models.ShapeFile;

    /// <summary>
    /// Class for extensions to use on ShapeFile related byte array.
    /// </summary>
    public static class ShapeFileExtensions
    {
        /// <summary>
        /// Converts a shapefile or prescription file object to a byte array.
        /// </summary>
        /// <param name="shapeFile">The shape file or prescription file object to convert
        /// to a byte array.</param>
        /// <returns>The byte array created from the ShapeFile or prescription file
        /// object.</returns>
        [UnitTestCoverageExclude("Deferred until Jordan can commit time")]
        public static byte[] ToByteArray(this ShapeFile shapeFile)
        {
            var bytes = new List<byte>();

            // Header
            bytes.AddRange(shapeFile.Header.FileCode.GetBytes(Endianness.Big));

            // Unused
            bytes.AddRange(new byte[20]);

            bytes.AddRange(shapeFile.Header.FileLength.GetBytes(Endianness.Big));
            bytes.AddRange(shapeFile.Header.Version.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.ShapeType.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.Mbr.Xmin.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.Mbr.Ymin.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.Mbr.Xmax.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.Mbr.Ymax.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.Zmin.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.Zmax.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.Mmin.GetBytes(Endianness.Little));
            bytes.AddRange(shapeFile.Header.Mmax.GetBytes(Endianness.Little));

            foreach (var record in shapeFile.Records)
            {
                // Record
                bytes.AddRange(record.RecordNumber.GetBytes(Endianness.Big));
                bytes.AddRange(record.RecordLength.GetBytes(Endianness.Big));
                bytes.AddRange(record.ShapeType.GetBytes(Endianness.Little));
                bytes.AddRange(record.Mbr.Xmin.GetBytes(Endianness.Little));
                bytes.AddRange(record.Mbr.Ymin.GetBytes(Endianness.Little));
                bytes.AddRange(record.Mbr.Xmax.GetBytes(Endianness.Little));
                bytes.AddRange(record.Mbr.Ymax.GetBytes(Endianness.Little));
                bytes.AddRange(record.NumberOfParts.GetBytes(Endianness.Little));
                bytes.AddRange(record.NumberOfPoints.GetBytes(Endianness.Little));
                var offset = 0;
                foreach (var part in record.Parts)
                {
                    bytes.AddRange(offset.GetBytes(Endianness.Little));
                    offset += part.Points.Count;
                }
                foreach (var part in record.Parts)
                {
                    foreach (var point in part.Points)
                    {
                        bytes.AddRange(point.X.GetBytes(Endianness.Little));
                        bytes.AddRange(point.Y.GetBytes(Endianness.Little));
                    }
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Converts a byte array to a ShapeFile Object.
        /// </summary>
        /// <param name="bytes">The bytes to convert to a ShapeFile object.</param>
        /// <returns>The ShapeFile object based on the content of the byte array.</returns>
        public static ShapeFile ToShapeFile(this byte[] bytes)
        {
            // Header
            var shapeFile = new ShapeFile()
            {
                Header = new ShapeFileHeader()
                {
                    FileCode = GetInteger(bytes, 0, Endianness.Big),
                    FileLength = GetInteger(bytes, 24, Endianness.Big),
                    Version = GetInteger(bytes, 28, Endianness.Little),
                    ShapeType = GetInteger(bytes, 32, Endianness.Little),
                    Mbr = new MinimumBoundingRectangle()
                    {
                        Xmin = GetDouble(bytes, 36, Endianness.Little),
                        Ymin = GetDouble(bytes, 44, Endianness.Little),
                        Xmax = GetDouble(bytes, 52, Endianness.Little),
                        Ymax = GetDouble(bytes, 60, Endianness.Little),
                    },
                    Zmin = GetDouble(bytes, 68, Endianness.Little),
                    Zmax = GetDouble(bytes, 76, Endianness.Little),
                    Mmin = GetDouble(bytes, 84, Endianness.Little),
                    Mmax = GetDouble(bytes, 92, Endianness.Little),
                },
            };

            // Records
            var offset = 100;
            while (offset < bytes.Length)
            {
                var recordNumber = GetInteger(bytes, offset, Endianness.Big);
                offset += 4;
                var recordLength = GetInteger(bytes, offset, Endianness.Big);
                offset += 4;
                if (recordLength <= 0 || recordLength > (bytes.Length - offset) / 2)
                {
                    throw new System.IO.InvalidDataException(
                        $"Record {recordNumber} has an invalid content length of {recordLength}.");
                }

                var record = new ShapeRecord()
                {
                    RecordNumber = recordNumber,
                    RecordLength = recordLength,
                    ShapeType = GetInteger(bytes, offset, Endianness.Little),
                    Mbr = new MinimumBoundingRectangle()
                    {
                        Xmin = GetDouble(bytes, offset + 4, Endianness.Little),
                        Ymin = GetDouble(bytes, offset + 12, Endianness.Little),
                        Xmax = GetDouble(bytes, offset + 20, Endianness.Little),
                        Ymax = GetDouble(bytes, offset + 28, Endianness.Little),
                    },
                    NumberOfParts = GetInteger(bytes, offset + 36, Endianness.Little),
                    NumberOfPoints = GetInteger(bytes, offset + 40, Endianness.Little),
                };

                if (record.NumberOfParts < 0 || record.NumberOfParts > (bytes.Length - offset - 44) / 4)
                {
                    throw new System.IO.InvalidDataException(
                        $"Record {recordNumber} has an invalid number of parts: {record.NumberOfParts}.");
                }

                if (record.NumberOfPoints < 0 ||
                    record.NumberOfPoints > (bytes.Length - offset - 44 - (record.NumberOfParts * 4)) / 16)
                {
                    throw new System.IO.InvalidDataException(
                        $"Record {recordNumber} has an invalid number of points: {record.NumberOfPoints}.");
                }

                var points = new ShapePoint[record.NumberOfPoints];

                var pointOffset = offset + 44 + (record.NumberOfParts * 4);
                for (var j = 0; j < record.NumberOfPoints; j++)
                {
                    points[j] = new ShapePoint
                    {
                        X = GetDouble(bytes, pointOffset + (j * 16), Endianness.Little),
                        Y = GetDouble(bytes, pointOffset + (j * 16) + 8, Endianness.Little),
                    };
                }

                for (var j = 0; j < record.NumberOfParts; j++)
                {
                    var part = new ShapePart();
                    var index = GetInteger(bytes, offset + 44 + (j * 4), Endianness.Little);
                    var count = j < record.NumberOfParts - 1 ?
                        GetInteger(bytes, offset + (44 + ((j + 1) * 4)), Endianness.Little) : points.Length;
                    if (index < 0 || count > points.Length)
                    {
                        throw new System.IO.InvalidDataException(
                            $"Record {recordNumber} has an invalid part index.");
                    }

                    for (var k = index; k < count; ++k)
                    {
                        part.Points.Add(points[k]);
                    }

                    record.Parts.Add(part);
                }

                shapeFile.Records.Add(record);

                offset += record.RecordLength * 2;
            }

            return shapeFile;
        }

        /// <summary>
        /// Reads the prescription values from the bytes of a prescription table.
        /// </summary>
        /// <param name="bytes">The bytes of the prescription table.</param>
        /// <returns>The prescription values, one per record.</returns>
        [UnitTestCoverageExclude("Deferred until Jordan can commit time")]
        public static List<double> ToPrescriptionValues(this byte[] bytes)
        {
            var values = new List<double>();

            var numRecords = GetInteger(bytes, 4, Endianness.Little);

            // Iterate through field descriptions for field lengths
            var offset = 32;
            var lengths = new List<int>();
            while (bytes[offset] != 0x0D)
            {
                var length = bytes[offset + 16];
                var decimalCount = bytes[offset + 17];
                if (decimalCount == 0) ++length;

                lengths.Add(length);

                offset += 32;
            }

            offset += 1;
            for (var i = 0; i < numRecords; i++)
            {
                var pad = lengths[0];
                var valueLen = lengths[1];
                var text = GetString(bytes, offset + pad, valueLen);
                values.Add(double.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
                offset += pad + valueLen;
            }

            return values;
        }

        /// <summary>
        /// Converts bytes to Integer value while accounting for endianness.
        /// </summary>
        /// <param name="bytes">Bytes to convert to an integer value.</param>
        /// <param name="start">The offset in bytes where the integer value
        /// begins.</param>
        /// <param name="order">The endianness of the byte array.</param>
        /// <returns>The integer value that was converted from the bytes.</returns>
        public static int GetInteger(this byte[] bytes, int start, Endianness order)
        {
            var intbytes = new byte[sizeof(int)];
            for (var i = 0; i < sizeof(int); ++i) intbytes[i] = bytes[i + start];

            return System.BitConverter.ToInt32(intbytes.SystemEndianness(order), 0);
        }

        /// <summary>
        /// Converts bytes to Double value while accounting for endianness.
        /// </summary>
        /// <param name="bytes">Bytes to convert to a double value.</param>
        /// <param name="start">The offset in bytes where the double value
        /// begins.</param>
        /// <param name="order">The endianness of the byte array.</param>
        /// <returns>The double value that was converted from the bytes.</returns>
        public static double GetDouble(this byte[] bytes, int start, Endianness order)
        {
            var dblbytes = new byte[sizeof(double)];
            for (var i = 0; i < sizeof(double); ++i) dblbytes[i] = bytes[i + start];

            return System.BitConverter.ToDouble(dblbytes.SystemEndianness(order), 0);
        }

        /// <summary>
        /// Converts bytes to an ASCII string value.
        /// </summary>
        /// <param name="bytes">Bytes to convert to a string value.</param>
        /// <param name="start">The offset in bytes where the string begins.</param>
        /// <param name="length">The number of bytes to consider part of the
        /// string contained therein.</param>
        /// <returns>The string value that was converted from the bytes.</returns>
        [UnitTestCoverageExclude("Deferred for expediency")]
        public static string GetString(this byte[] bytes, int start, int length)
        {
            var strbytes = new byte[length];
            for (var i = 0; i < length; ++i) strbytes[i] = bytes[i + start];

            return System.Text.Encoding.ASCII.GetString(strbytes);
        }

        /// <summary>
        /// Converts a ShapeFile to a BoundaryMap.
        /// </summary>
        /// <param name="shapeFile">the ShapeFile to be converted</param>
        /// <param name="path">The path of the shapefile being converted.</param>
        /// <param name="originLong">The configured origin longitude the map should be calculated from.</param>
        /// <param name="originLat">The configured origin latitude the map should be calculated from.</param>
        /// <returns>The BoundaryMap that is converted and content set from the associated
        /// ShapeFile values.</returns>
        public static BoundaryMap ToBoundaryMap(
            this ShapeFile shapeFile, string path, double originLong, double originLat)
        {
            var boundary = new BoundaryMap
            {
                Path = path,
                OriginPoint = new Coordinate() { X = originLong, Y = originLat },
            };

            foreach (var record in shapeFile.Records)
            {
                var region = new Region
                {
                    Boundary = new ShapePath(ToCoordinates(record.Parts[0].Points, boundary.OriginPoint.X, boundary.OriginPoint.Y)),
                };

                for (int i = 1; i < record.Parts.Count; i++)
                {
                    region.Holes.Add(new ShapePath(ToCoordinates(record.Parts[i].Points, boundary.OriginPoint.X, boundary.OriginPoint.Y)));
                }

                boundary.Regions.Add(region);
            }

            return boundary;
        }

        /// <summary>
        /// Converts a ShapeFile to a PrescriptionMap.
        /// </summary>
        /// <param name="shapeFile">the ShapeFile to be converted</param>
        /// <param name="path">The path of the shapefile being converted.</param>
        /// <param name="originLong">The configured origin longitude the map should be calculated from.</param>
        /// <param name="originLat">The configured origin latitude the map should be calculated from.</param>
        /// <returns>The PrescriptionMap that is converted and content set from the associated
        /// ShapeFile values.</returns>
        [UnitTestCoverageExclude("Deferred")]
        public static PrescriptionMap ToPrescriptionMap(
            this ShapeFile shapeFile, string path, double originLong, double originLat)
        {
            var bMap = ToBoundaryMap(shapeFile, path, originLong, originLat);

            var pMap = new PrescriptionMap()
            {
                Path = bMap.Path,
                OriginPoint = bMap.OriginPoint,
                Regions = bMap.Regions,
            };

            for (int i = 0; i < pMap.Regions.Count; i++)
            {
                if (shapeFile?.PrescriptionValues.Count > i)
                {
                    pMap.Regions[i].Value = shapeFile.PrescriptionValues[i];
                }
            }

            return pMap;
        }

        /// <summary>
        /// Converts a List of shapepoints to a list of coordinates.
        /// </summary>
        /// <param name="points">the ShapePoints to be converted</param>
        /// <param name="originX">the origin x coordinate</param>
        /// <param name="originY">the origin y coordinate</param>
        /// <returns>A list of coordinates that is converted and content set from the
        /// associated ShapePoints list.</returns>
        public static List<Coordinate> ToCoordinates(this List<ShapePoint> points, double originX, double originY)
        {
            var coords = new List<Coordinate>();
            var latPos = originY;

            // Scaling and calculation setup.
            var latRad = DegreeToRadian(latPos);
            var c1d = 111132.92;
            var c2d = -559.82;
            var c3d = 1.175;
            var c4d = -0.0023;
            var c1L = 111412.84;
            var c3L = -93.5;
            var c5L = 0.118;

            var multiplierD = c1d + (c2d * Math.Cos(2 * latRad)) + (c3d * Math.Cos(4 * latRad)) + (c4d * Math.Cos(6 * latRad));
            var multiplierL = (c1L * Math.Cos(latRad)) + (c3L * Math.Cos(3 * latRad)) + (c5L * Math.Cos(5 * latRad));

            foreach (var point in points)
            {
                var x = point.X - originX;
                var y = point.Y - originY;

                coords.Add(new Coordinate()
                {
                    X = x * multiplierL * 1000,
                    Y = y * multiplierD * 1000,
                });
            }

            return coords;
        }

        /// <summary>
        /// Updates the BoundaryMap origin point with a new one
        /// and recalculates all the points to be offset from the new origin.
        /// </summary>
        /// <param name="boundary">The map to update.</param>
        /// <param name="lat">The new latitude of the boundary point.</param>
        /// <param name="lon">The new longitude of the boundary point.</param>
        [UnitTestCoverageExclude("Deferred for expediency")]
        public static void UpdateOrigin(this BoundaryMap boundary, int lat, int lon)
        {
            // 1e7;
            var scaledLat = lat / Math.Pow(10, 7);
            var scaledLon = lon / Math.Pow(10, 7);

            var newX = boundary.OriginPoint.X - scaledLon;
            var newY = boundary.OriginPoint.Y - scaledLat;

            boundary.OriginPoint.X = scaledLon;
            boundary.OriginPoint.Y = scaledLat;

            foreach (var region in boundary.Regions)
            {
                foreach (var coordinate in region.Boundary.Coordinates)
                {
                    coordinate.X += newX;
                    coordinate.Y += newY;
                }

                foreach (var hole in region.Holes)
                {
                    foreach (var coordinate in hole.Coordinates)
                    {
                        coordinate.X += newX;
                        coordinate.Y += newY;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if a given boundary contains the provided coordinate.
        /// </summary>
        /// <param name="boundary">The shape to determine if contains point.</param>
        /// <param name="point">The point to determine if in the provided boundary.</param>
        /// <returns>Whether or not the point is within the provided boundary.</returns>
        [UnitTestCoverageExclude("Deferred for expediency")]
        public static bool IsPointInPolygon(this ShapePath boundary, Coordinate point)
        {
            bool result = false;
            var coords = boundary.Coordinates;
            for (int i = 0, j = coords.Count - 1; i < coords.Count; j = i++)
            {
                if (((coords[i].Y > point.Y) != (coords[j].Y > point.Y))
                 && (point.X < (((coords[j].X - coords[i].X) * (point.Y - coords[i].Y)) / (coords[j].Y - coords[i].Y))
                    + coords[i].X))
                {
                    result = !result;
                }
            }

            return result;
        }

        /// <summary>
        /// Determines the shortest distance between a coordinate and boundary.
        /// </summary>
        /// <param name="boundary">The boundary to calculate the distance to.</param>
        /// <param name="point">The point to calculate the distance to the boundary.</param>
        /// <returns>The shortest distance from the point to the boundary.</returns>
        [UnitTestCoverageExclude("Deferred for expediency")]
        public static float DistanceToBoundary(this ShapePath boundary, Coordinate point)
        {
            var coords = boundary.Coordinates;
            var curPos = new Vector2((float)point.X, (float)point.Y);
            float result = float.MaxValue;
            for (int i = 0, j = coords.Count - 1; i < coords.Count; j = i++)
            {
                var pointI = new Vector2((float)coords[i].X, (float)coords[i].Y);
                var pointJ = new Vector2((float)coords[j].X, (float)coords[j].Y);

                var length = (pointJ - pointI).LengthSquared();
                float distance;
                if (Math.Abs(length) <= 0)
                {
                    distance = (pointI - curPos).Length();
                }
                else
                {
                    // Consider the line extending the segment, parameterized as pointI + t (pointJ - pointI).
                    // find projection of point on the line.
                    // It falls where t = [(point-pointI) . (pointJ-pointI)] / |pointJ-pointI|^2
                    // We clamp t from [0,1] to handle points outside the segment.
                    var t = Math.Max(0, Math.Min(1, Vector2.Dot(curPos - pointI, pointJ - pointI) / length));
                    var projection = pointI + (t * (pointJ - pointI));
                    distance = (projection - curPos).Length();
                }

                result = Math.Min(result, distance);
            }

            return result;
        }

        private static double DegreeToRadian(double degree) => degree * Math.PI / 180;
    }
}
