/*
 * Tests the spray coverage path against a program built on MongoStandIn. Sprayed coordinates enter
 * through the mapping service into SprayCoordinateBuffer and are split into field chunks. They are
 * then flushed to the field chunk repository and read back through a second buffer and the mapping
 * service's coverage queries. The second test checks that two concurrent additions to a chunk not
 * yet cached both survive.
 */
using Microsoft.Extensions.DependencyInjection;
using Solriren.Data.Database.Repository;
using Solriren.Domain.Mapping;
using Solriren.Domain.Mapping.Messages;
using Solriren.Shared.Models;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class CoverageTests
{
    private readonly MongoStandIn mongo;

    public CoverageTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
    }

    [Fact]
    public async Task SprayedCellsAreStoredAndReadBack()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        var mapping = app.Services.GetRequiredService<IMappingService>();
        var sessions = app.Services.GetRequiredService<ISpraySessionService>();
        var buffer = app.Services.GetRequiredService<SprayCoordinateBuffer>();
        var session = sessions.GetCurrentSpraySession();
        var location = new TractorLocation { X = 64500, Y = 1000, Heading = 0 };
        var sprayed = new List<SprayCoordinate>
        {
            new() { X = 63500, Y = 1000, Data = new SprayData { State = 100, Value = 80, TargetRate = 100 } },
            new() { X = 64500, Y = 1000, Data = new SprayData { State = 110, Value = 100, TargetRate = 100 } },
        };

        // The two sprayed points lie either side of x = 64000, which the bounding box assertion
        // below shows is a chunk edge, so they land in two field chunks.
        await mapping.ApplyUpdate(new MapCoordinateMessage(location, sprayed, null, null));
        // Polls, for at most 20 seconds, until both chunks appear in the buffer, so the flush
        // below sees them.
        await Eventually.True(() => Task.FromResult(buffer.FieldChunkDictionary.Count == 2));

        foreach (var key in buffer.FieldChunkDictionary.Keys)
        {
            await buffer.FlushFieldChunk(key, session.FieldChunkSize, session.FieldChunkSize, session.MinimumResolution);
        }

        // A new buffer holds none of the first buffer's cached chunks, so the region read below
        // can only come from what the flush stored in the repository.
        var fresh = new SprayCoordinateBuffer(app.Services.GetRequiredService<IFieldChunkRepository>(), sessions);
        var region = await fresh.GetRegionCoverage(60000, 0, 66000, 2000, session);
        var box = await mapping.GetCoverageBoundingBoxForSpraySessionId(session.SpraySessionId);
        // The empty chunk is stored only after the bounding box was read, so the box still spans
        // just the two sprayed chunks, 0 to 128000 in x.
        await app.Services.GetRequiredService<IFieldChunkRepository>().UpsertFieldChunk(new FieldChunk { SpraySessionId = session.SpraySessionId, ZoneKey = "128000 0" });

        Assert.Equal(new[] { (63500, 1000), (64500, 1000) }, region.Coordinates.Keys.Order());
        Assert.Equal(100, region.Coordinates[(63500, 1000)].State);
        // Value 80 against a target rate of 100 reads back as 0.8, compared to two decimals.
        Assert.Equal(0.8, region.Coordinates[(63500, 1000)].Value, 2);
        Assert.Equal(110, region.Coordinates[(64500, 1000)].State);
        Assert.Equal((0, 0, 128000, 64000), (box.LowerLeftCorner.X, box.LowerLeftCorner.Y, box.UpperRightCorner.X, box.UpperRightCorner.Y));
        Assert.Equal(100, (double)(await fresh.GetOverlapperCoverage(session.SpraySessionId))[(64500, 1000)], 1);
        // The expected length is (64000 / 500) squared times 4, that is 128 × 128 × 4 = 65536.
        Assert.Equal(128 * 128 * 4, (await mapping.GetRegionCoverageBytes(0, 0, 192000, 64000, 500)).Length);
        // GetLocation returns the very TractorLocation instance given in the update.
        Assert.Same(location, mapping.GetLocation());
    }

    [Fact]
    public async Task CoordinatesAddedAtOnceToAnUncachedChunkAreAllKept()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        var buffer = app.Services.GetRequiredService<SprayCoordinateBuffer>();
        var session = app.Services.GetRequiredService<ISpraySessionService>().GetCurrentSpraySession();
        List<SprayCoordinate> At(int x) => new() { new() { X = x, Y = 1000, Data = new SprayData { State = 100, Value = 100, TargetRate = 100 } } };

        // Both additions fall in the same chunk, at x 1000 and 2000, and run concurrently before
        // that chunk is cached; a count of two shows neither overwrote the other.
        await Task.WhenAll(buffer.AddCoordinates(session, At(1000)), buffer.AddCoordinates(session, At(2000)));

        Assert.Equal(2, (await buffer.GetRegionCoverage(0, 0, 4000, 4000, session)).Coordinates.Count);
    }
}
