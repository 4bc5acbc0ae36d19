/*
 * Builds a per-cycle snapshot of sprayer state: the constructor copies the gateway fields, takes
 * the minimum resolution from its caller, and sizes the per-nozzle arrays by NozzleMax. It then
 * derives the target rate, look-ahead times, nozzle speeds, nozzle positions and fusion heading.
 * The order of these calls matters because the look-ahead nozzle positions read NozzleSpeed and
 * LookAheadNTime/LookAheadETime. Nozzle positions are in grid units snapped to MinimumResolution,
 * with X as east and Y as north. The heading is radians clockwise from north in [0, 2π).
 */
using Solriren.Domain.Gateway.State;
using Solriren.Domain.Gateway.Types;
using Solriren.Domain.Mapping.Messages;
using Solriren.Shared.Attributes;
using Solriren.Shared.Extensions;
using Solriren.Shared.Models;

namespace Solriren.Domain.Overlap;

[UnitTestCoverageExclude("Deferred for expediency")]
public class CycleState : GatewayState
{
    /// <summary>
    /// Limit on the absolute GPS coordinate; a value at or beyond it on either axis makes
    /// GpsIsConnected return false.
    /// </summary>
    private readonly int maxValidGps = 2000000000;

    public CycleState(GatewayState state, double previousHeading, int minimumResolution)
    {
        GpsPositionEast = state.GpsPositionEast;
        GpsPositionNorth = state.GpsPositionNorth;
        FusionPositionEast = state.FusionPositionEast;
        FusionPositionNorth = state.FusionPositionNorth;
        StartupDone = state.StartupDone;
        secondarysConfigured = state.secondarysConfigured;

        Zoom = state.Zoom;
        HardwareMode = state.HardwareMode;
        OverlapComp = state.OverlapComp;
        GroundSpeed = state.GroundSpeed;
        FusionHeadingVectorEast = state.FusionHeadingVectorEast;
        FusionHeadingVectorNorth = state.FusionHeadingVectorNorth;
        BoomPositionN = state.BoomPositionN;
        BoomPositionE = state.BoomPositionE;
        BoomPositionDn = state.BoomPositionDn;
        BoomPositionDe = state.BoomPositionDe;
        NozzleAADutyCycle = state.NozzleAADutyCycle;
        NozzleAAAppRate = state.NozzleAAAppRate;
        NozzleLocX = state.NozzleLocX;
        NozzleLocY = state.NozzleLocY;
        NozzleErrorCode = state.NozzleErrorCode;
        NozzleMax = state.NozzleMax;
        NozzleWidth = state.NozzleWidth;
        GpsLatOrigin = state.GpsLatOrigin;
        GpsLongOrigin = state.GpsLongOrigin;
        SidewardOverlapDistance = state.SidewardOverlapDistance;
        ForwardOverlapDistance = state.ForwardOverlapDistance;
        BackwardOverlapDistance = state.BackwardOverlapDistance;
        BoundaryDistance = state.BoundaryDistance;
        BoundaryDistanceF = state.BoundaryDistanceF;
        BoundaryDistanceR = state.BoundaryDistanceR;
        OverlapRate = state.OverlapRate;
        LookAheadTime = state.LookAheadTime;
        BoomPositionDirection = state.BoomPositionDirection;
        BoomPositionRadius = state.BoomPositionRadius;
        MinimumResolution = minimumResolution;
        SystemRate1Index = state.SystemRate1Index;
        SystemRate1Target0 = state.SystemRate1Target0;
        SystemRate1Target1 = state.SystemRate1Target1;
        SystemRate1Target2 = state.SystemRate1Target2;

        // Each nozzle starts enabled for spraying, with no reduced rate and no prescription rate.
        NozzleSpray = Enumerable.Repeat(true, NozzleMax).ToArray();
        NozzleReducedRate = new bool[NozzleMax];
        NozzlePrescriptionRate = new double[NozzleMax];
        AppliedSprayData = new SprayData[NozzleMax];
        // Must be allocated before CalculateNozzlePositions, which writes into this array but does
        // not create it.
        NozzlePositionWithLookahead = new Position[NozzleMax];

        // The raw index is cast straight to the enum, so an index with no matching case in
        // CalculateTargetRate yields a rate of 0.
        TargetRateType = (TargetRateType)state.SystemRate1Index;
        CalculateTargetRate();

        // Look-ahead times and nozzle speeds must exist before CalculateNozzlePositions computes
        // the look-ahead positions.
        CalculateLookAheadTimes();
        CalculateNozzleSpeeds();
        CalculateNozzlePositions();
        CalculateFusionHeading(previousHeading);
    }

    public int MinimumResolution { get; set; }

    public double FusionHeading { get; set; }

    public (double northingUnitVec, double eastingUnitVec) BoomPositionUnitVector { get; set; }

    public int LookAheadNTime { get; set; }

    public int LookAheadETime { get; set; }

    public Position[] NozzlePosition { get; set; }

    public Position[] NozzlePositionWithLookahead { get; set; }

    public Position[] CatWhiskers { get; set; }

    public bool[] NozzleSpray { get; set; }

    public bool[] NozzleReducedRate { get; set; }

    public double[] NozzlePrescriptionRate { get; set; }

    public SprayData[] AppliedSprayData { get; set; }

    public TargetRateType TargetRateType { get; set; }

    public float? TargetRate { get; set; }

    public Dictionary<(int, int), SprayCoordinate> SprayedCoordinates { get; set; }

    public void CalculateTargetRate()
    {
        switch (TargetRateType)
        {
            case TargetRateType.Target0:
                // Target0 and Target1 copy the configured rates; PrescriptionTarget leaves
                // TargetRate null, since default of float? is null.
                TargetRate = SystemRate1Target0;
                break;
            case TargetRateType.Target1:
                TargetRate = SystemRate1Target1;
                break;
            case TargetRateType.PrescriptionTarget:
                TargetRate = default;
                break;
            default:
                TargetRate = 0;
                break;
        }
    }

    public void CalculateNozzlePositions()
    {
        NozzlePosition = new Position[NozzleMax];
        for (var i = 0; i < NozzleMax; i++)
        {
            try
            {
                // Nozzles with no X or Y location entry keep their default position, and a failure
                // on one nozzle is logged without stopping the loop.
                if (i < NozzleLocX.Length && i < NozzleLocY.Length)
                {
                    NozzlePosition[i] = CalculateNozzlePosition(i, false);
                    NozzlePositionWithLookahead[i] = CalculateNozzlePosition(i, true);
                }
            }
            catch (Exception)
            {
                    Console.Error.WriteLine("Failed to set nozzle positions");
            }
        }
    }

    public Position CalculateNozzlePosition(int index, bool useLookahead)
    {
        var lookAheadN = 0;
        var lookAheadE = 0;
        // Rotates the nozzle offset (X along the boom direction, Y across it) by the boom
        // direction vector, then scales it down by 1000. For example, LocX=500, LocY=0, Dn=1000,
        // De=0 gives north 500 and east 0.
        var northProjectDist = (NozzleLocX[index] * BoomPositionDn - NozzleLocY[index] * BoomPositionDe) / 1000;
        var eastProjectDist = (NozzleLocX[index] * BoomPositionDe + NozzleLocY[index] * BoomPositionDn) / 1000;
        var nozzlePosN = BoomPositionN + northProjectDist;
        var nozzlePosE = BoomPositionE + eastProjectDist;

        if (useLookahead)
        {
            // Distance covered in the look-ahead time: for example, speed 2000 and LookAheadNTime
            // 500 give 2000*500/1000 = 1000.
            lookAheadN = (int)(NozzleSpeed[index] * LookAheadNTime / 1000);
            lookAheadE = (int)(NozzleSpeed[index] * LookAheadETime / 1000);
            nozzlePosN += lookAheadN;
            nozzlePosE += lookAheadE;
        }

        return new Position()
        {
            X = nozzlePosE.SnapToGrid(MinimumResolution),
            Y = nozzlePosN.SnapToGrid(MinimumResolution)
        };
    }

    public void CalculateFusionHeading(double previousHeading)
    {
        // A zero heading vector gives 0/0, so both unit-vector components come back NaN.
        var unitVec = GetUnitVector(FusionHeadingVectorNorth, FusionHeadingVectorEast);
        if (double.IsNaN(unitVec.northingUnitVec) || double.IsNaN(unitVec.eastingUnitVec))
        {
            // Probably occurs when the vehicle is not moving forward, so just use the previous working value
            FusionHeading = previousHeading;
        }
        else
        {
            // Calculate rotation from Up (aka North) since atan2 uses Right (aka East) as the zero
            var heading = Math.Atan2(-unitVec.northingUnitVec, unitVec.eastingUnitVec);

            // Apply boom direction to align the direction of the nozzles based on cab orientation
            heading += BoomPositionDirection * Math.PI / 2d;
            if (heading < 0) heading += Math.PI * 2d; // shifts [-pi,0) to [pi,2pi)
            if (heading >= Math.PI * 2d) heading -= Math.PI * 2d; // shifts [2pi,3pi) to [0,pi)

            FusionHeading = heading;
        }
    }

    private void CalculateLookAheadTimes()
    {
        // unit vector from (0,0) to (heading_vector_)
        var unitVec = GetUnitVector(BoomPositionDn, BoomPositionDe);
        BoomPositionUnitVector = unitVec;
        // The sign of BoomPositionDirection flips the look-ahead direction. For example, Dn=0,
        // De=1000, direction 1 and LookAheadTime 300 give N=0 and E=300; results are truncated to
        // int.
        LookAheadNTime = (int)(unitVec.northingUnitVec * BoomPositionDirection * LookAheadTime);
        LookAheadETime = (int)(unitVec.eastingUnitVec * BoomPositionDirection * LookAheadTime);
    }

    private void CalculateNozzleSpeeds()
    {
        NozzleSpeed = new uint[NozzleMax];
        for (var i = 0; i < NozzleMax; i++)
        {
            NozzleSpeed[i] = CalculateNozzleSpeed(i);
        }
    }

    private uint CalculateNozzleSpeed(int index)
    {
        var boomLength = BoomPositionRadius;
        var groundSpeed = (int)GroundSpeed;
        // A per-mille scale that falls linearly as LocY approaches the boom radius and is clamped
        // at 0 beyond it. A radius of 0 means full ground speed. For example, radius 10000 and
        // LocY 2500 give 750, so a ground speed of 4000 yields 3000.
        var percentFromCenter = boomLength == 0 ? 1000 : Math.Max(0, (boomLength - NozzleLocY[index]) * 1000 / boomLength);
        var nozzleSpeed = (uint)(groundSpeed * percentFromCenter / 1000);
        return nozzleSpeed;
    }

    private (double northingUnitVec, double eastingUnitVec) GetUnitVector(int northing, int easting)
    {
        // No guard for a zero vector; callers must handle the NaN results.
        var magnitude = Math.Sqrt(Math.Pow(northing, 2) + Math.Pow(easting, 2));
        return (northing/magnitude, easting/magnitude);
    }

    private bool GpsIsConnected(int gpsPositionEast, int gpsPositionNorth)
    {
        return Math.Abs(gpsPositionEast) < this.maxValidGps && Math.Abs(gpsPositionNorth) < this.maxValidGps;
    }
}
