/*
 * Tests loading shape files as prescription maps and boundary maps of a running program. The files
 * are written into a temporary directory that each test instance creates and Dispose deletes. The
 * prescription test goes through the spray session service and the prescription map hub. The
 * boundary test reads through IBoundaryMapService and relies on its cache once the file is gone.
 */
using Microsoft.Extensions.DependencyInjection;
using Solriren.Data.Database.Repository;
using Solriren.Domain.Mapping;
using Solriren.Domain.Mapping.Boundary;
using Solriren.Domain.Overlap;
using Solriren.Web.Hubs;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class MapFileTests : IDisposable
{
    private readonly MongoStandIn mongo;
    private readonly string directory = Directory.CreateTempSubdirectory("solriren-maps").FullName;

    public MapFileTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
    }

    public void Dispose() => Directory.Delete(directory, true);

    /// <summary>
    /// A square of 0.002 degrees around the origin 0, 0, with the rate 42.5.
    /// </summary>
    public static string SquareAroundOrigin(string directory) =>
        ShapeFileWriter.Write(directory, "rates", new[] { new List<List<(double, double)>> { new() { (-0.001, -0.001), (-0.001, 0.001), (0.001, 0.001), (0.001, -0.001), (-0.001, -0.001) } } }, new[] { 42.5 });

    [Fact]
    public async Task PrescriptionMapOfTheSessionIsLoadedScaledAndCached()
    {
        var path = SquareAroundOrigin(directory);
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        // Resolves the overlap service so it exists before the prescription map is set.
        app.Services.GetRequiredService<IOverlapService>();
        var sessions = app.Services.GetRequiredService<ISpraySessionService>();
        var session = sessions.GetCurrentSpraySession();

        await sessions.SetPrescriptionMap(path);
        var map = ActivatorUtilities.CreateInstance<PrescriptionMapWebSocketHub>(app.Services).GetCurrentPrescriptionMap();

        Assert.Equal(path, map.Path);
        Assert.Equal(42.5, Assert.Single(map.Regions).Value);
        // Coordinates are converted from degrees: the vertex at -0.001 with origin 0, 0 lands
        // between -111400 and -111200.
        Assert.InRange(map.Regions[0].Boundary.Coordinates[0].X, -111_400, -111_200);
        // The repository holds the parsed file together with its prescription values.
        var cached = await app.Services.GetRequiredService<IShapeFileRepository>().RetrieveShapeFileByPath(path);
        Assert.Equal(new[] { 42.5 }, cached.PrescriptionValues);
        var stored = await sessions.GetSpraySessionsByIds(new[] { session.SpraySessionId });
        Assert.Equal(path, Assert.Single(stored).PrescriptionMapPath);
    }

    [Fact]
    public async Task ShapeFileBecomesABoundaryMapAndIsCached()
    {
        var path = SquareAroundOrigin(directory);
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        var boundaries = app.Services.GetRequiredService<IBoundaryMapService>();

        var map = await boundaries.GetBoundaryMapAsync(path);
        // The file is deleted before the second read, which still returns the same map, so that
        // map must come from the cache.
        File.Delete(path);
        var again = await boundaries.GetBoundaryMapAsync(path);
        // A file with the .shp extension but plain text content.
        File.WriteAllText(Path.Combine(directory, "notes.shp"), "not a shape file");

        Assert.Equal(path, map.Path);
        Assert.Equal(5, Assert.Single(map.Regions).Boundary.Coordinates.Count);
        Assert.Equal(map.Regions[0].Boundary.Coordinates[2].Y, again.Regions[0].Boundary.Coordinates[2].Y);
        // An unreadable file and a missing file both give null instead of throwing.
        Assert.Null(await boundaries.GetBoundaryMapAsync(Path.Combine(directory, "notes.shp")));
        Assert.Null(await boundaries.GetBoundaryMapAsync(Path.Combine(directory, "missing.shp")));
    }
}
