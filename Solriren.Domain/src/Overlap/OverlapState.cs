/*
 * Turns the nine neighbour flags C, L, L2, R, R2, F, F2, B and B2, all false by default, into one
 * overlap decision. The constructor fixes which directions are enabled and keeps the coverage
 * table for point lookups. TranslatePoint and AverageCheckPoints produce snapped grid points to
 * test against it.
 */
using System.Collections;
using Solriren.Domain.Gateway.State;
using Solriren.Shared.Extensions;

namespace Solriren.Domain.Overlap;

public class OverlapState
{
	private bool fwd;

	private bool bwd;

	private bool side;

	private readonly Hashtable coverage;

	public bool C { get; set; } = false;
		

	public bool L { get; set; } = false;
		

	public bool L2 { get; set; } = false;
		

	public bool R { get; set; } = false;
		

	public bool R2 { get; set; } = false;
		

	public bool F { get; set; } = false;
		

	public bool F2 { get; set; } = false;
		

	public bool B { get; set; } = false;
		

	public bool B2 { get; set; } = false;
		

	/// <summary>
	/// With checkingBoundary the three directions come from boundary distances, otherwise from
	/// overlap distances; a negative distance disables that direction.
	/// </summary>
	public OverlapState(GatewayState state, Hashtable coverage, bool checkingBoundary)
	{
		if (checkingBoundary)
		{
			fwd = state.BoundaryDistanceF >= 0;
			bwd = state.BoundaryDistanceR >= 0;
			side = state.BoundaryDistance >= 0;
		}
		else
		{
			fwd = state.ForwardOverlapDistance >= 0;
			bwd = state.BackwardOverlapDistance >= 0;
			side = state.SidewardOverlapDistance >= 0;
		}
		this.coverage = coverage;
	}

	/// <summary>
	/// Flips all three direction flags together.
	/// </summary>
	public void ReverseState()
	{
		fwd = !fwd;
		bwd = !bwd;
		side = !side;
	}

	public bool CheckIfCovered((int X, int Y) p)
	{
		return coverage.Contains(p);
	}

	/// <summary>
	/// Picks one of eight rules by which of side, forward and backward are enabled; e.g. with none
	/// enabled it is true only when all nine flags are false.
	/// </summary>
	public bool CheckOverlap()
	{
		if (side && fwd && bwd)
		{
			return !(C && L && L2 && R && R2 && F && F2 && B) || !B2;
		}
		if (side && fwd && !bwd)
		{
			return (!C || !L || !L2 || !R || !R2 || !F || !F2) && (!(B || B2) || (B && B2 && F && F2 && C));
		}
		if (side && !fwd && bwd)
		{
			return (!C || !L || !L2 || !R || !R2 || !B || !B2) && (!(F || F2) || (B && B2 && F && F2 && C));
		}
		if (side && !fwd && !bwd)
		{
			return (!C || !L || !L2 || !R || !R2) && (!(F || F2 || B || B2) || (B && B2 && F && F2 && C));
		}
		if (!side && fwd && bwd)
		{
			return (!F || !F2 || !B || !B2) && (!(L || L2 || R || R2) || (L && R && C));
		}
		if (!side && fwd && !bwd)
		{
			return !F && (!(L || L2 || R || R2 || B || B2) || (L && R && C));
		}
		if (!side && !fwd && bwd)
		{
			return !B && (!(L || L2 || R || R2 || F || F2) || (L && R && C));
		}
		if (!side && !fwd && !bwd)
		{
			return !C && !L && !L2 && !R && !R2 && !F && !F2 && !B && !B2;
		}
		return true;
	}

	public bool ReducedSpray()
	{
		return C;
	}

	/// <summary>
	/// Integer midpoint truncated toward zero, then snapped; e.g. (10, 20) and (15, 25) give (12,
	/// 22) before snapping.
	/// </summary>
	public (int X, int Y) AverageCheckPoints((int X, int Y) a, (int X, int Y) b, int resolution)
	{
		int X = (a.X + b.X) / 2;
		int Y = (a.Y + b.Y) / 2;
		return (X, Y).SnapToGrid(resolution);
	}

	public (int X, int Y) TranslatePoint((int X, int Y) nozzleLocation, (double X, double Y) directionVector, int distance, int resolution)
	{
		// The vector is (northing, easting), so its components are crossed onto (X east, Y north)
		// and the point moves along the vector; callers pass the sideward vectors themselves.
		double xShift = distance * directionVector.Y;
		double yShift = distance * directionVector.X;
		// Shifts are truncated to int before the point is snapped to the grid.
		int X = (int)(nozzleLocation.X + xShift);
		int Y = (int)(nozzleLocation.Y + yShift);
		return (X.SnapToGrid(resolution), Y.SnapToGrid(resolution));
	}
}
