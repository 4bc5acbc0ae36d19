/*
 * Switches nozzles off, or marks them for a reduced rate, where the ground ahead already appears
 * in a coverage table keyed by grid points. Process does nothing when overlap compensation is
 * disabled. For each spraying nozzle it calls CatWhiskerSeparable, which samples points around the
 * nozzle's look-ahead position and lets an OverlapState decide both the spray flag and the
 * reduced-rate flag. The remaining private helpers are grid utilities for circular sampling,
 * de-duplicated point lists, midpoints and translation along a direction.
 */
using System.Collections;
using Solriren.Shared.Attributes;
using Solriren.Shared.Extensions;
using Solriren.Shared.Models;

namespace Solriren.Domain.Overlap;

[UnitTestCoverageExclude("Deferred for expediency")]
public static class CoverageOverlapProcessor
{
    public static void Process(CycleState state, ref Hashtable coverage, bool separable = false)
    {
        if (state.OverlapComp == OverlapMode.Disabled)
            return;

        // Nozzles that are off stay off and keep their previous NozzleReducedRate value, because
        // the reset below is skipped for them.
        for (int i = 0; i < state.NozzleMax; i++)
        {
            // don't bother doing this if it's off anyway
            if (state.NozzleSpray[i] == false)
                continue;

            // The flag is cleared first so that it is set only when this cycle's check asks for
            // it.
            state.NozzleReducedRate[i] = false;
            // The sideward distance is passed twice; the side probes use the last argument,
            // sidewardOverlap.
            var result = CatWhiskerSeparable(i, true, state, coverage, state.SidewardOverlapDistance, state.ForwardOverlapDistance, state.BackwardOverlapDistance, state.SidewardOverlapDistance);

            state.NozzleSpray[i] = result.spray;
            if (result.reducedRate)
            {
                // A reduced rate applies only when the exact look-ahead point is itself in the
                // coverage table; a reduced result with an uncovered centre leaves the flag false.
                state.NozzleReducedRate[i] = coverage.Contains((state.NozzlePositionWithLookahead[i].X, state.NozzlePositionWithLookahead[i].Y));
            }
        }
    }

    private static bool CatWhiskerCircle(int nozzle, bool target, CycleState state, Hashtable coverage, int sidewardOverlapDistance,
        int forwardOverlap = 0, int backwardOverlap = 0, int sidewardOverlap = 0)
    {
        var position = state.NozzlePositionWithLookahead[nozzle];
        // The radius is the snapped absolute sideward distance, and both loops step by
        // MinimumResolution, which has to be positive for them to end.
        var overlapDistance = Math.Abs(sidewardOverlapDistance).SnapToGrid(state.MinimumResolution);

        for (int i = -1 * overlapDistance; i <= overlapDistance; i += state.MinimumResolution)
        {
            for (var j = -1 * overlapDistance; j <= overlapDistance; j += state.MinimumResolution)
            {
                // Grid points outside the circle are skipped: with a radius of 20 and a step of
                // 10, offset (20, 10) lies about 22.4 away and is ignored, while (20, 0) is
                // tested.
                var distance = Math.Sqrt(Math.Pow(j, 2) + Math.Pow(i, 2));
                if (distance > overlapDistance)
                {
                    continue;
                }
                var point = (position.X + j, position.Y + i);
                // Returns at the first point whose coverage membership equals target, so true asks
                // whether any point in the circle is covered and false asks whether any is
                // uncovered.
                if (target == coverage.Contains(point))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static (bool spray, bool reducedRate) CatWhiskerSeparable(int nozzle, bool target, CycleState state, Hashtable coverage, int sidewardOverlapDistance,
        int forwardOverlap = 0, int backwardOverlap = 0, int sidewardOverlap = 0)
    {
        var forward = forwardOverlap.SnapToGrid(state.MinimumResolution);
        var backward = backwardOverlap.SnapToGrid(state.MinimumResolution);
        var sideways = Math.Abs(sidewardOverlap).SnapToGrid(state.MinimumResolution);
        var overlapState = new OverlapState(state, coverage, false);
        var position = state.NozzlePositionWithLookahead[nozzle];
        var boomVector = state.BoomPositionUnitVector;
        var a = (position.X, position.Y);
        // Nine probes are collected and looked up in the coverage table: the centre, one point
        // each forward, backward, left and right, and the midpoint between each of those four and
        // the centre.
        overlapState.C = overlapState.CheckIfCovered(a);
        var localVector = boomVector;
        var moveForward = overlapState.TranslatePoint((position.X, position.Y), localVector, -forward, state.MinimumResolution);
        overlapState.F = overlapState.CheckIfCovered(moveForward);
        var localBackward = (-boomVector.Item1, -boomVector.Item2);
        var moveBackward = overlapState.TranslatePoint((position.X, position.Y), localBackward, -backward, state.MinimumResolution);
        overlapState.B = overlapState.CheckIfCovered(moveBackward);
        var localLeft = (-boomVector.Item2, boomVector.Item1);
        var moveLeft = overlapState.TranslatePoint((position.X, position.Y), localLeft, sideways, state.MinimumResolution);
        overlapState.L = overlapState.CheckIfCovered(moveLeft);
        (double, double) localRight = (boomVector.Item2, -boomVector.Item1);
        var moveRight = overlapState.TranslatePoint((position.X, position.Y), localRight, sideways, state.MinimumResolution);
        overlapState.R = overlapState.CheckIfCovered(moveRight);
        overlapState.L2 = overlapState.CheckIfCovered(overlapState.AverageCheckPoints(moveLeft, a, state.MinimumResolution));
        overlapState.F2 = overlapState.CheckIfCovered(overlapState.AverageCheckPoints(moveForward, a, state.MinimumResolution));
        overlapState.R2 = overlapState.CheckIfCovered(overlapState.AverageCheckPoints(moveRight, a, state.MinimumResolution));
        overlapState.B2 = overlapState.CheckIfCovered(overlapState.AverageCheckPoints(moveBackward, a, state.MinimumResolution));

        // Both results come from the same OverlapState, and the overlap result becomes the spray
        // flag directly.
        var reducedRate = overlapState.ReducedSpray();
        var isOverlap = overlapState.CheckOverlap();
        return (isOverlap, reducedRate);
    }
    private static void AddCheckPoint(ref List<(int, int)> checkpoints, (int, int) point)
    {
        // The check is a linear scan, so adding n points costs O(n²) comparisons; two points match
        // only when both coordinates are equal.
        if (!checkpoints.Any(p => p.Item1 == point.Item1 && p.Item2 == point.Item2))
        {
            checkpoints.Add(point);
        }
    }

    private static (int, int) AverageCheckPoints((int, int) a, (int, int) b, int resolution)
    {
        // Integer division truncates toward zero before snapping: (10, 0) and (25, 5) give (17,
        // 2), and -15 halves to -7.
        var x = (a.Item1 + b.Item1) / 2;
        var y = (a.Item2 + b.Item2) / 2;
        return (x, y).SnapToGrid(resolution);
    }

    private static (int, int) TranslatePoint((int, int) nozzleLocation, (double, double) directionVector, int distance, int resolution)
    {
        var yDirection = distance * directionVector.Item2;
        var xDirection = distance * directionVector.Item1;
        // With location (100, 200), vector (1, 0) and distance 30, x stays 100 and y becomes 230
        // before snapping; the (int) cast drops any fraction.
        var xPoint = (int)(nozzleLocation.Item1 + yDirection); // swap the x's and y's
        var yPoint = (int)(nozzleLocation.Item2 + xDirection);
        return (xPoint.SnapToGrid(resolution), yPoint.SnapToGrid(resolution));
    }

}
