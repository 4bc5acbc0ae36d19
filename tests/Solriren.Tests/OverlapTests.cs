using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;
using Solriren.Domain.Mapping;
using Solriren.Shared.Models;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class OverlapTests
{
    private readonly MongoStandIn mongo;

    public OverlapTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
        GatewayState.DynamicTagsAndProperties.Clear();
    }

    /// <summary>
    /// Two nozzles, 1000 mm left and right of a boom at the origin heading north.
    /// </summary>
    public static Dictionary<GatewayTag, object> TwoNozzles(float speed) => new()
    {
        { 1011, (byte)2 }, { 376, (byte)1 }, { 122, 100f }, { 769, 1000 }, { 756, 1000 }, { 382, speed },
        { 1050, (short)0 }, { 1121, (short)0 }, { 1051, -1000 }, { 1122, 1000 }, { 1087, (ushort)500 }, { 1158, (ushort)500 },
        { 1098, (byte)50 }, { 1169, (byte)50 }, { 1109, 100u }, { 1180, 100u },
    };

    [Fact]
    public async Task NozzleOverStoredCoverageIsSwitchedOffAndTheOtherStaysOn()
    {
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings);
        var session = app.Services.GetRequiredService<ISpraySessionService>().GetCurrentSpraySession();
        var buffer = app.Services.GetRequiredService<SprayCoordinateBuffer>();
        var covered = from x in new[] { -1500, -1000, -500 }
                      from y in new[] { -500, 0, 500 }
                      select new SprayCoordinate { X = x, Y = y, Data = new SprayData { State = 100, Value = 100, TargetRate = 100 } };
        await buffer.AddCoordinates(session, covered.ToList());
        foreach (var key in buffer.FieldChunkDictionary.Keys)
        {
            await buffer.FlushFieldChunk(key, session.FieldChunkSize, session.FieldChunkSize, session.MinimumResolution);
        }

        await app.StartAsync();
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var responses = Task.Run(async () =>
        {
            for (var speed = 1; !stop.IsCancellationRequested; speed++)
            {
                await hub.SendAsync(TwoNozzles(speed));
                await Task.Delay(50);
            }
        });

        GatewayWriteRequest overlap;
        do
        {
            overlap = await hub.ReceiveAsync() as GatewayWriteRequest;
        }
        while (overlap?.Delta.ContainsKey(772) != true);
        stop.Cancel();
        await responses;
        await app.StopAsync();

        Assert.Equal(0b10u, overlap.Delta[772]);
    }
}
