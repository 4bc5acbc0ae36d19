/*
 * Decides for each nozzle whether it keeps spraying, using the boundary polygons of a map. Process
 * sorts the regions into ring lists by SprayType. It then switches each spraying nozzle off and
 * tests it against the middle, outer and force rings in that order, and the first ring that
 * matches decides the nozzle's final state. CheckIfInside does each test by probing points around
 * the nozzle's look-ahead position against one polygon and letting an OverlapState judge the
 * results. Only nozzles already marked as spraying are touched, so the cycle's flags need to be
 * set before Process runs.
 */
using System.Collections;
using Solriren.Shared.Attributes;
using Solriren.Shared.Extensions;
using Solriren.Shared.Models.Mapping.Boundaries;

namespace Solriren.Domain.Overlap;

[UnitTestCoverageExclude("Deferred for expediency")]
public static class BoundaryMapProcessor
{
    /// <summary>
    /// A null map leaves every flag as it was, and when ignore is true every nozzle is skipped, so
    /// the call changes nothing.
    /// </summary>
    public static void Process(CycleState state, ComposableBoundaryMap boundaryMap, bool ignore)
    {
        if (boundaryMap == null)
        {
            return;
        }

        var innerRings = new List<ShapePath>();
        var middleRings = new List<ShapePath>();
        var outerRings = new List<ShapePath>();
        var forceRings = new List<ShapePath>();

        // SprayType 0 goes to the force rings, 1 to the outer rings and 2 to the middle rings;
        // regions with any other value take no part in the checks.
        foreach (var region in boundaryMap.Regions)
        {
            if (region.SprayType == 0)
            {
                forceRings.Add(region.Boundary);
            }
            else if (region.SprayType == 1)
            {
                outerRings.Add(region.Boundary);
            }
            else if (region.SprayType == 2)
            {
                middleRings.Add(region.Boundary);
            }
        }

        for (int i = 0; i < state.NozzleMax; i++)
        {
            if (ignore || state.NozzleSpray[i] == false)
            {
                continue;
            }
            // The nozzle starts off and only a middle or force ring turns it back on, so a nozzle
            // that matches no ring stays off.
            state.NozzleSpray[i] = false;
            var covered = false;

            
            foreach (var boundary in middleRings)
            {
                var result = CheckIfInside(state, boundary, i, 0);
                if (result)
                {
                    covered = true;
                    state.NozzleSpray[i] = true;
                    break;
                }
            }

            if (covered == false)
            {
                // Outer rings use ring number 1, the odd case in CheckIfInside; a match keeps the
                // nozzle off and stops the force rings from turning it back on.
                foreach (var boundary in outerRings)
                {
                    var result = CheckIfInside(state, boundary, i, 1);
                    if (result)
                    {
                        covered = true;
                        state.NozzleSpray[i] = false;
                        break;
                    }
                }
            }

            if (covered == false)
            {
                foreach (var boundary in forceRings)
                {
                    var result = CheckIfInside(state, boundary, i, 0);
                    if (result)
                    {
                        covered = true;
                        state.NozzleSpray[i] = true;
                        break;
                    }
                }
            }
        }
    }

    private static bool CheckIfInside(CycleState state, ShapePath boundary, int nozzle, int ringNumber)
    {
        // The forward probe uses the snapped BoundaryDistanceF, the backward probe
        // BoundaryDistanceR, and both side probes the absolute BoundaryDistance.
        var sidewardOverlap = Convert.ToInt32(state.BoundaryDistanceF).SnapToGrid(state.MinimumResolution);
        var forwardOverlap = Convert.ToInt32(state.BoundaryDistanceR).SnapToGrid(state.MinimumResolution);
        var backwardOverlap = Convert.ToInt32(Math.Abs(Convert.ToInt32(state.BoundaryDistance))).SnapToGrid(state.MinimumResolution);
        // The Hashtable is empty because every probe here is tested with IsPointInPolygon rather
        // than looked up as coverage.
        var overlapState = new OverlapState(state, new Hashtable(), true);
        
        // Odd ring numbers negate all three distances, which flips every probe's direction, while
        // even ring numbers keep them and reverse the OverlapState instead. For example, a snapped
        // forward distance of 30 is translated by -30 for ring 0 and by +30 for ring 1.
        if (ringNumber % 2 != 0)
        {
            sidewardOverlap *= -1;
            forwardOverlap *= -1;
            backwardOverlap *= -1;
        }
        else
        {
            overlapState.ReverseState();
        }
        var position = state.NozzlePositionWithLookahead[nozzle];
        var boomVector = state.BoomPositionUnitVector;
        var a = (position.X, position.Y);
        overlapState.C = boundary.IsPointInPolygon((Coordinate)a);
        var localVector = boomVector;
        var moveForward =
            overlapState.TranslatePoint(
                (position.X, position.Y), localVector, -sidewardOverlap, state.MinimumResolution);
        overlapState.F = boundary.IsPointInPolygon((Coordinate)moveForward);
        var localBackward = (-boomVector.Item1, -boomVector.Item2);
        var moveBackward =
            overlapState.TranslatePoint((position.X, position.Y), localBackward, -forwardOverlap, state.MinimumResolution);
        overlapState.B = boundary.IsPointInPolygon((Coordinate)moveBackward);
        // Left and right are the boom vector turned a quarter turn each way: (1, 0) gives (0, 1)
        // for left and (0, -1) for right.
        var localLeft = (-boomVector.Item2, boomVector.Item1);
        var moveLeft = overlapState.TranslatePoint((position.X, position.Y), localLeft, backwardOverlap, state.MinimumResolution);
        overlapState.L = boundary.IsPointInPolygon((Coordinate)moveLeft);
        (double, double) localRight = (boomVector.Item2, -boomVector.Item1);
        var moveRight = overlapState.TranslatePoint((position.X, position.Y), localRight, backwardOverlap, state.MinimumResolution);
        overlapState.R = boundary.IsPointInPolygon((Coordinate)moveRight);
        // The second-level flags sample the midpoint between each outer probe and the centre,
        // adding an inner set of four checks.
        overlapState.L2 = boundary.IsPointInPolygon((Coordinate)overlapState.AverageCheckPoints(moveLeft, a, state.MinimumResolution));
        overlapState.F2 = boundary.IsPointInPolygon((Coordinate)overlapState.AverageCheckPoints(moveForward, a, state.MinimumResolution));
        overlapState.R2 = boundary.IsPointInPolygon((Coordinate)overlapState.AverageCheckPoints(moveRight, a, state.MinimumResolution));
        overlapState.B2 = boundary.IsPointInPolygon((Coordinate)overlapState.AverageCheckPoints(moveBackward, a, state.MinimumResolution));

        // The nozzle counts as inside this boundary when OverlapState finds no overlap among the
        // nine flags.
        return !overlapState.CheckOverlap();
    }

}
