/*
 * Steps a MappingSimulator at 20 mph in steps of 1000. It checks the first position and the spray
 * grid, then checks that the tractor turns at the field end and heads back.
 */
using Solriren.Domain.Mapping.Simulator;
using Xunit;

namespace Solriren.Tests;

public class SimulatorTests
{
    [Fact]
    public void TractorDrivesAtItsSpeedTurnsAtTheFieldEndAndSpraysABoomOnTheGrid()
    {
        var simulator = new MappingSimulator { Mph = 20 };

        var first = simulator.Simulate(1000);
        var firstY = first.Location.Y;
        var steps = 1;
        // Counts steps while the heading stays 0, then through the turn until the heading reaches
        // π.
        while (simulator.Simulate(1000).Location.Heading == 0)
        {
            steps++;
        }

        while (simulator.Simulate(1000).Location.Heading != Math.PI)
        {
            steps++;
        }

        var back = simulator.Simulate(1000);

        Assert.Equal(8940, firstY);
        // X runs from -29,500 to 30,000 in steps of 500, which gives (30,000 + 29,500) / 500 + 1 =
        // 120 columns.
        Assert.Equal(120, first.Coordinates.Select(c => c.X).Distinct().Count());
        Assert.All(first.Coordinates, c => Assert.Equal((0, 0), (c.X % 500, c.Y % 500)));
        Assert.All(first.Coordinates, c => Assert.InRange(c.Data.Value, 0.75, 1));
        Assert.Equal(9000, first.Coordinates.First().Y);
        Assert.Equal((-29500, 30000), (first.Coordinates.Min(c => c.X), first.Coordinates.Max(c => c.X)));
        Assert.InRange(steps, 33, 120);
        Assert.InRange(back.Location.X, 59000, 61000);
        Assert.True(back.Location.Y < 300000);
    }
}
