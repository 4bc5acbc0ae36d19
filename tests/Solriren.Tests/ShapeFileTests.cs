/*
 * Writes shape files with ShapeFileWriter into a temporary folder and reads them back through the
 * shape file extensions. The first test turns a two-record polygon file and its rate table into a
 * prescription map and a boundary map. Both maps are placed relative to the origin -93.0, 45.0.
 * The second test cuts bytes off a file and expects the reader to refuse it.
 */
using Solriren.Shared.Extensions;
using Solriren.Shared.Models.Mapping.Boundaries;
using Xunit;

namespace Solriren.Tests;

public class ShapeFileTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, which Dispose deletes together with its contents.
    /// </summary>
    private readonly string directory = Directory.CreateTempSubdirectory("solriren-shp").FullName;

    public void Dispose() => Directory.Delete(directory, true);

    [Fact]
    public void PolygonWithHoleAndRatesBecomesAPrescriptionMap()
    {
        var outer = new List<(double, double)> { (-93.0, 45.0), (-93.0, 45.002), (-92.998, 45.002), (-92.998, 45.0), (-93.0, 45.0) };
        var hole = new List<(double, double)> { (-92.9995, 45.0005), (-92.9985, 45.0005), (-92.9985, 45.0015), (-92.9995, 45.0005) };
        var square = new List<(double, double)> { (-92.99, 45.0), (-92.99, 45.001), (-92.989, 45.001), (-92.99, 45.0) };
        // The first record holds the outer ring and its hole, the second holds a separate small
        // ring, and the .dbf stores the rates 12.5 and 30 for them.
        var path = ShapeFileWriter.Write(directory, "field", new[] { new List<List<(double, double)>> { outer, hole }, new() { square } }, new[] { 12.5, 30 });

        var shapeFile = File.ReadAllBytes(path).ToShapeFile();
        shapeFile.PrescriptionValues = File.ReadAllBytes(Path.ChangeExtension(path, ".dbf")).ToPrescriptionValues();
        var map = shapeFile.ToPrescriptionMap(path, -93.0, 45.0);
        var moved = shapeFile.ToBoundaryMap(path, -93.0, 45.0);
        moved.UpdateOrigin(450000000, -930010000);

        Assert.Equal(9994, shapeFile.Header.FileCode);
        Assert.Equal(new[] { 2, 1 }, shapeFile.Records.Select(r => r.Parts.Count));
        Assert.Equal(new[] { 12.5, 30 }, map.Regions.Select(r => r.Value));
        var region = map.Regions[0];
        Assert.Single(region.Holes);
        // The outer ring starts at the origin's longitude, so its first corner lands at X 0. Its
        // 0.002° latitude span is expected to map to a value between 222,000 and 222,300.
        Assert.Equal(0, region.Boundary.Coordinates[0].X, 6);
        Assert.InRange(region.Boundary.Coordinates[1].Y, 222_000, 222_300);
        Assert.True(region.Boundary.IsPointInPolygon(new Coordinate { X = 20_000, Y = 20_000 }));
        Assert.False(region.Boundary.IsPointInPolygon(new Coordinate { X = 20_000, Y = 300_000 }));
        Assert.True(region.Holes[0].IsPointInPolygon(new Coordinate { X = 95_000, Y = 100_000 }));
        // With the origin moved to -930010000, the same corner is expected at X 0.001 and Y 0.
        Assert.Equal((0.001, 0), (Math.Round(moved.Regions[0].Boundary.Coordinates[0].X, 6), Math.Round(moved.Regions[0].Boundary.Coordinates[0].Y, 6)));
    }

    [Fact]
    public void RecordLongerThanTheFileIsRefused()
    {
        var path = ShapeFileWriter.Write(directory, "cut", new[] { new List<List<(double, double)>> { new() { (0, 0), (0, 1), (1, 1), (0, 0) } } });
        var bytes = File.ReadAllBytes(path);

        // Dropping the last 8 bytes leaves the final record shorter than the length its header
        // declares.
        Assert.Throws<InvalidDataException>(() => bytes.Take(bytes.Length - 8).ToArray().ToShapeFile());
    }
}
